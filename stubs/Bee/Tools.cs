// Stand-in for the build system's front end (outside code), namespace Bee.Tools: a Knuth string
// hash for naming artifacts, and the checks of which host the program runs on.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NiceIO;

namespace Bee.Tools
{
    /// <summary>Knuth's multiplicative 64-bit string hash; equal inputs give equal names on every run.</summary>
    public class KnuthHash
    {
        ulong m_Value = 3074457345618258791UL;

        public static KnuthHash Create() => new KnuthHash();

        public void Add(string text)
        {
            foreach (var c in text ?? "")
            {
                m_Value += c;
                m_Value *= 3074457345618258799UL;
            }
        }

        public void Add(IEnumerable<NPath> paths)
        {
            foreach (var path in paths)
                Add(path.ToString());
        }

        /// <summary>The hash as lowercase hex, cut to the given number of characters (1 to 16).</summary>
        public string GetStringValue(int length) => m_Value.ToString("x16").Substring(0, Math.Clamp(length, 1, 16));
    }

    public static class HostPlatform
    {
        public static bool IsLinux => RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        public static bool IsOSX => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
        public static bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        public static string Exe => IsWindows ? ".exe" : "";

        public static T Pick<T>(T linux, T mac, T windows) => IsLinux ? linux : IsOSX ? mac : windows;

        public static T Pick<T>(T linux, T macX64, T macArm64, T windows) =>
            IsLinux ? linux : IsOSX ? (RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.Arm64 ? macArm64 : macX64) : windows;
    }
}

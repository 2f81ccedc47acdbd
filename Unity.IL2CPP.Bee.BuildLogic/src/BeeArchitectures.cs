/*
 * Maps an IL2CPP architecture name to a Bee Architecture, comparing without regard to case, so
 * "X64" and "x64" both give x64. "EmscriptenJavaScript" maps to the Wasm architecture, and any
 * other name throws an ArgumentException that includes the name.
 */
using System;
using Bee.Core;

namespace Unity.IL2CPP.Bee.BuildLogic
{
    public static class BeeArchitectures
    {
        public static Architecture For(string il2cppArchitecture)
        {
            switch (il2cppArchitecture)
            {
                case var a when a.Equals("x64", StringComparison.OrdinalIgnoreCase): return Architecture.x64;
                case var a when a.Equals("x86", StringComparison.OrdinalIgnoreCase): return Architecture.x86;
                case var a when a.Equals("armv7", StringComparison.OrdinalIgnoreCase): return Architecture.Armv7;
                case var a when a.Equals("arm64", StringComparison.OrdinalIgnoreCase): return Architecture.Arm64;
                case var a when a.Equals("EmscriptenJavaScript", StringComparison.OrdinalIgnoreCase): return EmscriptenArchitecture.Wasm;
                default: throw new ArgumentException("Unknown architecture: " + il2cppArchitecture);
            }
        }
    }
}

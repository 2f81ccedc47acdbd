/*
 * Lists the third-party tool chains kept under the il2cpp dependencies folder (Emscripten builds,
 * Node.js and Firefox) and picks the one for the current OS. Each tool chain is a stateless
 * singleton held in a static readonly field. The Current properties test for Windows, then macOS,
 * then Linux, and throw NotSupportedException on any other OS. Every path a tool chain reports is
 * built from TopLevelRoot, and most also use its DirectoryName. Equality goes by runtime type
 * alone, so two instances of the same class compare equal.
 */
using System;
using NiceIO;

namespace Unity.IL2CPP.Common;

public static class ToolChains
{
    public static ToolChains.NodeJsBaseDependenciesToolChain NodeJsCurrent
    {
        get
        {
            if (PlatformUtils.IsWindows())
                return ToolChains.NodeJsWin;
            // On macOS, when IsOSXM1 is true the arm64 Node.js build is chosen; otherwise the x64
            // build is used.
            if (PlatformUtils.IsOSX())
                return PlatformUtils.IsOSXM1() ? ToolChains.NodeJsOsxArm64 : ToolChains.NodeJsOsx;
            if (PlatformUtils.IsLinux())
                return ToolChains.NodeJsLinux;
            throw new NotSupportedException("Unknown or unsupported OS for NodeJS");
        }
    }

    public static ToolChains.BaseDependenciesToolChain EmscriptenFastCompCurrent
    {
        get
        {
            if (PlatformUtils.IsWindows())
                return ToolChains.EmscriptenFastCompWin;
            if (PlatformUtils.IsOSX())
                return ToolChains.EmscriptenFastCompMac;
            if (PlatformUtils.IsLinux())
                return ToolChains.EmscriptenFastCompLinux;
            throw new NotSupportedException("Unknown or unsupported OS for Emscripten");
        }
    }

    public static ToolChains.BaseDependenciesToolChain EmscriptenSdkCurrent
    {
        get
        {
            if (PlatformUtils.IsWindows())
                return ToolChains.EmscriptenSdkWin;
            if (PlatformUtils.IsOSX())
                return ToolChains.EmscriptenSdkMac;
            // Linux uses the general Emscripten tool chain. Its DirectoryName switches on the OS
            // by itself, so here it resolves to the emscripten-il2cpp-linux-x64/Emscripten folder.
            if (PlatformUtils.IsLinux())
                return ToolChains.Emscripten;
            throw new NotSupportedException("Unknown or unsupported OS for Emscripten SDK");
        }
    }

    /// <summary>
    /// Equality depends only on the type, so a fresh new() of one of these classes can be used in
    /// place of the matching field.
    /// </summary>
    public static readonly ToolChains.EmscriptenDependenciesToolChain Emscripten = new();

    public static readonly ToolChains.EmscriptenFastCompLinuxDependenciesToolChain EmscriptenFastCompLinux = new();

    public static readonly ToolChains.EmscriptenFastCompMacDependenciesToolChain EmscriptenFastCompMac = new();

    public static readonly ToolChains.EmscriptenFastCompWinDependenciesToolChain EmscriptenFastCompWin = new();

    public static readonly ToolChains.EmscriptenSdkMacDependenciesToolChain EmscriptenSdkMac = new();

    public static readonly ToolChains.EmscriptenSdkWinDependenciesToolChain EmscriptenSdkWin = new();

    public static readonly ToolChains.NodeJsWinDependenciesToolChain NodeJsWin = new();

    public static readonly ToolChains.NodeJsOsxDependenciesToolChain NodeJsOsx = new();

    public static readonly ToolChains.NodeJsOsxArm64DependenciesToolChain NodeJsOsxArm64 = new();

    public static readonly ToolChains.NodeJsLinuxDependenciesToolChain NodeJsLinux = new();

    public static ToolChains.FirefoxBaseDependenciesToolChain FirefoxCurrent
    {
        get
        {
            // Only Windows has a Firefox tool chain; every other OS throws.
            if (PlatformUtils.IsWindows())
                return ToolChains.FirefoxWin;
            throw new NotSupportedException("Unknown or unsupported OS for Firefox");
        }
    }

    public static readonly ToolChains.FirefoxWinDependenciesToolChain FirefoxWin = new();

    public abstract class BaseDependenciesToolChain
    {
        public abstract string DirectoryName { get; }

        /// <summary>
        /// By default a tool chain counts as usable whenever the whole dependencies folder is, and
        /// AssertReadyToUse relies on this value.
        /// </summary>
        public virtual bool Available => Il2CppDependencies.Available;

        /// <summary>
        /// By default every tool chain shares the builds folder and builds.zip directly under the
        /// dependencies root. The Emscripten classes override Root to point below their own
        /// DirectoryName, while BuildsZip stays shared.
        /// </summary>
        public virtual NPath Root => TopLevelRoot.Combine("builds");

        public virtual NPath BuildsZip => TopLevelRoot.Combine("builds.zip");

        protected NPath TopLevelRoot => CommonPaths.Il2CppDependencies;

        public virtual void AssertReadyToUse()
        {
            if (!Available)
                throw new InvalidOperationException("The toolchain is not available");
        }

        /// <summary>
        /// This deletes the whole Root. For the Node.js and Firefox classes, which keep the default
        /// Root, that is the shared builds folder under the dependencies root.
        /// </summary>
        public void DeleteExtractedIfExists()
        {
            if (!Root.Exists())
                return;
            Root.Delete();
        }

        public override string ToString() => DirectoryName;

        /// <summary>
        /// The hash code uses only the runtime type, which matches Equals and ==. As a result,
        /// dictionary keys and set members are unique per tool-chain class, not per instance.
        /// </summary>
        public override int GetHashCode() => GetType().GetHashCode();

        public override bool Equals(object? obj)
        {
            return obj != null && GetType() == obj.GetType();
        }

        public static bool operator ==(ToolChains.BaseDependenciesToolChain? left, ToolChains.BaseDependenciesToolChain? right)
        {
            // When either side is null, the operator falls back to reference comparison, so null
            // == null is true and null == instance is false, and GetType is never called on null.
            if (left is null || right is null)
                return (object)left == (object)right;
            return left.GetType() == right.GetType();
        }

        public static bool operator !=(ToolChains.BaseDependenciesToolChain? left, ToolChains.BaseDependenciesToolChain? right)
            => !(left == right);
    }

    public class EmscriptenDependenciesToolChain : ToolChains.BaseDependenciesToolChain
    {
        /// <summary>
        /// The OS checks run macOS first, then Linux, and anything else gets the Windows folder;
        /// unlike the Current properties, this never throws. For example, on macOS Root becomes
        /// TopLevelRoot/emscripten-il2cpp-mac-x64/Emscripten/builds.
        /// </summary>
        public override string DirectoryName => !PlatformUtils.IsOSX() ? (!PlatformUtils.IsLinux() ? "emscripten-il2cpp-win-x64/Emscripten" : "emscripten-il2cpp-linux-x64/Emscripten") : "emscripten-il2cpp-mac-x64/Emscripten";

        public override NPath Root => this.TopLevelRoot.Combine(this.DirectoryName + "/builds");
    }

    public class EmscriptenFastCompLinuxDependenciesToolChain : ToolChains.BaseDependenciesToolChain
    {
        public override string DirectoryName => "emscripten-il2cpp-linux-x64/EmscriptenFastComp_Linux";

        public override NPath Root => this.TopLevelRoot.Combine(this.DirectoryName + "/builds");
    }

    public class EmscriptenFastCompMacDependenciesToolChain : ToolChains.BaseDependenciesToolChain
    {
        public override string DirectoryName => "emscripten-il2cpp-mac-x64/EmscriptenFastComp_Mac";

        public override NPath Root => this.TopLevelRoot.Combine(this.DirectoryName + "/builds");
    }

    public class EmscriptenFastCompWinDependenciesToolChain : ToolChains.BaseDependenciesToolChain
    {
        public override string DirectoryName => "emscripten-il2cpp-win-x64/EmscriptenFastComp_Win";

        public override NPath Root => this.TopLevelRoot.Combine(this.DirectoryName + "/builds");
    }

    public class EmscriptenSdkMacDependenciesToolChain : ToolChains.BaseDependenciesToolChain
    {
        public override string DirectoryName => "emscripten-il2cpp-mac-x64/EmscriptenSdk_Mac";

        public override NPath Root => this.TopLevelRoot.Combine(this.DirectoryName + "/builds");
    }

    public class EmscriptenSdkWinDependenciesToolChain : ToolChains.BaseDependenciesToolChain
    {
        public override string DirectoryName => "emscripten-il2cpp-win-x64/EmscriptenSdk_Win";

        public override NPath Root => this.TopLevelRoot.Combine(this.DirectoryName + "/builds");
    }

    public abstract class NodeJsBaseDependenciesToolChain : ToolChains.BaseDependenciesToolChain
    {
        /// <summary>
        /// Node.js tool chains keep the default Root. The binary is found through NodeExecutable,
        /// which is TopLevelRoot/DirectoryName/node, with .exe added only for the Windows build.
        /// </summary>
        public abstract NPath NodeExecutable { get; }
    }

    public class NodeJsWinDependenciesToolChain : ToolChains.NodeJsBaseDependenciesToolChain
    {
        public override string DirectoryName => "emscripten-win-x64/node";

        public override NPath NodeExecutable => this.TopLevelRoot.Combine(this.DirectoryName + "/node.exe");
    }

    public class NodeJsOsxDependenciesToolChain : ToolChains.NodeJsBaseDependenciesToolChain
    {
        public override string DirectoryName => "emscripten-mac-x64/node";

        public override NPath NodeExecutable => this.TopLevelRoot.Combine(this.DirectoryName + "/node");
    }

    public class NodeJsOsxArm64DependenciesToolChain : ToolChains.NodeJsBaseDependenciesToolChain
    {
        public override string DirectoryName => "emscripten-mac-arm64/node";

        public override NPath NodeExecutable => this.TopLevelRoot.Combine(this.DirectoryName + "/node");
    }

    public class NodeJsLinuxDependenciesToolChain : ToolChains.NodeJsBaseDependenciesToolChain
    {
        public override string DirectoryName => "emscripten-linux-x64/node";

        public override NPath NodeExecutable => this.TopLevelRoot.Combine(this.DirectoryName + "/node");
    }

    public abstract class FirefoxBaseDependenciesToolChain : ToolChains.BaseDependenciesToolChain
    {
        /// <summary>
        /// As with Node.js, the executable path is built from TopLevelRoot and DirectoryName, not
        /// from Root.
        /// </summary>
        public abstract NPath FirefoxExecutable { get; }
    }

    public class FirefoxWinDependenciesToolChain : ToolChains.FirefoxBaseDependenciesToolChain
    {
        public override string DirectoryName => "firefox-win-x64";

        public override NPath FirefoxExecutable => this.TopLevelRoot.Combine(this.DirectoryName + "/firefox.exe");
    }
}

/*
 * Describes an iOS-family SDK whose toolchain and sysroot come from paths the caller supplies. The
 * constructor wraps both paths in Xcode descriptors with empty versions, and the overrides derive
 * tool locations from the toolchain path.
 */
using Bee.Core;
using Bee.NativeProgramSupport;
using Bee.Toolchain.IOS;
using Bee.Toolchain.Xcode;
using Bee.Tools;
using NiceIO;

namespace Unity.IL2CPP.Bee.BuildLogic.iOS
{
    public class iOSSdkWithCustomToolchainPath : IOSSdk
    {
        public iOSSdkWithCustomToolchainPath(Architecture arch, NPath toolchain, NPath sysRoot, XcodePlatformSdk.Identifier platformIdentifier = default(XcodePlatformSdk.Identifier)) : base(
            new XcodeInstallation(toolchain, new System.Version(), false), new XcodePlatformSdk(sysRoot, platformIdentifier, new System.Version(), false), arch)
        {
            SysRoot = sysRoot;
            Path = toolchain;
        }

        public override NPath Path { get; }
        /// <summary>
        /// This comes from the platform SDK built in the constructor, so it is an empty version.
        /// </summary>
        public override System.Version Version => PlatformSdk.Version;
        /// <summary>
        /// The platform follows the identifier passed to the constructor.
        /// </summary>
        public override Platform Platform => XcodePlatformSdk.PlatformFor(PlatformSdk.PlatformIdentifier);
        public override NPath BinPath => $"{Path}/usr/bin";
        public override bool SupportedOnHostPlatform => true;
        public override NPath SysRoot { get; }

        /// <summary>
        /// For toolchain /tc this gives /tc/usr/bin/clang++, plus the host's executable suffix.
        /// </summary>
        public override NPath CppCompilerPath => BinPath.Combine("clang++"+HostPlatform.Exe);
        public override NPath StaticLinkerPath => BinPath.Combine("libtool"+HostPlatform.Exe);
        public override NPath DynamicLinkerPath => BinPath.Combine("clang++"+HostPlatform.Exe);
    }
}

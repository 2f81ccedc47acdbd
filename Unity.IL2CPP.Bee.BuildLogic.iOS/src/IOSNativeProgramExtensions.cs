/*
 * Scopes a native program's compiler customizations to Xcode clang settings that apply only to
 * iOS, tvOS or visionOS toolchains.
 */
using Bee.Core;
using Bee.NativeProgramSupport;
using Bee.Toolchain.Xcode;
using Bee.Toolchain.IOS;

static class IOSNativeProgramExtensions
{
    public static ICustomizationFor<XcodeClangCompilerSettings> CompilerSettingsForIosOrTvosOrVisionos(this NativeProgram nativeProgram)
    {
        // The predicate matches on the toolchain's platform type.
        return CLikeCompiler.TypedCompilerCustomizationsFor<XcodeClangCompilerSettings>(nativeProgram, c => c.ToolChain.Platform is IosPlatform || c.ToolChain.Platform is TvosPlatform || c.ToolChain.Platform is VisionOSPlatform);
    }
}

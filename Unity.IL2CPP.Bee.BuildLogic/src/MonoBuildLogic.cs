using System;
using System.Linq;
using Bee.NativeProgramSupport;
using NiceIO;

namespace Unity.IL2CPP.Bee.BuildLogic
{
    /// <summary>
    /// The parts of the distribution's Mono sources that the managed debugger needs: eglib (Mono's
    /// small glib) and the debugger agent with the Mono utilities it runs on. Both are built only
    /// when libil2cpp links the debugger.
    /// </summary>
    public class MonoBuildLogic
    {
        private NPath MonoDirectory { get; }
        private NPath MonoSourcesDirectory => MonoDirectory.Combine("mono");
        private NPath EgLibDirectory => MonoSourcesDirectory.Combine("eglib");

        public MonoBuildLogic(NPath il2CppDistributionDirectory)
        {
            MonoDirectory = il2CppDistributionDirectory.Combine("external/mono");
        }

        // Platform variants (gunicode-win32.c, mono-log-android.c, mach-support-amd64.c, ...) are
        // added by the platform logics for their own configurations, so they are left out here.
        private static readonly string[] PlatformVariantMarkers = { "-win32", "-windows", "-android", "-darwin", "-osx", "-ios", "mach-", "-amd64", "-x86", "-arm", "-wasm" };

        private static bool IsPortable(NPath file) => !PlatformVariantMarkers.Any(m => file.FileNameWithoutExtension.Contains(m));

        public NativeProgram CreateEgLibProgram()
        {
            var eglib = new NativeProgram("eglib");
            // The folder is listed when the program is set up, so a distribution without the
            // debugger sources only fails when the debugger is built.
            eglib.Sources.Add(_ => EgLibDirectory.FilesIfExists("*.c").Where(IsPortable));
            eglib.PublicIncludeDirectories.Add(EgLibDirectory);
            eglib.IncludeDirectories.Add(MonoDirectory);
            eglib.Defines.Add("HAVE_CONFIG_H");
            return eglib;
        }

        public NativeProgram CreateRuntimeDebuggerProgram(Func<CompilationRequestConfiguration, ILibrary> boehmGC, ILibrary egLib, string[] additionalDefines)
        {
            var debugger = new NativeProgram("il2cpp-mono-debugger");
            debugger.Sources.Add(_ => MonoSourcesDirectory.Combine("mini").FilesIfExists("debugger-*.c").Where(IsPortable));
            debugger.Sources.Add(_ => MonoSourcesDirectory.Combine("utils").FilesIfExists("*.c").Where(IsPortable));
            debugger.IncludeDirectories.Add(MonoDirectory);
            debugger.IncludeDirectories.Add(MonoSourcesDirectory);

            // The agent is compiled against libil2cpp instead of the Mono runtime, with
            // the same collector and the same extra defines as libil2cpp.
            debugger.Defines.Add("RUNTIME_IL2CPP", "IL2CPP_MONO_DEBUGGER=1", "HAVE_BDWGC_GC", "HAVE_CONFIG_H");
            if (additionalDefines != null)
                debugger.Defines.Add(additionalDefines);

            debugger.Libraries.Add(boehmGC);
            debugger.Libraries.Add(egLib);
            return debugger;
        }
    }
}

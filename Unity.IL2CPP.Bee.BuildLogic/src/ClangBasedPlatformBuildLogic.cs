/*
 * Supplies clang-specific compiler and warning settings for a platform's build logic. Each
 * compiler customization is registered against a condition that includes the inherited
 * ForMyPlatform predicate, so the setting takes effect only for configurations that predicate
 * accepts. Every program gets strict-overflow and strict-aliasing optimization set to Ignore,
 * Debug and Profiling clang builds get a DSE workaround, and the three sanitizer build
 * configurations get their sanitizer flags. Generated code gets its own define and flag before the
 * base class configures it further, and intrinsics feature flags are turned into clang -m
 * switches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NiceIO;
using Unity.IL2CPP.Api;
using Unity.Api.Attributes;
using Bee.NativeProgramSupport;
using Bee.Toolchain.GNU;
using Bee.Toolchain.LLVM;

namespace Unity.IL2CPP.Bee.BuildLogic
{
    public abstract class ClangBasedPlatformBuildLogic: PlatformBuildLogic
    {
        protected ClangBasedPlatformBuildLogic(EnvironmentData environmentData) : base(environmentData)
        {
        }

        public override void ApplySettingsValidForAllPrograms(NativeProgram program)
        {
            program.CompilerSettingsForGccLike().Add(ForMyPlatform,
                compiler => compiler.WithOptimization(StrictOverflowOptimization.Ignore).WithOptimization(StrictAliasingOptimization.Ignore)
                );

            // The predicate requires both the platform match and a Debug or Profiling CodeGen, so
            // other CodeGen values never receive the workaround.
            program.CompilerSettingsForClang().Add(
                (cfg) => ForMyPlatform(cfg) && (cfg.CodeGen == CodeGen.Debug || cfg.CodeGen == CodeGen.Profiling),
                compiler => compiler.WithLlvmDseBugWorkaroundEnabled(true)
            );

            // This uses the two-condition overload from CustomizationForExtensions. That overload
            // hands the compiler back unchanged unless both ForMyPlatform and IsSanitizerEnabled
            // return true.
            program.CompilerSettingsForClang().Add(
                ForMyPlatform,
                IsSanitizerEnabled,
                (CompilationRequestConfiguration config, ClangCompilerSettings compiler) =>
                {
                    // Abort-on-first-error is applied before the switch, so all three sanitizer
                    // cases keep it. The discard arm would return the compiler with only this
                    // change, though IsSanitizerEnabled lets only those three configurations reach
                    // this point.
                    compiler = compiler.WithSanitizerAbortOnFirstError(true);
                    return config.CompilationSettings.Configuration switch
                    {
                        BuildConfiguration.UndefinedBehaviorSanitizer
                            => compiler.WithSanitizers(Sanitizer.Undefined),
                        BuildConfiguration.AddressSanitizer
                            => compiler.WithSanitizers(new Sanitizer[] { Sanitizer.Address }).WithDefines(new[] { "IL2CPP_SANITIZE_ADDRESS=1" }),
                        BuildConfiguration.MemorySanitizer
                            => compiler.WithSanitizers(Sanitizer.Memory).WithCustomFlags(new[]
                            {
                                "-fno-sanitize=function", // usually a C++14's vtable mismatch from the -Wundefined
                                "-fno-sanitize=vptr", // runtime type info mismatch (as some projects are not compiled with RTTI enabled)
                                "-fno-sanitize=null", // IL2CPP_OFFSET_OF in metadata
                                "-fno-sanitize=alignment", // some library call allowed to set unaligned pointer for a Memory Pool block
                                "-fno-sanitize=float-cast-overflow", // some clamping missing in the code
                                "-fsanitize-trap=all", // show the local stack instead of non-informative MSAN's deep call stack
                            }),
                        _ => compiler
                    };
                });
        }
        /// <summary>
        /// An expression-bodied property, so each read builds a new delegate. It returns true for
        /// exactly three configurations: AddressSanitizer, UndefinedBehaviorSanitizer and
        /// MemorySanitizer.
        /// </summary>
        static Func<CompilationRequestConfiguration, bool> IsSanitizerEnabled =>
            (settings) => settings.CompilationSettings.Configuration == BuildConfiguration.AddressSanitizer ||
                settings.CompilationSettings.Configuration == BuildConfiguration.UndefinedBehaviorSanitizer ||
                settings.CompilationSettings.Configuration == BuildConfiguration.MemorySanitizer;

        /// <summary>
        /// The ignored names come first as Silent, followed by the error names as AsError. That
        /// gives 13 entries (1 + 12) in general and 14 on x86, where one extra name is appended.
        /// </summary>
        public override WarningAndPolicy[] WarningPoliciesFor(CompilationRequestConfiguration config)
        {
            string[] warningsToIgnore =
                {
                    "switch",
                };

            var warningsToError = new List<string>
            {
                "trigraphs",
                "tautological-compare",
                "invalid-offsetof",
                "implicitly-unsigned-literal",
                "integer-overflow",
                "shift-negative-value",
                "unknown-attributes",
                "implicit-function-declaration",
                "null-conversion",
                "missing-declarations",
                "unused-value",
                "pragma-once-outside-header"
            };

            if (config.ToolChain.Architecture.IsX86)
            {
                // Unlike the other names, this one carries an "error=" prefix. It is still wrapped
                // with AsError in the same way as the rest.
                warningsToError.Add("error=atomic-alignment");
            }

            return
                warningsToIgnore.Select(s => new WarningAndPolicy(s, WarningPolicy.Silent))
                    .Concat(warningsToError.Select(s => new WarningAndPolicy(s, WarningPolicy.AsError)))
                    .ToArray();
        }

        /// <summary>
        /// `yield break` makes this an empty lazily evaluated sequence, so callers enumerate no
        /// paths.
        /// </summary>
        public override IEnumerable<NPath> GetNativeBclDependencies()
        {
            yield break;
        }

        public override void ConfigureGeneratedCodeProgram(NativeProgram generatedCodeProgram)
        {
            // The define is added only when the environment uses the new BCL. The clang flag below
            // is added whenever ForMyPlatform holds.
            if (EnvironmentData.UsingNewBcl)
                generatedCodeProgram.Defines.Add(ForMyPlatform, "FORCE_PINVOKE_libSystem_Native_INTERNAL");
            generatedCodeProgram.CompilerSettingsForClang().Add(ForMyPlatform, cfg => cfg.WithCustomFlags(
                new[]
                {
                    // IL2CPP relies on C-style integer downcast
                    "-fno-strict-float-cast-overflow",
                }));

            // The base implementation runs last, after this class has registered its define and
            // flag.
            base.ConfigureGeneratedCodeProgram(generatedCodeProgram);
        }

        /// <summary>
        /// Arguments follow the order of the input flags, and a repeated flag yields a repeated
        /// argument. Flags without a case add nothing. For example, [FMA, POPCNT] gives ["-mfma",
        /// "-mpopcnt"], and an empty input gives an empty array.
        /// </summary>
        protected override string[] GetIntrinsicsCompilerArgs(IntrinsicsFeatureFlags[] flags)
        {
            var args = new List<string>();
            foreach (var intrinsicsFeatureFlag in flags)
            {
                switch (intrinsicsFeatureFlag)
                {
                    case IntrinsicsFeatureFlags.AES_NI:
                        args.Add("-maes");
                        break;
                    case IntrinsicsFeatureFlags.BMI1:
                        args.Add("-mbmi");
                        break;
                    case IntrinsicsFeatureFlags.BMI2:
                        args.Add("-mbmi2");
                        break;
                    case IntrinsicsFeatureFlags.FMA:
                        args.Add("-mfma");
                        break;
                    case IntrinsicsFeatureFlags.LZCNT:
                        args.Add("-mlzcnt");
                        break;
                    case IntrinsicsFeatureFlags.PCLMULQDQ:
                        args.Add("-mpclmul");
                        break;
                    case IntrinsicsFeatureFlags.POPCNT:
                        args.Add("-mpopcnt");
                        break;
                    case IntrinsicsFeatureFlags.SERIALIZE:
                        args.Add("-mserialize");
                        break;
                }
            }
            return args.ToArray();
        }
    }
}

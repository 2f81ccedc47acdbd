/*
 * Provides adapters that let build code write conditions and customizations typed on
 * CompilationRequestConfiguration while Bee's APIs work with the base NativeProgramConfiguration.
 * Each adapter wraps the typed delegate in a lambda that casts the configuration, so a
 * configuration of another type throws InvalidCastException when it is evaluated. The file also
 * provides file listing with a dummy fallback, space-joining of strings, and the FilesBundle
 * record that conversion results use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bee.Core;
using Bee.NativeProgramSupport;
using Bee.Tools;
using NiceIO;
using Unity.IL2CPP.Api;

namespace Unity.IL2CPP.Bee.BuildLogic
{
    public static class KeyedValueWithConditionExtensions
    {
        public static void Add<TKey, TValue>(this KeyedValueWithConditions<TKey, TValue, NativeProgramConfiguration> self,
            Func<CompilationRequestConfiguration, bool> condition1, Func<CompilationRequestConfiguration, bool> condition2, TValue value, params TKey[] keys)
        {
            // Because of `&&`, condition2 runs only when condition1 returns true.
            self.Add(configuration => condition1((CompilationRequestConfiguration)configuration) && condition2((CompilationRequestConfiguration)configuration), value, keys);
        }
    }


    public static class CustomizationForExtensions
    {
        public static void Add<TCustomization>(this ICustomizationFor<TCustomization> self, Func<CompilationRequestConfiguration, bool> condition, Func<TCustomization, TCustomization> customization)
            => self.Add(npc => condition((CompilationRequestConfiguration)npc), customization);

        public static void Add<TCustomization>(this ICustomizationFor<TCustomization> self, Func<CompilationRequestConfiguration, bool> condition, Func<TCustomization, TCustomization> customizationFunc, params NPath[] onlyOnThesePaths)
            => self.Add(c => condition((CompilationRequestConfiguration)c), customizationFunc, onlyOnThesePaths);

        /// <summary>
        /// The two predicates are merged into one and forwarded to the single-condition overload.
        /// </summary>
        public static void Add<TCustomization>(this ICustomizationFor<TCustomization> self, Func<CompilationRequestConfiguration, bool> condition1, Func<CompilationRequestConfiguration, bool> condition2, Func<TCustomization, TCustomization> customizationFunc)
            => Add(self, c => condition1(c) && condition2(c), customizationFunc);

        /// <summary>
        /// The customization is wrapped so that it returns its input unchanged when the condition
        /// is false. The result goes to the overload that casts inside a two-argument
        /// customization.
        /// </summary>
        public static void Add<TCustomization>(this ICustomizationFor<TCustomization> self, Func<CompilationRequestConfiguration, bool> condition, Func<CompilationRequestConfiguration, TCustomization, TCustomization> customizationFunc)
            => Add(self, (config, customization) => condition(config) ? customizationFunc(config, customization) : customization);

        public static void Add<TCustomization>(this ICustomizationFor<TCustomization> self, Func<CompilationRequestConfiguration, bool> condition1, Func<CompilationRequestConfiguration, bool> condition2, Func<CompilationRequestConfiguration, TCustomization, TCustomization> customizationFunc)
            => Add(self, (config, customization) => condition1(config) && condition2(config) ? customizationFunc(config, customization) : customization);

        public static void Add<TCustomization>(this ICustomizationFor<TCustomization> self, Func<CompilationRequestConfiguration, TCustomization, TCustomization> customizationFunc)
            => self.Add((npc, customization) => customizationFunc((CompilationRequestConfiguration)npc, customization));
    }

    public static class NiceIOExtensions
    {
        /// <summary>
        /// The search pattern is "*.ext", or "*" when no extension is given. When nothing matches,
        /// the method returns one path that is never created. For example, directory "out" with
        /// "cpp" gives "out/dummy.cpp".
        /// </summary>
        public static NPath[] FilesIfNotEmptyOrDummy(this NPath directory, bool recurse = false, string desiredExtension = "")
        {
            var files = directory.FilesIfExists(desiredExtension.Any() ? $"*.{desiredExtension}" : "*", recurse);

            return files.Any() ? files : new [] { $"{directory}/dummy".ToNPath().ChangeExtension(desiredExtension) };
        }
    }

    public static class StringArrayExtensions
    {
        /// <summary>
        /// Elements are joined with single spaces and no leading or trailing space. ["-a", "-b"]
        /// becomes "-a -b", and an empty input gives "".
        /// </summary>
        public static string AggregateWithSpace(this IEnumerable<string> elements)
        {
            var sb = new StringBuilder();
            var first = true;
            foreach (var el in elements)
            {
                if (!first)
                    sb.Append(" ");
                sb.Append(el);
                first = false;
            }

            return sb.ToString();
        }
    }

    public sealed record FilesBundle: DeployablesCollection<FilesBundle, DeployableFile>
    {
        public NPath Location { get; private set; }

        private FilesBundle(NPath location, NPath[] files) : base()
        {
            Location = location;
            // Each file's deploy path is computed relative to Location once, at construction time.
            Deployables.Add(files.Select(f => new DeployableFile(f, f.RelativeTo(Location))));
        }

        /// <summary>
        /// The `with` expression copies the record returned by the base class and replaces only
        /// Location with the destination path.
        /// </summary>
        protected override FilesBundle DeployToInternal(NPath destinationDirectory, NPath destinationSubDirectory)
            => base.DeployToInternal(destinationDirectory, destinationSubDirectory) with { Location = $"{destinationDirectory}/{destinationSubDirectory}" };

        /// <summary>
        /// With no extensions, every file is taken recursively and a dummy is added if none exist.
        /// With extensions, only the first one has the dummy fallback. For example, ("cpp", "h")
        /// with only .h files present yields those .h files plus dummy.cpp.
        /// </summary>
        public static FilesBundle ReadFromDisk(NPath bundleDir, params string[] fileExtensions)
        {
            if (fileExtensions.Empty())
                return new FilesBundle(bundleDir, bundleDir.FilesIfNotEmptyOrDummy(true));

            return new FilesBundle(bundleDir,
                bundleDir.FilesIfNotEmptyOrDummy(true, fileExtensions.First())
                    .Concat(
                        // we don't want to create "dummy" file if there are no other source files
                        fileExtensions.Skip(1).SelectMany(fileExt => bundleDir.FilesIfExists($"*.{fileExt}", true))
                    ).ToArray()
                );
        }

        /// <summary>
        /// A dummy is never added, so the bundle may be empty.
        /// </summary>
        public static FilesBundle ReadFromDiskIfFilesExist(NPath bundleDir, params string[] fileExtensions)
        {
            NPath[] files = fileExtensions.Any()
                ? fileExtensions.SelectMany(fileExt => bundleDir.FilesIfExists($"*.{fileExt}", true)).ToArray()
                : bundleDir.FilesIfExists("*", true);

            return new FilesBundle(bundleDir, files);
        }
    }
}

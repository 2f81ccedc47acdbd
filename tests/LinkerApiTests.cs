/*
 * Checks how a LinkRequest becomes linker arguments through OptionObjectsGraph, and which of its
 * fields ObjectsAsAPI reports as input files and as output files or directories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NiceIO;
using Unity.Api.Attributes;
using Unity.Linker.Api;
using Xunit;

namespace Tests
{
    public class LinkerApiTests
    {
        /// <summary>
        /// These are appended after every other argument, even when the request sets none of them,
        /// so each expected list ends with them.
        /// </summary>
        static readonly string[] InitializedActions = { "--trim-mode=link", "--action=link", "--core-action=skip", "--user-action=link" };

        [Fact]
        public void LinkRequestBecomesItsCommandLine()
        {
            var request = new LinkRequest
            {
                SearchDirectory = new List<string> { "a", "b" },
                Out = "out",
                RuleSet = RuleSet.Aggressive,
                EnableReport = true,
                EnableFeature = new List<Feature> { Feature.Inlining, Feature.EmptyScopeRemoval },
                DotnetRuntimeFeature = DotnetRuntimeFeatures.FullGlobalization | DotnetRuntimeFeatures.ReflectionEmit,
            };

            // Order matters: lists repeat their option once per item, a true bool is a bare
            // switch, enums use their names, and a flags value joins its names with a comma.
            Assert.Equal(new[]
            {
                "--search-directory=a", "--search-directory=b", "--out=out", "--rule-set=Aggressive", "--enable-report",
                "--enable-feature=Inlining", "--enable-feature=EmptyScopeRemoval", "--dotnet-runtime-feature=FullGlobalization,ReflectionEmit",
            }.Concat(InitializedActions), OptionObjectsGraph.ToCommandLine(request));
        }

        [Fact]
        public void OptionsAtTheirDefaultAreLeftOut()
        {
            var request = new LinkRequest { Reference = new List<string>(), EnableReport = false, RuleSet = RuleSet.Minimal };
            // An empty list, a false bool and RuleSet.Minimal add nothing, leaving only the
            // appended actions.
            Assert.Equal(InitializedActions, OptionObjectsGraph.ToCommandLine(request));
        }

        [Theory]
        [InlineData(nameof(LinkRequest.Dotnetprofile), "--dotnetprofile=x")]
        [InlineData(nameof(LinkRequest.I18n), "--i18n=x")]
        [InlineData(nameof(LinkRequest.G), "--g=x")]
        public void OptionNamesAreKebabCase(string field, string argument)
        {
            var request = new LinkRequest();
            var info = typeof(LinkRequest).GetField(field);
            // Sets just the named field by reflection, true for a bool and "x" otherwise; First()
            // skips the trailing actions.
            info.SetValue(request, info.FieldType == typeof(bool) ? true : "x");
            Assert.Equal(argument, OptionObjectsGraph.ToCommandLine(request).First());
        }

        [Fact]
        public void InputFilesAreFileOptionsAndTheFilesDirectlyInDirectoryOptions()
        {
            var dir = new NPath(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            try
            {
                dir.Combine("a.dll").WriteAllText("");
                dir.Combine("sub/b.dll").WriteAllText("");
                var request = new LinkRequest
                {
                    SearchDirectory = new List<string> { dir.ToString(), dir.Combine("missing").ToString() },
                    Reference = new List<string> { "ref.dll" },
                    IncludeAssembly = new[] { "user.dll" },
                    Out = "out",
                };

                // Sorting both sides ordinally makes the comparison ignore order. Only a.dll,
                // directly in the search directory, counts, not sub/b.dll; the missing directory
                // adds nothing, and Out is not an input.
                var inputs = ObjectsAsAPI.ExtractInputFilesFromAttributesIn(null, request).Select(p => p.ToString()).OrderBy(p => p, StringComparer.Ordinal);
                Assert.Equal(new[] { dir.Combine("a.dll").ToString(), "ref.dll", "user.dll" }.OrderBy(p => p, StringComparer.Ordinal), inputs);
            }
            finally
            {
                dir.DeleteIfExists();
            }
        }

        [Fact]
        public void TargetsAreOutputFileAndOutputDirectoryOptions()
        {
            var request = new LinkRequest { Out = "out", SnapshotOut = "snap", DependenciesFile = "deps.xml.gz", OutputPinvokes = "pinvokes.json", Reference = new List<string> { "ref.dll" } };

            var (outputFiles, outputDirectories) = ObjectsAsAPI.ExtractTargetsFromAttributesIn(request, null);

            // DependenciesFile and OutputPinvokes are output files, Out and SnapshotOut are output
            // directories, and the Reference input appears in neither.
            Assert.Equal(new NPath[] { "deps.xml.gz", "pinvokes.json" }, outputFiles);
            Assert.Equal(new NPath[] { "out", "snap" }, outputDirectories);
        }
    }
}

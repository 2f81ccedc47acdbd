/*
 * Holds every option for one linker run as a plain mutable object, one public field per setting,
 * with attributes attaching help text, short aliases, path kinds, help visibility and analytics
 * labels for the code that reads them. The class has no constructor, methods or validation, so
 * unset fields keep C# defaults: null for strings, arrays and lists, false for bools, and the zero
 * member of each enum. Only the four action strings start out with a value. Several help texts
 * name defaults or companion options that nothing here applies or checks, so a request can hold
 * contradictory or incomplete settings.
 */
using System;
using System.Collections.Generic;
using Unity.Api.Attributes;

namespace Unity.Linker.Api
{
    public sealed class LinkRequest
    {
        /// <summary>
        /// Collections mix List&lt;string&gt; and string[] and all start null rather than empty, so
        /// readers must handle null. NoDefaultSearchDirs, per its help text, concerns separate
        /// default directories, not these entries.
        /// </summary>
        [IsPath(PathKind.Directory)] [HelpDetails("Add a directory where the linker will look for assemblies"), OptionAlias("d")] public List<string> SearchDirectory;
        [IsPath(PathKind.File)] [HelpDetails("Specify additional file location used to resolve assembly references")] public List<string> Reference;
        [IsPath(PathKind.Directory)] [HelpDetails("Add a directory where the linker will look for descriptor files"), OptionAlias("f")] public List<string> DescriptorDirectory;
        /// <summary>
        /// The help text names `output` as the default, but the field itself starts null when
        /// unset.
        /// </summary>
        [IsPath(PathKind.OutputDirectory)] [HelpDetails("Specify the output directory, default to `output'"), OptionAlias("o")] public string Out;
        [HelpDetails("Action per assembly"), OptionAlias("p")] public string[] AdditionalAction;
        [HelpDetails("Add a new step to the pipeline."), OptionAlias("s")] public string[] CustomStep;
        /// <summary>
        /// Stored exactly as given; nothing here splits the key-value pairs the help text
        /// describes.
        /// </summary>
        [HelpDetails("Populates context data set with user specified key-value pair")] public string[] CustomData;
        [IsPath(PathKind.File)][HelpDetails("Link from an XML descriptor"), OptionAlias("x")] public List<string> IncludeLinkXml;
        [IsPath(PathKind.File)][HelpDetails("Link from a list of assemblies"), OptionAlias("a")] public string[] IncludeAssembly;
        [IsPath(PathKind.File)][HelpDetails("Link public and family members from a list of assemblies"), OptionAlias("r")] public string[] IncludePublicAssembly;
        [IsPath(PathKind.Directory)][HelpDetails("Assemblies in the directory will be processed for roots")] public string[] IncludeDirectory;
        [HelpDetails("Link from an mono-api-info descriptor"), OptionAlias("i")] public string[] IncludeXApi;
        /// <summary>
        /// When unset this holds Minimal, the enum's value 0, so an unset request is
        /// indistinguishable from one that asked for Minimal.
        /// </summary>
        [Analytics("The rule set that was used")] [HelpDetails("How conservative or aggressive to be")] public RuleSet RuleSet;
        [HideFromHelp, OptionAlias("m")] public string[] Parameter;
        [HelpDetails("Enables generation of debug symbols for each linked module")] public bool LinkSymbols;
        /// <summary>
        /// Independent of KeepDebugMembers further down: both can be true at once, and this class
        /// does not decide which wins.
        /// </summary>
        [HelpDetails("Disable preservation of members used via debugging attributes such as DebuggerDisplayAttribute")] public bool DisableKeepDebugMembers;
        [HelpDetails("Create a new unique guid for each linked module")] public bool NewMvid;
        /// <summary>
        /// Separate from NewMvid; either can be true without the other, and nothing here links the
        /// two.
        /// </summary>
        [HelpDetails("The new unique guid for each linked module will be deterministic"), OptionAlias("deterministic")] public bool DeterministicMvid;
        [HelpDetails("Print the version number"), OptionAlias("v")] public bool Version;
        [HideFromHelp] public string G;
        [HideFromHelp] public string B;
        [HideFromHelp] public string T;
        [Analytics("Whether or not emitting additional diagnostic reports was enabled")] [HelpDetails("Enables generation of a preservation report.")] public bool EnableReport;
        [HelpDetails("Enables the reduced tracing feature.  This will result in less verbose tracing output")] public bool ReducedTracing;
        /// <summary>
        /// Null means the default path named in the help text; that path is not stored in the
        /// field.
        /// </summary>
        [IsPath(PathKind.OutputFile)] [HelpDetails("Specify the dependencies file path, if unset the default path is used: <output directory>/linker-dependencies.xml.gz")] public string DependenciesFile;
        /// <summary>
        /// The help text pairs this with EnableReport, but setting it alone is not rejected here.
        /// </summary>
        [HelpDetails("Enables generation of a dependency report.  This file can be large.  Should be used in conjunction with --enable-report")] public bool DumpDependencies;
        [HideFromHelp]public string DependenciesFileFormat;
        [Analytics("Whether or not the snapshot diagnostic ability was enabled")] [HelpDetails("A copy of the inputs to and outputs of the linker will be copied into a unique directory under --snapshot-out")] public bool EnableSnapshot;
        /// <summary>
        /// The default in the help text matches Constants.DefaultSnapshotDirectoryUnderTemp under
        /// the temp folder; the field is null when unset.
        /// </summary>
        [IsPath(PathKind.OutputDirectory)] [HelpDetails("The directory where snapshots should be placed.  Defaults to %TEMP%\\UnityLinker//Snapshots")] public string SnapshotOut;
        /// <summary>
        /// Help says this requires EnableSnapshot; the two bools are set independently and not
        /// cross-checked.
        /// </summary>
        [HelpDetails("Creates a directory with all inputs needed to create a precompiled code size or performance test.  Requires --enable-snapshot")] public bool BuildTestBundle;
        /// <summary>
        /// The file name in this and the next help text equals Constants.PauseFileName.
        /// </summary>
        [HelpDetails("UnityLinker will pause at start up until the DeleteToResume.txt file in the output directory is deleted")] public bool EnablePause;
        [HelpDetails("UnityLinker will pause before exiting until the DeleteToResume.txt file in the output directory is deleted")] public bool EnableExitPause;
        [HelpDetails("Attributes on types, methods, etc will be removed if the attribute type is not used")] public bool UsedAttrsOnly;
        [HelpDetails("Keep attributes used for manual dependency tracking. Defaults to false")] public bool KeepDepAttributes;
        /// <summary>
        /// The file name in the help text equals Constants.ProfileJsonFileName; ProfilerOutputFile
        /// below is a separate field, null when unset.
        /// </summary>
        [HelpDetails("Enables performance profiling  A profile.json file will be generated in the output directory")] public bool ProfilerReport;
        [IsPath(PathKind.OutputFile)] [HelpDetails("The location where to write the profiler output")] public string ProfilerOutputFile;
        [HelpDetails("In linked assemblies, attributes on assemblies, types, and methods related to security will be removed")]public bool StripSecurity;
        /// <summary>
        /// Can be true together with StripSecurity; the pair is not reconciled here.
        /// </summary>
        [HideFromHelp]public bool DisableStripSecurity;
        [HelpDetails("Disables stripping of embedded link xml resources after they have been processed")]public bool DisableStripDescriptors;
        [HelpDetails("Disables stripping of embedded substitution xml resources after they have been processed")]public bool DisableStripSubstitutions;
        [HelpDetails("Skips reading embedded substitutions")]public bool IgnoreSubstitutions;
        [HelpDetails("Skips reading embedded descriptors")]public bool IgnoreDescriptors;
        [HelpDetails("Skips reading embedded attributes. Defaults to false")]public bool IgnoreLinkAttributes;
        /// <summary>
        /// Shares its help text with Substitutions below; they are two separate lists and nothing
        /// here merges them.
        /// </summary>
        [IsPath(PathKind.File)] [HelpDetails("Configuration file with field or methods substitution rules")] public List<string> IncludeSubstitution;
        [IsPath(PathKind.File)][HelpDetails("Supplementary custom attribute definitions for attributes controlling the linker behavior.")]public List<string> IncludeLinkAttributes;
        [HelpDetails("Remove XML link attributes resources for linked assemblies")] public bool DisableStripLinkAttributes;
        [HideFromHelp]public bool SkipUnresolved;
        [HelpDetails("The class library profile to link against")] public string Dotnetprofile;
        /// <summary>
        /// The help text lists il2cpp and mono, yet the enum also has CoreClr and Undefined; an
        /// unset request holds Undefined.
        /// </summary>
        [HelpDetails("The runtime the code will be ran on.  `il2cpp` or `mono`")] public DotnetRuntime Dotnetruntime;
        [HelpDetails("The target architecture")] public string Architecture;
        [HelpDetails("The platform being targeted")] public string Platform;
        [HelpDetails("Enables searching of the profile directories for assemblies")] public bool IncludeProfileSearchDirs;
        [HelpDetails("Enables inclusion of linker descriptors for the specified dotnetprofile")] public bool IncludeProfileDescriptors;
        [HelpDetails("Enables the same set of options that the unity editor would use")] public bool UseEditorOptions;
        [HelpDetails("Disables output to stdout")] public bool Silent;
        /// <summary>
        /// These four lists can each be null, empty or hold duplicates. The same Feature can sit in
        /// several lists, and All, value 0, may appear beside specific features.
        /// </summary>
        [HideFromHelp] public List<Feature> EnableFeature;
        [HideFromHelp] public List<Feature> EnableFeatureForCore;
        [HideFromHelp] public List<Feature> EnableFeatureForUser;
        [HideFromHelp] public List<Feature> EnableFeatureForUnity;
        [HideFromHelp] public bool SkipModificationExceptions;
        [HelpDetails("Allows visibility changes in order to make modifications")] public bool AllowVisibilityChanges;
        /// <summary>
        /// A single flags value. For example, AllowDebugging plus Development stores 6, and an
        /// unset request holds None.
        /// </summary>
        [HelpDetails("Used to pass along bool settings from UnityEditor's `EditorUserBuildSettings`")] public EditorSettingsFlags EditorSettingsFlag;
        [Analytics("Whether or not engine code stripping was enabled")] [HelpDetails("Enables removal of entire unused UnityEngine modules")] public bool EnableEngineModuleStripping;
        public bool DisableEngineModuleSupport;
        public bool KeepOverloadsOfRequiredByNative;
        public bool DisableRequiredByNativeForFieldsAndProperties;
        /// <summary>
        /// A list because EngineStrippingFlags are sequential values, not bits: OR-ing them would
        /// merge EnableAnalytics, value 0, into nothing.
        /// </summary>
        [HelpDetails("Enables special engine stripping behaviors")] public List<EngineStrippingFlags> EngineStrippingFlag;
        /// <summary>
        /// This path and EditorDataFile are described as required when EnableEngineModuleStripping
        /// is true, but both stay null unless set, with no check here.
        /// </summary>
        [IsPath(PathKind.File)] [HelpDetails("Path to the modules.asset file.  Required if engine module stripping is enabled")] public string EngineModulesAssetFile;
        [IsPath(PathKind.File)] [HelpDetails("Path to the file containing data from the editor.  Required if engine module stripping is enabled")] public string EditorDataFile;
        public bool IncludeUnityEngine;
        [IsPath(PathKind.File)] [HelpDetails("Assemblies to process for roots, applying unity specific root resolution logic")] public string[] IncludeUnityRootAssembly;
        /// <summary>
        /// Unset requests hold Undefined, value 0, of UnityRootResolutionStrategy.
        /// </summary>
        [Analytics("The strategy used for determining the roots")] [HideFromHelp]public UnityRootResolutionStrategy UnityRootStrategy;
        public bool NoSweep;
        public bool KeepLinkTimeAttributes;
        /// <summary>
        /// Help says this requires EnableSnapshot; the dependency is not enforced in this class.
        /// </summary>
        [Analytics("Whether or not the diagnostic ability to dump the assemblies to il was enabled")] [HelpDetails("Enables dumping of assemblies to il and running peverify.  Requires --enable-snapshot.  Will cause noticeable increase in runtime.")] public bool EnableIldump;
        /// <summary>
        /// This list and the next can name the same entry; nothing here resolves such overlap.
        /// </summary>
        [HideFromHelp] [OptionAlias("disable-opt")] public List<string> DisableOptimization;
        [HideFromHelp] [OptionAlias("enable-opt")] public List<string> EnableOptimization;
        [HideFromHelp] public bool ExplicitReflection;
        [HideFromHelp] public bool EnableImprovedReflection;
        [HelpDetails("Indicate that this is a build with managed debugging enabled. Additional managed code may be preserved.")] public bool EnableDebugger;
        [HideFromHelp] public bool Verbose;
        [IsPath(PathKind.File)] [HelpDetails("Configuration file with field or methods substitution rules")] public List<string> Substitutions;
        [IsPath(PathKind.OutputFile)] [HelpDetails("Output a JSON file with all modules and entry points of the P/Invokes found")] public string OutputPinvokes;
        /// <summary>
        /// Requires EnableReport according to its help text; the object accepts it alone.
        /// </summary>
        [HelpDetails("A diagnostic ability which will generate link xml files to preserve everything that was removed.  --enable-report must also be used with this option")] public bool GeneratePreservations;
        [HideFromHelp] public bool DebugEnableAttach;
        [HideFromHelp] public string DebugRiderInstallPath;
        [HideFromHelp] public string DebugSolutionPath;
        [HelpDetails("Report all warnings as errors")] public bool Warnaserror;
        /// <summary>
        /// Warnaserror, this flag and the two lists after it are independent. All four can be set
        /// together, and precedence is decided elsewhere.
        /// </summary>
        [HelpDetails("Report no warnings as errors")] public bool WarnaserrorDisableAll;
        [HelpDetails("Report specific warnings as errors")] public List<string> WarnaserrorEnableList;
        [HelpDetails("Disable reporting specific warnings as errors")] public List<string> WarnaserrorDisableList;
        /// <summary>
        /// Kept as text, not a number; the '9999' default from the help text is not stored, so an
        /// unset field is null.
        /// </summary>
        [HelpDetails("Only print out warnings with version <= VERSION. Defaults to '9999'")] public string Warn;
        [HelpDetails("Disable specific warning messages")] public List<string> Nowarn;
        [HelpDetails("Show at most one analysis warning per assembly")] public bool Singlewarn;
        /// <summary>
        /// Mirrors the warn-as-error group: Singlewarn, this flag and both lists can be set at once
        /// without conflict checks.
        /// </summary>
        [HelpDetails("Disable showing one analysis warning per assembly")] public bool SinglewarnDisableAll;
        [HelpDetails("Show at most one analysis warning for a specific assembly")] public List<string> SinglewarnEnableList;
        [HelpDetails("Disable reporting specific warnings for a specific assembly")] public List<string> SinglewarnDisableList;
        [HideFromHelp] public string GenerateWarningsSuppressions;
        [HelpDetails("Apply any optimizations defined when this feature setting is a constant known at link time")] public List<string> EnableFeatureSetting;
        /// <summary>
        /// Identical help text to EnableFeatureSetting; only the field name tells enabling from
        /// disabling, and both lists can name the same setting.
        /// </summary>
        [HelpDetails("Apply any optimizations defined when this feature setting is a constant known at link time")] public List<string> DisableFeatureSetting;
        [HideFromHelp] public bool EnableLegacyStructLayoutMarkingBehavior;
        [HideFromHelp] public bool PrintCommandLine;
        [HelpDetails("Enables collection of analytics")] public bool EnableAnalytics;
        [HideFromHelp] public bool WriteNativePdbsAsPortable;
        [HideFromHelp] public bool Notrimwarn;
        [HelpDetails("Keep metadata which would otherwise be removed if not used.  all: Metadata for any member are all kept.  parametername: All parameter names are kept")] public List<string> KeepMetadata;
        [HideFromHelp] public bool EnableSerializationDiscovery;
        [HideFromHelp] public bool DisableOperatorDiscovery;
        [HideFromHelp] public bool EnableEventSourceSpecialHandling;
        /// <summary>
        /// One comma-separated string, not a list; nothing here splits it, and despite the help
        /// text's "all" default, it is null when unset.
        /// </summary>
        [HelpDetails("List of i18n assemblies to copy to the output directory.  Separated with a comma: none,all,cjk,mideast,other,rare,west.  Default is all"), OptionAlias("l")] public string I18n;
        [HelpDetails("Facade assemblies will not be linked away")] public bool KeepFacades;
        [HelpDetails("Enable preservation of members used via debugging attributes such as DebuggerDisplayAttribute")] public bool KeepDebugMembers;
        [HelpDetails("In copied assemblies, attributes on assemblies, types, and methods related to security will be removed")] public bool StripSecurityOnCopied;
        [HideFromHelp] public bool DisabledUnresolvedStubbing;
        [HelpDetails("Only the assemblies specified by --allowed-assembly can be resolved")] public bool AllowedAssembliesOnly;
        /// <summary>
        /// No help text of its own; it pairs with AllowedAssembliesOnly, and either can be set
        /// without the other.
        /// </summary>
        [IsPath(PathKind.File)] [OptionAlias("aa")] public string[] AllowedAssembly;
        [HelpDetails("Disables processing of elements in link xml files tagged with the specified `feature` attribute")] public List<string> DisablePreserveFeature;
        [HelpDetails("Removes the default search directories of `.` and `bin`")] public bool NoDefaultSearchDirs;
        [HelpDetails("Controls .NET Runtime features")] public DotnetRuntimeFeatures DotnetRuntimeFeature;
        [HideFromHelp] public bool InferEngineModules;
        /// <summary>
        /// The only fields with initializers are this and the next three. Each holds free text, so
        /// a value like "copy" or a misspelling is stored unchecked, and an explicit assignment
        /// replaces the initial value.
        /// </summary>
        [HelpDetails("Sets action for assemblies annotated with IsTrimmable attribute. Defaults to 'link'")] public string TrimMode = "link";
        [HelpDetails("Sets action for assemblies that have no IsTrimmable attribute. Defaults to 'link'")] public string Action = "link";
        /// <summary>
        /// Defaults to "skip", unlike the other three action strings, which start as "link".
        /// </summary>
        [HelpDetails("Action on the core assemblies, skip, copy or link, default to skip"), OptionAlias("c")] public string CoreAction = "skip";
        [HelpDetails("Action on the user assemblies, skip, copy or link, default to link"), OptionAlias("u")] public string UserAction = "link";
    }
}

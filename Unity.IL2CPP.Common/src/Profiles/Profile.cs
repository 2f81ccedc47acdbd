/*
 * Provides one shared instance of each known profile as a static field, and resolves profiles by
 * .NET major version, by an assembly's target framework attribute, by type or by name. Lookups by
 * type create a new instance through the parameterless constructor each time. Lookups by name, and
 * the type filters, go through a cache that is built lazily. On first use it scans this assembly
 * for concrete ProfileBase subclasses, creates one of each, and files it by Name. Extension
 * methods search a profile's directories for files and build a MONO_PATH string. ProfileBase
 * equality compares only the concrete type, so instances from the static fields, from the cache
 * and from GetProfile are equal when they share a class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using NiceIO;

namespace Unity.IL2CPP.Common.Profiles
{
    public static class Profile
    {
        /// <summary>
        /// Each field is created once, when the class is first initialised. The name cache builds
        /// separate instances, which still compare equal to these because equality is decided by
        /// type.
        /// </summary>
        public static readonly RuntimeProfile Net45 = new Net45Profile();
        public static readonly RuntimeProfile UnityJit = new UnityJitProfile();
        public static readonly RuntimeProfile UnityAotWin32 = new UnityAotWin32Profile();
        public static readonly RuntimeProfile UnityAotMacOS = new UnityAotMacOSProfile();
        public static readonly RuntimeProfile UnityAotLinux = new UnityAotLinuxProfile();
        public static readonly CompileTimeProfile Net471Api = new Net471ApiProfile();
        public static readonly CompileTimeProfile Net48Api = new Net48ApiProfile();
        public static readonly CompileTimeProfile UnityNet48Api = new UnityNet48ApiProfile();
        public static readonly RuntimeProfile Net8 = new Net8Profile();
        public static readonly RuntimeProfile Net8Ref = new Net8RefProfile();
        public static readonly RuntimeProfile Net9 = new Net9Profile();
        public static readonly RuntimeProfile Net9Ref = new Net9RefProfile();
        public static readonly RuntimeProfile UnityCoreClrWindows = new UnityCoreClrWindowsProfile();
        public static readonly RuntimeProfile UnityCoreClrMacOSx64 = new UnityCoreClrMacOSx64Profile();
        public static readonly RuntimeProfile UnityCoreClrMacOSArm64 = new UnityCoreClrMacOSArm64Profile();
        public static readonly RuntimeProfile UnityCoreClrLinux = new UnityCoreClrLinuxProfile();
        public static readonly RuntimeProfile UnityAot2PlatformAgnostic = new UnityAot2PlatformAgnosticProfile();
        public static readonly RuntimeProfile UnityAot2WindowsX64 = new UnityAot2WindowsX64Profile();
        public static readonly RuntimeProfile UnityAot2WindowsARM64 = new UnityAot2WindowsARM64Profile();
        public static readonly RuntimeProfile UnityAot2WindowsX86 = new UnityAot2WindowsX86Profile();
        public static readonly RuntimeProfile UnityAot2GameCoreX64 = new UnityAot2GameCore64Profile();
        public static readonly RuntimeProfile UnityAot2MacOSX64 = new UnityAot2MacOSX64Profile();
        public static readonly RuntimeProfile UnityAot2MacOSARM64 = new UnityAot2MacOSARM64Profile();
        public static readonly RuntimeProfile UnityAot2LinuxX64 = new UnityAot2LinuxX64Profile();
        public static readonly RuntimeProfile UnityAot2iOS = new UnityAot2iOSProfile();
        public static readonly RuntimeProfile UnityAot2AndroidArmv7 = new UnityAot2AndroidArmv7Profile();
        public static readonly RuntimeProfile UnityAot2AndroidArm64 = new UnityAot2AndroidArm64Profile();
        public static readonly RuntimeProfile UnityAot2AndroidX64 = new UnityAot2AndroidX64Profile();
        public static readonly RuntimeProfile UnityAot2WebGL = new UnityAot2WebGLProfile();
        public static readonly RuntimeProfile UnityAot2PS4X64 = new UnityAot2PS4X64Profile();
        public static readonly RuntimeProfile UnityAot2PS5X64 = new UnityAot2PS5X64Profile();
        public static readonly NetStandardProfile Netstandard21 = new NetStandard21Profile();
        public static readonly NetStandardProfile Netstandard20 = new NetStandard20Profile();
        public static readonly CompileTimeProfile Empty = new EmptyApiProfile();

        /// <summary>
        /// Delegates to RuntimePlatform.Current, so which profile comes back depends on the
        /// platform that object reports at the time of the call.
        /// </summary>
        public static RuntimeProfile TODOMigrateMeFromUnityAotToUnityAot2 => RuntimePlatform.Current.UnityAotProfile;

        /// <summary>
        /// Returns the Profile of the first entry in NetCoreInstall.All whose MajorVersion equals
        /// the argument. For example, 8 returns the profile of the install with major version 8.
        /// Throws ArgumentException when no install matches.
        /// </summary>
        public static RuntimeProfile GetNetCoreProfileByMajorVersion(int majorVersion)
        {
            foreach (var install in NetCoreInstall.All)
            {
                if (majorVersion == install.MajorVersion)
                    return install.Profile;
            }

            throw new ArgumentException($"Unhandled .NET version {majorVersion}");
        }

        public static CompileTimeProfile ProfileForTargetFrameworkOfAssembly(Assembly assembly)
        {
            // Reads TargetFrameworkAttribute through the assembly's custom attribute metadata
            // instead of creating the attribute object. An assembly without the attribute is
            // rejected with ArgumentException.
            var targetFrameworkAttribute = assembly.CustomAttributes.FirstOrDefault(attr => attr.AttributeType == typeof(System.Runtime.Versioning.TargetFrameworkAttribute));
            if (targetFrameworkAttribute == null)
                throw new ArgumentException($"Unable to determine the target framework of {assembly}");

            // The first constructor argument is the framework name string, in the form
            // ".NETCoreApp,Version=v8.0".
            var tfmValue = targetFrameworkAttribute.ConstructorArguments.First();

            var value = tfmValue.Value as string;
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException($"Unable to determine the target framework of {assembly}");

            // Takes the text after the first '='. For ".NETStandard,Version=v2.1" this gives
            // "v2.1". A value with no '=' makes the index throw IndexOutOfRangeException.
            var version = value.Split('=')[1];
            
            // For .NETStandard only v2.0 and v2.1 are mapped, both to the shared static instances.
            // Any other version throws.
            if (value.StartsWith(".NETStandard"))
            {
                switch (version)
                {
                    case "v2.0":
                        return Netstandard20;
                    case "v2.1":
                        return Netstandard21;
                    default:
                        throw new ArgumentException("Unknown netstandard version " + version);
                }
            }

            // Of the .NET Framework versions only v4.7.1 is mapped, to Net471Api. Every other
            // version, v4.8 included, throws here.
            if (value.StartsWith(".NETFramework"))
            {
                if (version == "v4.7.1")
                    return Net471Api;
                else
                    throw new ArgumentException("Unhandled .NET Framework version " + version);
            }

            // Drops the leading 'v' and keeps the text before the first dot, so "v8.0" becomes
            // "8", which parses to 8 and goes to GetNetCoreProfileByMajorVersion. A major part
            // that is not numeric falls through to the final throw.
            if (value.StartsWith(".NETCoreApp") && int.TryParse(version.Substring(1).Split('.')[0], out int dotnetMajorVersion))
            {
                return GetNetCoreProfileByMajorVersion(dotnetMajorVersion);
            }


            // Reached for any framework identifier that does not start with one of the three
            // prefixes above, and for a .NETCoreApp value whose major part fails to parse.
            throw new ArgumentException("Could determine target framework from value `" + value + "`");
        }

        /// <summary>
        /// Creates a new, uncached instance on each call. The annotation tells the trimmer to keep
        /// the public parameterless constructor that Activator needs.
        /// </summary>
        public static ProfileBase GetProfile([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] Type profileType)
        {
            return GetProfile<ProfileBase>(profileType);
        }

        public static T GetProfile<T>(
            [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] Type profileType)
            where T : ProfileBase
        {
            // Activator returns object, so the cast throws InvalidCastException when profileType
            // is not a T. It also throws if the type has no public parameterless constructor.
            return (T)Activator.CreateInstance(profileType);
        }

        public static CompileTimeProfile GetCompileTimeProfile(
            [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] Type profileType)
        {
            return GetProfile<CompileTimeProfile>(profileType);
        }

        /// <summary>
        /// Looks up the cached instance by name, ignoring case, so "unitynet48api" finds the
        /// UnityNet48Api profile. A null or empty name throws ArgumentNullException. An unknown
        /// name throws ArgumentException listing every cached compile-time name.
        /// </summary>
        public static CompileTimeProfile GetCompileTimeProfile(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            CacheKnownProfilesIfNeeded();
            if (!_allCompileTimeProfiles.TryGetValue(name, out var profile))
                throw new ArgumentException("Unknown compile profile : " + name + ".  Available profiles were : " + _allCompileTimeProfiles.Keys.AggregateWithComma());

            return profile;
        }
        
        public static RuntimeProfile GetRuntimeProfile([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] Type profileType)
        {
            return GetProfile<RuntimeProfile>(profileType);
        }

        /// <summary>
        /// Works like the compile-time lookup but searches only the runtime dictionary, so a name
        /// that belongs only to a compile-time profile is reported as unknown.
        /// </summary>
        public static RuntimeProfile GetRuntimeProfile(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            CacheKnownProfilesIfNeeded();
            if (!_allRuntimeProfiles.TryGetValue(name, out var profile))
                throw new ArgumentException("Unknown runtime profile : " + name + ".  Available profiles were : " + _allRuntimeProfiles.Keys.AggregateWithComma());

            return profile;
        }

        /// <summary>
        /// The type parameter is only used to pick the filter type; results are typed as
        /// RuntimeProfile.
        /// </summary>
        public static IEnumerable<RuntimeProfile> AllRuntimeProfiles<T>() where T : RuntimeProfile => ProfilesOfType(typeof(T));

        /// <summary>
        /// Keeps the cached runtime profiles whose class is profileType or derives from it. Because
        /// only the runtime dictionary is searched, a compile-time-only type yields an empty
        /// sequence. The Where query is deferred, but the cache is built before it is returned.
        /// </summary>
        public static IEnumerable<RuntimeProfile> ProfilesOfType(Type profileType)
        {
            CacheKnownProfilesIfNeeded();
            return _allRuntimeProfiles.Values.Where(p => p.GetType().IsAssignableTo(profileType));
        }

        /// <summary>
        /// Available is evaluated while the caller enumerates, so each profile's directory check
        /// runs at that point, not when this method is called.
        /// </summary>
        public static IEnumerable<RuntimeProfile> ProfilesThatAreAvailableOfType(Type profileType) => ProfilesOfType(profileType).Where(p => p.Available);

        public static IEnumerable<RuntimeProfile> AllRuntimeProfilesThatAreAvailable<T>() where T : RuntimeProfile => ProfilesThatAreAvailableOfType(typeof(T));

        /// <summary>
        /// Walks SearchDirectories in order and returns the first path where the file exists. When
        /// both the profile path and the facades path hold the name, the profile path wins. Returns
        /// null when no directory holds the file.
        /// </summary>
        public static NPath FindAssemblyInSearchDirectories(this ProfileBase profile, string fileName)
        {
            foreach (var searchDir in profile.SearchDirectories)
            {
                var path = searchDir.Combine(fileName);
                if (path.FileExists())
                    return path;
            }

            return null;
        }

        /// <summary>
        /// True exactly when the search above finds the file.
        /// </summary>
        public static bool ContainsFile(this ProfileBase profile, string fileName)
        {
            return profile.FindAssemblyInSearchDirectories(fileName) != null;
        }

        /// <summary>
        /// Joins the profile path and the facades path, in that order, with the Mono path
        /// separator. With includeExisting, the current MONO_PATH is appended after them, so the
        /// profile's directories are searched first. For example, paths A and B with existing C and
        /// separator ':' give "A:B:C".
        /// </summary>
        public static string GenerateMonoPathValue(this ProfileBase profile, bool includeExisting = false)
        {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'MonoInstall' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            var separator = MonoInstall.MonoPathSeparator;
#pragma warning restore CA1416

            List<string> paths = [];  // We expect at most two items in this list
            if (profile.HasProfilePath)
                paths.Add(profile.ProfilePath.ToString());
            
            if (profile.HasFacadesPath)
                paths.Add(profile.FacadesPath.ToString());

            // With neither path present the list is empty, and the later checks then return the
            // existing value alone.
            var current = paths.AggregateWith(separator);

            if (!includeExisting)
                return current;

            var existing = Environment.GetEnvironmentVariable("MONO_PATH");
            if (string.IsNullOrEmpty(existing))
                return current;

            // Returning early here avoids a leading separator when the profile contributes no
            // directories.
            if (string.IsNullOrEmpty(current))
                return existing;

            return current + separator + existing;
        }

        /// <summary>
        /// Removes every dot from Name, so a name like "a.b.c" becomes "abc".
        /// </summary>
        public static string FileNameFriendlyName(this ProfileBase profile)
        {
            return profile.Name.Replace(".", "");
        }

        /// <summary>
        /// Serialises the one-time build of both name dictionaries.
        /// </summary>
        private static readonly object _lock = new();

        [UnconditionalSuppressMessage("ILLinker", "IL2072", Justification = "All profiles will survive due to static fields for each profile")]
        [UnconditionalSuppressMessage("ILLinker", "IL2026", Justification = "All profiles will survive due to static fields for each profile")]
        static void CacheKnownProfilesIfNeeded()
        {
            // Every call takes the lock, even after the cache is built. A thread arriving during
            // the build waits instead of reading a half-filled dictionary. A non-null
            // _allRuntimeProfiles marks that the build has already run.
            lock (_lock)
            {
                if (_allRuntimeProfiles != null)
                    return;

                IEnumerable<Type> allTypes;
                try
                {
                    allTypes = typeof(Profile).Assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // When some types fail to load, Types still lists the ones that loaded, with
                    // null entries in place of the failures. The null test in the filter below
                    // skips those entries.
                    allTypes = e.Types;
                }

                _allRuntimeProfiles = new Dictionary<string, RuntimeProfile>(StringComparer.OrdinalIgnoreCase);
                _allCompileTimeProfiles = new Dictionary<string, CompileTimeProfile>(StringComparer.OrdinalIgnoreCase);

                // IsSubclassOf excludes ProfileBase itself. Abstract classes such as
                // RuntimeProfile are skipped next because they cannot be instantiated.
                foreach (var profileType in allTypes.Where(t => t != null && t.IsSubclassOf(typeof(ProfileBase))))
                {
                    if (profileType.IsAbstract)
                        continue;

                    var profile = GetProfile<ProfileBase>(profileType);
                    // RuntimeProfile derives from CompileTimeProfile, so every runtime profile is
                    // also filed as a compile-time profile. Two classes whose Names match ignoring
                    // case make Add throw ArgumentException.
                    if (profile is RuntimeProfile runtimeProfile)
                        _allRuntimeProfiles.Add(profile.Name, runtimeProfile);
                    
                    if (profile is CompileTimeProfile compileTimeProfile)
                        _allCompileTimeProfiles.Add(profile.Name, compileTimeProfile);
                }
            }
        }

        /// <summary>
        /// Both dictionaries stay null until the first build and are then filled together under
        /// _lock.
        /// </summary>
        private static Dictionary<string, RuntimeProfile> _allRuntimeProfiles;
        private static Dictionary<string, CompileTimeProfile> _allCompileTimeProfiles;
    }
}

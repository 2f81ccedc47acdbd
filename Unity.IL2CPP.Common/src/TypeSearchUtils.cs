/*
 * Finds types that derive from T by reflection. It searches one likely assembly first and then all
 * loaded assemblies that pass a name filter, and a caller-supplied matcher chooses the type and
 * builds the value to return.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace Unity.IL2CPP.Common;

internal static class TypeSearchUtils
{
    public static T FindSingle<T>(Assembly mostLikelyAssembly, Func<Type, (bool match, T value)> tryMatch)
        where T : class
    {
        foreach (var mostLikelyType in GetTypesFromAssembly<T>(mostLikelyAssembly))
        {
            var result = tryMatch(mostLikelyType);
            if (result.match)
                return result.value;
        }

        // The fallback scan can include mostLikelyAssembly again, so its types may be tried twice
        // before null is returned.
        foreach (var type in SearchAllAssembliesFor<T>())
        {
            var result = tryMatch(type);
            if (result.match)
                return result.value;
        }

        return null;
    }

    public static IEnumerable<Type> SearchAllAssembliesFor<T>()
    {
        foreach (var assembly in AssembliesWorthSearching())
            foreach (var type in GetTypesFromAssembly<T>(assembly))
                yield return type;
    }

    public static IEnumerable<Assembly> AssembliesWorthSearching()
    {
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        foreach (var assembly in assemblies)
        {
            var name = assembly.GetName().Name;
            // Assemblies are skipped by name prefix. Any name that merely starts with "System" is
            // skipped too.
            if (name != "mscorlib" && !name.StartsWith("System") && !name.StartsWith("Mono.") &&
                !name.StartsWith("nunit") && !name.StartsWith("JetBrains."))
                yield return assembly;
        }
    }

    [UnconditionalSuppressMessage("ILLinker", "IL2026",
        Justification = "We'll make sure it holds together by another mechanism")]
    public static IEnumerable<Type> GetTypesFromAssembly<T>(Assembly assembly)
    {
        IEnumerable<Type> types;
        try
        {
            types = assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            // If some types fail to load, the ones that did load are still used; the failed
            // entries come back as null and are filtered out on the next line.
            types = e.Types;
        }

        // IsSubclassOf leaves out T itself, and when T is an interface it matches nothing.
        return types.Where(t => t != null && t.IsSubclassOf(typeof(T)));
    }
}

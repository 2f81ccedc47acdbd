/*
 * Lets callers register conditional entries in Bee collections using IL2CPP configuration types
 * instead of the Bee base types. In the app-package overloads, every caller predicate is wrapped
 * in a type test, so an entry applies only to an Il2CppAppPackageConfiguration, and the cast in
 * the value producer runs only after that test has passed. The native-program overloads cast to
 * CompilationRequestConfiguration with no type test, so they assume every configuration they are
 * evaluated with is one.
 */
using System;
using System.Collections.Generic;
using Bee.Core;
using Bee.NativeProgramSupport;

namespace Unity.IL2CPP.Bee.BuildLogic
{
    public static class CollectionWithConditionsExtensions
    {
        public static void Add<TValue>(
            this CollectionWithConditions<TValue, AppPackageConfiguration> collection,
            Func<Il2CppAppPackageConfiguration, TValue> valueDependingOnConfig)
        {
            // With no caller condition, the type test alone decides whether the entry applies, so
            // other AppPackageConfiguration kinds get nothing from it.
            collection.Add(c => c is Il2CppAppPackageConfiguration,
                c => valueDependingOnConfig((Il2CppAppPackageConfiguration)c));
        }

        public static void Add<TValue>(
            this CollectionWithConditions<TValue, AppPackageConfiguration> collection,
            Func<Il2CppAppPackageConfiguration, IEnumerable<TValue>> valuesDependingOnConfig)
        {
            collection.Add(c => c is Il2CppAppPackageConfiguration,
                c => valuesDependingOnConfig((Il2CppAppPackageConfiguration)c));
        }

        public static void Add<TValue>(
            this CollectionWithConditions<TValue, AppPackageConfiguration> collection,
            Func<Il2CppAppPackageConfiguration, bool> condition,
            Func<Il2CppAppPackageConfiguration, TValue> valueDependingOnConfig)
        {
            // Because of the && the caller's condition runs only after the type test has matched,
            // and it receives the already-cast configuration.
            collection.Add(c => { return c is Il2CppAppPackageConfiguration il2CppAppPackageConfiguration && condition(il2CppAppPackageConfiguration); },
                c => valueDependingOnConfig((Il2CppAppPackageConfiguration)c));
        }

        public static void Add<TValue>(
            this CollectionWithConditions<TValue, AppPackageConfiguration> collection,
            Func<Il2CppAppPackageConfiguration, bool> condition,
            Func<Il2CppAppPackageConfiguration, IEnumerable<TValue>> valuesDependingOnConfig)
        {
            collection.Add(c => { return c is Il2CppAppPackageConfiguration il2CppAppPackageConfiguration && condition(il2CppAppPackageConfiguration); },
                c => valuesDependingOnConfig((Il2CppAppPackageConfiguration)c));
        }

        public static void Add<TValue>(
            this CollectionWithConditions<TValue, AppPackageConfiguration> collection,
            Func<Il2CppAppPackageConfiguration, bool> condition, TValue value)
        {
            // The value is fixed when it is registered, and it applies to each configuration that
            // passes the type test and the condition.
            collection.Add(c => { return c is Il2CppAppPackageConfiguration il2CppAppPackageConfiguration && condition(il2CppAppPackageConfiguration); },
                value);
        }

        public static void Add<TValue>(
            this CollectionWithConditions<TValue, AppPackageConfiguration> collection,
            Func<Il2CppAppPackageConfiguration, bool> condition, params TValue[] values)
        {
            collection.Add(c => { return c is Il2CppAppPackageConfiguration il2CppAppPackageConfiguration && condition(il2CppAppPackageConfiguration); },
                values);
        }

        public static void Add<TValue>(
            this CollectionWithConditions<TValue, AppPackageConfiguration> collection,
            Func<Il2CppAppPackageConfiguration, bool> condition, IEnumerable<TValue> values)
        {
            collection.Add(c => { return c is Il2CppAppPackageConfiguration il2CppAppPackageConfiguration && condition(il2CppAppPackageConfiguration); },
                values);
        }

        /// <summary>
        /// Marking this obsolete with error set to true turns a condition-only call into a compile
        /// error, so every entry carries at least one value and the body is never reached from
        /// compiled code.
        /// </summary>
        [Obsolete("You have to add at least one value", true)]
        public static void Add<TValue>(this CollectionWithConditions<TValue, NativeProgramConfiguration> self, Func<CompilationRequestConfiguration, bool> condition)
        {
            throw null;
        }

        public static void Add<TValue>(this CollectionWithConditions<TValue, NativeProgramConfiguration> self, Func<CompilationRequestConfiguration, TValue> valueproducer)
        {
            // This entry has no condition, so the cast runs for every configuration and throws
            // InvalidCastException on one that is not a CompilationRequestConfiguration.
            self.Add(configuration => valueproducer((CompilationRequestConfiguration)configuration));
        }

        public static void Add<TValue>(this CollectionWithConditions<TValue, NativeProgramConfiguration> self, Func<CompilationRequestConfiguration, bool> condition, params TValue[] values)
        {
            self.Add(npc => condition((CompilationRequestConfiguration)npc), values);
        }

        public static void Add<TValue>(this CollectionWithConditions<TValue, NativeProgramConfiguration> self, Func<CompilationRequestConfiguration, bool> condition1, Func<CompilationRequestConfiguration, bool> condition2, params TValue[] values)
        {
            // Because c is typed as CompilationRequestConfiguration, this call binds to the
            // single-condition overload above, which does the cast. Both conditions must hold, and
            // condition2 is skipped when condition1 is false.
            self.Add(c => condition1(c) && condition2(c), values);
        }

        public static void Add<TValue>(this CollectionWithConditions<TValue, NativeProgramConfiguration> self, Func<CompilationRequestConfiguration, bool> condition, Func<CompilationRequestConfiguration, TValue> valueProducer)
        {
            // Both the condition and the producer cast the configuration, and the producer runs
            // only for configurations whose condition passed.
            self.Add(npc => condition((CompilationRequestConfiguration)npc), npc => valueProducer((CompilationRequestConfiguration)npc));
        }

        public static void Add<TValue>(this CollectionWithConditions<TValue, NativeProgramConfiguration> self, Func<CompilationRequestConfiguration, bool> condition, Func<CompilationRequestConfiguration, IEnumerable<TValue>> valueProducer)
        {
            // This is the same as the overload above, but the producer returns several values for
            // one configuration.
            self.Add(npc => condition((CompilationRequestConfiguration)npc), npc => valueProducer((CompilationRequestConfiguration)npc));
        }
    }
}

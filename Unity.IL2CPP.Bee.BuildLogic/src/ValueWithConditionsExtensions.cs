/*
 * Does for single conditional values what the collection extensions do for lists. The app-package
 * overloads apply only when the configuration is an Il2CppAppPackageConfiguration, checking that
 * type before any caller condition or cast. The native-program overload casts to
 * CompilationRequestConfiguration without a type test.
 */
using System;
using Bee.Core;
using Bee.NativeProgramSupport;

namespace Unity.IL2CPP.Bee.BuildLogic
{
    public static class ValueWithConditionsExtensions
    {
        public static void Add<TValue>(
            this ValueWithConditions<TValue, AppPackageConfiguration> collection,
            Func<Il2CppAppPackageConfiguration, TValue> valueDependingOnConfig)
        {
            // The type test is the only condition here, so configurations of other kinds leave
            // this value unset by this entry.
            collection.Add(c => c is Il2CppAppPackageConfiguration,
                c => valueDependingOnConfig((Il2CppAppPackageConfiguration)c));
        }

        public static void Add<TValue>(
            this ValueWithConditions<TValue, AppPackageConfiguration> collection,
            Func<Il2CppAppPackageConfiguration, bool> condition,
            Func<Il2CppAppPackageConfiguration, TValue> valueDependingOnConfig)
        {
            // The caller's condition runs only after the type test has matched, so its argument is
            // never a different configuration kind.
            collection.Add(c => { return c is Il2CppAppPackageConfiguration il2CppAppPackageConfiguration && condition(il2CppAppPackageConfiguration); },
                c => valueDependingOnConfig((Il2CppAppPackageConfiguration)c));
        }

        public static void Add<TValue>(
            this ValueWithConditions<TValue, AppPackageConfiguration> collection,
            Func<Il2CppAppPackageConfiguration, bool> condition, TValue value)
        {
            collection.Add(c => { return c is Il2CppAppPackageConfiguration il2CppAppPackageConfiguration && condition(il2CppAppPackageConfiguration); },
                value);
        }

        public static void Add<TValue>(this ValueWithConditions<TValue, NativeProgramConfiguration> self, Func<CompilationRequestConfiguration, TValue> valueProducer)
        {
            // There is no condition and no type test, so the cast throws InvalidCastException if
            // the value is evaluated for any other NativeProgramConfiguration.
            self.Add(npc => valueProducer((CompilationRequestConfiguration)npc));
        }
    }
}

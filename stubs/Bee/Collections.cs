// Stand-in for the build system's front end (outside code), namespace Bee.NativeProgramSupport: collections whose
// entries hold for some configurations only. Each keeps what was added with its condition, in
// order, and gives back for one configuration what applies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NiceIO;

namespace Bee.NativeProgramSupport
{
    public class CollectionWithConditions<TValue, TConfig> : IEnumerable
    {
        readonly List<(Func<TConfig, bool> Condition, Func<TConfig, IEnumerable<TValue>> Values)> m_Entries = new List<(Func<TConfig, bool>, Func<TConfig, IEnumerable<TValue>>)>();

        static readonly Func<TConfig, bool> Always = _ => true;

        public void Add(params TValue[] values) => Add(Always, values);
        public void Add(IEnumerable<TValue> values) => Add(Always, values);
        public void Add(Func<TConfig, bool> condition, params TValue[] values) => Add(condition, (IEnumerable<TValue>)values);
        public void Add(Func<TConfig, bool> condition, IEnumerable<TValue> values)
        {
            // A null list adds nothing, like an empty one.
            var list = values?.ToArray() ?? Array.Empty<TValue>();
            m_Entries.Add((condition, _ => list));
        }

        public void Add(Func<TConfig, TValue> valueProducer) => Add(Always, valueProducer);
        public void Add(Func<TConfig, IEnumerable<TValue>> valuesProducer) => Add(Always, valuesProducer);
        public void Add(Func<TConfig, bool> condition, Func<TConfig, TValue> valueProducer) => m_Entries.Add((condition, c => new[] { valueProducer(c) }));
        public void Add(Func<TConfig, bool> condition, Func<TConfig, IEnumerable<TValue>> valuesProducer) => m_Entries.Add((condition, valuesProducer));

        /// <summary>The values whose conditions hold for the configuration, in the order they were added.</summary>
        public TValue[] For(TConfig config) => m_Entries.Where(e => e.Condition(config)).SelectMany(e => e.Values(config) ?? Enumerable.Empty<TValue>()).ToArray();

        IEnumerator IEnumerable.GetEnumerator() => throw new NotSupportedException("Use For(config): values depend on the configuration.");
    }

    /// <summary>One value per configuration: the last entry whose condition holds wins.</summary>
    public class ValueWithConditions<TValue, TConfig> : IEnumerable
    {
        readonly List<(Func<TConfig, bool> Condition, Func<TConfig, TValue> Value)> m_Entries = new List<(Func<TConfig, bool>, Func<TConfig, TValue>)>();

        public void Add(TValue value) => m_Entries.Add((_ => true, _ => value));
        public void Add(Func<TConfig, TValue> valueProducer) => m_Entries.Add((_ => true, valueProducer));
        public void Add(Func<TConfig, bool> condition, TValue value) => m_Entries.Add((condition, _ => value));
        public void Add(Func<TConfig, bool> condition, Func<TConfig, TValue> valueProducer) => m_Entries.Add((condition, valueProducer));

        /// <summary>Whether any entry holds for the configuration (For gives the default otherwise).</summary>
        public bool HasValueFor(TConfig config) => m_Entries.Any(e => e.Condition(config));

        public TValue For(TConfig config)
        {
            for (var i = m_Entries.Count - 1; i >= 0; i--)
                if (m_Entries[i].Condition(config))
                    return m_Entries[i].Value(config);
            return default;
        }

        IEnumerator IEnumerable.GetEnumerator() => throw new NotSupportedException("Use For(config): the value depends on the configuration.");
    }

    /// <summary>A value per key; for one configuration the last entry naming a key wins.</summary>
    public class KeyedValueWithConditions<TKey, TValue, TConfig>
    {
        readonly List<(Func<TConfig, bool> Condition, TValue Value, TKey[] Keys)> m_Entries = new List<(Func<TConfig, bool>, TValue, TKey[])>();

        public void Add(Func<TConfig, bool> condition, TValue value, params TKey[] keys) => m_Entries.Add((condition, value, keys));

        public Dictionary<TKey, TValue> For(TConfig config)
        {
            var result = new Dictionary<TKey, TValue>();
            foreach (var entry in m_Entries.Where(e => e.Condition(config)))
                foreach (var key in entry.Keys)
                    result[key] = entry.Value;
            return result;
        }
    }

    /// <summary>Changes to settings of type T (compiler or linker settings), each for the configurations its condition holds for.</summary>
    public interface ICustomizationFor<T>
    {
        void Add(Func<T, T> customization);
        void Add(Func<NativeProgramConfiguration, bool> condition, Func<T, T> customization);
        void Add(Func<NativeProgramConfiguration, bool> condition, Func<T, T> customization, params NPath[] onlyOnThesePaths);
        void Add(Func<NativeProgramConfiguration, T, T> customization);
    }

    /// <summary>One change in a program's list: it applies to settings of its type, for its configurations, on its files (all when none).</summary>
    public class Customization
    {
        public Type SettingsType;
        public Func<NativeProgramConfiguration, bool> Condition;
        public Func<NativeProgramConfiguration, object, object> Apply;
        public NPath[] OnlyOnThesePaths;

        public bool AppliesTo(object settings, NativeProgramConfiguration config, NPath file) =>
            SettingsType.IsInstanceOfType(settings) && Condition(config) &&
            (OnlyOnThesePaths.Length == 0 || (file != null && OnlyOnThesePaths.Any(p => p.MakeAbsolute() == file.MakeAbsolute())));

        /// <summary>Runs the changes that apply, in the order they were added.</summary>
        public static T ApplyAll<T>(IEnumerable<Customization> list, T settings, NativeProgramConfiguration config, NPath file = null)
        {
            foreach (var c in list)
                if (c.AppliesTo(settings, config, file))
                    settings = (T)c.Apply(config, settings);
            return settings;
        }
    }

    public class CustomizationList<T> : ICustomizationFor<T>
    {
        readonly List<Customization> m_Target;
        readonly Func<NativeProgramConfiguration, bool> m_Filter;

        public CustomizationList(List<Customization> target, Func<NativeProgramConfiguration, bool> filter = null)
        {
            m_Target = target;
            m_Filter = filter ?? (_ => true);
        }

        public void Add(Func<T, T> customization) => Add(_ => true, customization);
        public void Add(Func<NativeProgramConfiguration, bool> condition, Func<T, T> customization) => Add(condition, customization, Array.Empty<NPath>());
        public void Add(Func<NativeProgramConfiguration, bool> condition, Func<T, T> customization, params NPath[] onlyOnThesePaths) =>
            AddEntry(condition, (_, s) => customization(s), onlyOnThesePaths);
        public void Add(Func<NativeProgramConfiguration, T, T> customization) => AddEntry(_ => true, customization, Array.Empty<NPath>());

        void AddEntry(Func<NativeProgramConfiguration, bool> condition, Func<NativeProgramConfiguration, T, T> customization, NPath[] paths)
        {
            var filter = m_Filter;
            m_Target.Add(new Customization
            {
                SettingsType = typeof(T),
                Condition = c => filter(c) && condition(c),
                Apply = (c, s) => customization(c, (T)s),
                OnlyOnThesePaths = paths ?? Array.Empty<NPath>(),
            });
        }
    }
}

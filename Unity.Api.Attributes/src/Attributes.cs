using System;

namespace Unity.Api.Attributes
{
    /// <summary>
    /// What a path option names; ObjectsAsAPI reads inputs from File/Directory options and build
    /// targets from OutputFile/OutputDirectory options.
    /// </summary>
    public enum PathKind
    {
        File,
        Directory,
        OutputFile,
        OutputDirectory
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class IsPathAttribute : Attribute
    {
        public PathKind Kind { get; }

        public IsPathAttribute(PathKind kind)
        {
            Kind = kind;
        }
    }

    /// <summary>
    /// The help text shown for an option.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HelpDetailsAttribute : Attribute
    {
        public HelpDetailsAttribute(string details)
        {
        }
    }

    /// <summary>
    /// A second, usually short, name the option is accepted under (`-d` beside `--search-directory`).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class OptionAliasAttribute : Attribute
    {
        public OptionAliasAttribute(string alias)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideFromHelpAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks an option whose value is reported to analytics, with what the value tells.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class AnalyticsAttribute : Attribute
    {
        public AnalyticsAttribute(string description)
        {
        }
    }
}

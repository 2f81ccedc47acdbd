// Stand-in for the analytics output library (outside code): the attributes that describe an
// analytics table to the writer that sends it, with the members Unity.IL2CPP.Api.Output.Analytics uses.
using System;

namespace Analytics.Api.Output
{
    /// <summary>
    /// Names the table a class's rows are sent to, and the version of its layout.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AnalyticsTableAttribute : Attribute
    {
        public string TableName { get; }
        public int Version { get; }

        public AnalyticsTableAttribute(string tableName, int version)
        {
            TableName = tableName;
            Version = version;
        }
    }

    /// <summary>
    /// The fixed id that identifies the field to the analytics service.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AnalyticsUuidAttribute : Attribute
    {
        public Guid Uuid { get; }

        public AnalyticsUuidAttribute(string uuid)
        {
            Uuid = Guid.Parse(uuid);
        }
    }

    /// <summary>
    /// Marks a field that every row must have a value in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AnalyticsRequiredFieldAttribute : Attribute
    {
    }
}

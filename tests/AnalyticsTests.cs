/*
 * Uses reflection to check the analytics contract of Il2CppDataTable: its table name and version,
 * and that exactly one property is marked as the required field and carries a fixed UUID.
 */
using System;
using System.Linq;
using System.Reflection;
using Analytics.Api.Output;
using Unity.IL2CPP.Api.Output.Analytics;
using Xunit;

namespace Tests
{
    public class AnalyticsTests
    {
        [Fact]
        public void DataTableNamesItsTableVersionAndRequiredField()
        {
            var table = typeof(Il2CppDataTable).GetCustomAttribute<AnalyticsTableAttribute>();
            Assert.Equal(("il2cppData", 1), (table.TableName, table.Version));

            // Collects every public property marked as required, so the next assertion fails if a
            // second one is added.
            var required = typeof(Il2CppDataTable).GetProperties().Where(p => p.IsDefined(typeof(AnalyticsRequiredFieldAttribute))).ToArray();
            Assert.Equal(new[] { "build_event_id" }, required.Select(p => p.Name));
            Assert.Equal(Guid.Parse("0693da38-c711-44c0-af71-1d408cb325cb"), required[0].GetCustomAttribute<AnalyticsUuidAttribute>().Uuid);
        }
    }
}

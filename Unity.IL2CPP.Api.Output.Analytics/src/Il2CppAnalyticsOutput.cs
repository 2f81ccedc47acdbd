/*
 * Defines the shape of an analytics record: Il2CppAnalyticsOutput wraps a single Il2CppDataTable
 * row, which is marked as an analytics table named by Constants.DataTableName. The row holds a
 * required build event id, plain integer totals, and nullable option values, flags and string
 * arrays.
 */
using Analytics.Api.Output;

namespace Unity.IL2CPP.Api.Output.Analytics;

/// <summary>
/// Holds one row; DataTable stays null until a caller assigns it.
/// </summary>
public class Il2CppAnalyticsOutput
{
    public Il2CppDataTable DataTable { get; set; }
}

/// <summary>
/// The name comes from Constants.DataTableName, so changing that constant changes the table name
/// used here.
/// </summary>
[AnalyticsTable(Constants.DataTableName, 1)]
public class Il2CppDataTable
{
    /// <summary>
    /// The only field marked required; as a string it defaults to null if never set.
    /// </summary>
    [AnalyticsUuid("0693da38-c711-44c0-af71-1d408cb325cb")]
    [AnalyticsRequiredField]
    public string build_event_id { get; set; }

    /// <summary>
    /// Nullable, so a row can hold no value instead of false.
    /// </summary>
    public bool? node_executed { get; set; }

    /// <summary>
    /// Plain int, so an unset total reads as 0 rather than null.
    /// </summary>
    public int attribute_total_count_eager_static_constructor { get; set; }

    public int attribute_total_count_set_option { get; set; }

    public int attribute_total_count_generate_into_own_cpp_file { get; set; }

    public int attribute_total_count_ignore_by_deep_profiler { get; set; }

    public int extra_types_total_count { get; set; }

    /// <summary>
    /// Nullable, so an unset count stays null, unlike the totals above.
    /// </summary>
    public int? option_extra_types_file_count { get; set; }

    public int? option_additional_cpp_count { get; set; }

    public bool? option_emit_null_checks { get; set; }

    public bool? option_enable_stacktrace { get; set; }

    public bool? option_enable_deep_profiler { get; set; }

    public bool? option_enable_stats { get; set; }

    public bool? option_enable_array_bounds_check { get; set; }

    public bool? option_enable_divide_by_zero_check { get; set; }

    public bool? option_emit_comments { get; set; }

    public int? option_debug_assembly_name_count { get; set; }

    public bool? option_disable_generic_sharing { get; set; }

    public int? option_maximum_recursive_generic_depth { get; set; }
    
    public int? option_generic_virtual_method_iterations { get; set; }

    /// <summary>
    /// These arrays default to null, not empty, when not assigned.
    /// </summary>
    public string[] option_code_generation_option { get; set; }
    public string[] option_file_generation_option { get; set; }
    public string[] option_generics_option { get; set; }
    public string[] option_feature { get; set; }
    public string[] option_diagnostic_option { get; set; }
    
    public bool? option_convert_to_cpp { get; set; }
    public bool? option_compile_cpp { get; set; }
    public bool? option_development_mode { get; set; }
    public bool? option_enable_debugger { get; set; }
    public bool? option_generate_usym_file { get; set; }
    public int? option_jobs { get; set; }
}

public static class Constants
{
    /// <summary>
    /// Must stay a const because it is used as an attribute argument.
    /// </summary>
    public const string DataTableName = "il2cppData";
}

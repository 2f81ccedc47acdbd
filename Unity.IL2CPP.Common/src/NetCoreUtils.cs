using NiceIO;

namespace Unity.IL2CPP.Common;

public static class NetCoreUtils
{
    /// <summary>
    /// Performs a best effort in indicating if this assembly should be referenced/resolved to shims originally intended to be used by the .NET Framework tooling (e.g. Mono/Rider) for static analysis/compilation purposes only.
    /// It may return false for a name that is in fact problematic, and actual refs may also be breaking, but it cannot return true otherwise.
    /// In general, this method currently basically just hardcodes a list of libs that may be brought as deps by other nuget packages.
    /// </summary>
    public static bool IsAssemblyKnownToBeReferencedByShimsAndNotIncludedInBCL(string assemblyName)
    {
        // Matches the exact, case-sensitive simple name only, with no version, culture or ".dll".
        // So "System.IO.Ports.dll" returns false, and null falls to default and returns false.
        switch (assemblyName)
        {
            case "System.Security.Permissions":
            case "System.Diagnostics.EventLog":
            case "System.Threading.AccessControl":
            case "System.CodeDom":
            case "Microsoft.Win32.SystemEvents":
            case "System.Configuration.ConfigurationManager":
            case "System.Diagnostics.PerformanceCounter":
            case "System.IO.Ports":
            case "System.Windows.Extensions":
            case "System.Drawing.Common":
            case "System.Data.SqlClient":
            case "System.Data.Odbc":
            case "System.Data.OleDb":
            case "System.Security.Cryptography.Pkcs":
            case "System.Security.Cryptography.ProtectedData":
            case "System.Security.Cryptography.Xml":
            case "System.Runtime.Serialization.Schema":
            case "System.ServiceModel.Syndication":
            case "System.ServiceProcess.ServiceController":
            case "System.IO.Packaging":
                // Adding a name here makes it resolve to a shim. Leaving one out only gives a
                // false negative, which the summary allows.
                return true;
            default:
                return false;
        }
    }
}

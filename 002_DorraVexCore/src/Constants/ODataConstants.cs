/*
 * Holds the fixed namespace name used for OData.
 */
namespace DorraVex.Core.Constants
{
    internal static class ODataConstants
    {

        internal static string ODataNamespaceName { get; } = "DorraVex.Configuration.OData";

    }
}

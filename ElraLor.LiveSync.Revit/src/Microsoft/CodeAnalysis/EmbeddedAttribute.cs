/*
 * Marker attribute usable on any target, internal to this assembly and excluded from code
 * coverage.
 */
namespace Microsoft.CodeAnalysis
{
    [System.AttributeUsage(System.AttributeTargets.All)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}

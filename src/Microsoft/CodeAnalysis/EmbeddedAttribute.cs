/*
 * Declares an internal marker attribute with no members, usable once on any target.
 */
namespace Microsoft.CodeAnalysis
{
    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = false)]
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}

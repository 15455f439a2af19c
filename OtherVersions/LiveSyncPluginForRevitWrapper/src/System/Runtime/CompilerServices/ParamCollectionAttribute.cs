/*
 * Declares the attribute the C# compiler needs for params collection parameters when the
 * referenced framework lacks one.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true, AllowMultiple = false)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class ParamCollectionAttribute : Attribute
    {
    }
}

/*
 * A data-free marker for classes; it carries no Conditional attribute, so every use is kept.
 */
using System.Diagnostics.CodeAnalysis;
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
[ExcludeFromCodeCoverage]
internal sealed class CompilerLoweringPreserveAttribute : Attribute
{
	public CompilerLoweringPreserveAttribute() { }
}

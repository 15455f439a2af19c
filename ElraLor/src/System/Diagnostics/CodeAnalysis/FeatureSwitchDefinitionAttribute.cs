/*
 * Marks a property with a single switch name. It cannot be repeated, and its uses are kept only
 * where MULTI_TARGETING_SUPPORT_ATTRIBUTES is defined.
 */
using System.Diagnostics.CodeAnalysis;

namespace System.Diagnostics.CodeAnalysis;

[AttributeUsage(AttributeTargets.Property, Inherited = false)]
[ExcludeFromCodeCoverage]
[Conditional("MULTI_TARGETING_SUPPORT_ATTRIBUTES")]
internal sealed class FeatureSwitchDefinitionAttribute : Attribute
{
	public FeatureSwitchDefinitionAttribute(string switchName)
	{
		SwitchName = switchName;
	}

	public string SwitchName { get; }
}

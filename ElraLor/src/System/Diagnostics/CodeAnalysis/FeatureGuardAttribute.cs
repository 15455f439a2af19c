/*
 * Declares a property-only attribute that may be repeated on one property; because it is
 * conditional, its uses are kept only when MULTI_TARGETING_SUPPORT_ATTRIBUTES is defined.
 */
using System.Diagnostics.CodeAnalysis;

namespace System.Diagnostics.CodeAnalysis;

[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
[ExcludeFromCodeCoverage]
[Conditional("MULTI_TARGETING_SUPPORT_ATTRIBUTES")]
internal sealed class FeatureGuardAttribute : Attribute
{
	public FeatureGuardAttribute(Type featureType)
	{
		FeatureType = featureType;
	}

	public Type FeatureType { get; }
}

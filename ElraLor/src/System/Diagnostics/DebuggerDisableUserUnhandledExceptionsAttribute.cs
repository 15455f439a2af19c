/*
 * A data-free marker for methods, whose uses are emitted only when
 * MULTI_TARGETING_SUPPORT_ATTRIBUTES is defined.
 */
using System.Diagnostics.CodeAnalysis;

namespace System.Diagnostics;

[AttributeUsage(AttributeTargets.Method)]
[ExcludeFromCodeCoverage]
[Conditional("MULTI_TARGETING_SUPPORT_ATTRIBUTES")]
internal sealed class DebuggerDisableUserUnhandledExceptionsAttribute : Attribute
{
	public DebuggerDisableUserUnhandledExceptionsAttribute() { }
}

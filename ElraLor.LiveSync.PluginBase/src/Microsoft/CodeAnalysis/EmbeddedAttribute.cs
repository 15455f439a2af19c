/*
 * Declares an internal marker attribute with no members, allowed on any target and excluded from
 * code coverage.
 */
namespace Microsoft.CodeAnalysis;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

[AttributeUsage(AttributeTargets.All)]
[ExcludeFromCodeCoverage]
sealed class EmbeddedAttribute : Attribute;

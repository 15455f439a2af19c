namespace Microsoft.CodeAnalysis;

#if NET7_0_OR_GREATER || IS_ANALYZER_PROJECT
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
#endif
[global::System.AttributeUsage(global::System.AttributeTargets.All)]
internal sealed class EmbeddedAttribute : global::System.Attribute { }

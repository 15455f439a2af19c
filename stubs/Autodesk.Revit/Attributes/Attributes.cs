// Stand-in for the Revit API (Autodesk.Revit.Attributes): attributes Revit reads on external commands.
namespace Autodesk.Revit.Attributes;

public enum TransactionMode { Manual, ReadOnly }

public enum RegenerationOption { Manual }

public enum JournalingMode { UsingCommandData, NoCommandData }

/// <summary>How Revit handles transactions for the command.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class TransactionAttribute(TransactionMode mode) : Attribute
{
    public TransactionMode Mode { get; } = mode;
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegenerationAttribute(RegenerationOption option) : Attribute
{
    public RegenerationOption Option { get; } = option;
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class JournalingAttribute(JournalingMode mode) : Attribute
{
    public JournalingMode Mode { get; } = mode;
}

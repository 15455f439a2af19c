// Stand-in for the Revit API (Autodesk.Revit.DB.ElementId): compares by value.
namespace Autodesk.Revit.DB;

/// <summary>Id of an element within its document.</summary>
public class ElementId : IEquatable<ElementId>
{
    public ElementId(long value)
    {
        Value = value;
    }

    public long Value { get; }

    public static ElementId InvalidElementId { get; } = new(-1);

    public bool Equals(ElementId? other) => other is not null && other.Value == Value;
    public override bool Equals(object? obj) => Equals(obj as ElementId);
    public override int GetHashCode() => Value.GetHashCode();
    public static bool operator ==(ElementId? a, ElementId? b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ElementId? a, ElementId? b) => !(a == b);
    public override string ToString() => Value.ToString();
}

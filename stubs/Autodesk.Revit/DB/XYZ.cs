// Stand-in for the Revit API (Autodesk.Revit.DB.XYZ): an immutable 3D point or vector in feet.
namespace Autodesk.Revit.DB;

/// <summary>Point or vector with the arithmetic the callers use.</summary>
public class XYZ
{
    public XYZ(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public double X { get; }
    public double Y { get; }
    public double Z { get; }

    public static XYZ Zero { get; } = new(0, 0, 0);
    public static XYZ BasisZ { get; } = new(0, 0, 1);

    public static XYZ operator +(XYZ a, XYZ b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static XYZ operator -(XYZ a, XYZ b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static XYZ operator *(XYZ a, double s) => new(a.X * s, a.Y * s, a.Z * s);

    public double GetLength() => Math.Sqrt(DotProduct(this));
    public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;

    public XYZ Normalize()
    {
        var length = GetLength();
        return length == 0 ? this : new XYZ(X / length, Y / length, Z / length);
    }

    public override string ToString() => FormattableString.Invariant($"({X:0.###}, {Y:0.###}, {Z:0.###})");
}

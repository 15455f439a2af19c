// Stand-in for the Revit API (Autodesk.Revit.DB.Options, GeometryElement, GeometryObject, Mesh, MeshTriangle).
using System.Collections;

namespace Autodesk.Revit.DB;

/// <summary>Detail options for geometry extraction.</summary>
public class Options
{
}

/// <summary>Base of geometry objects.</summary>
public abstract class GeometryObject
{
}

/// <summary>Geometry of one element.</summary>
public class GeometryElement : IEnumerable<GeometryObject>
{
    private readonly List<GeometryObject> _objects;

    internal GeometryElement(IEnumerable<GeometryObject> objects)
    {
        _objects = objects.ToList();
    }

    public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>Triangle mesh with one material.</summary>
public class Mesh : GeometryObject
{
    private readonly List<XYZ> _vertices;
    private readonly int[] _indices;

    internal Mesh(List<XYZ> vertices, int[] indices, ElementId material)
    {
        _vertices = vertices;
        _indices = indices;
        MaterialElementId = material;
    }

    public IList<XYZ> Vertices => _vertices.AsReadOnly();
    public int NumTriangles => _indices.Length / 3;
    public ElementId MaterialElementId { get; }

    public MeshTriangle get_Triangle(int index) => new(this, _indices[index * 3], _indices[index * 3 + 1], _indices[index * 3 + 2]);

    /// <summary>
    /// Revit exposes mesh vertices read-only. This internal method of the stub moves them in place,
    /// so triangles taken earlier report the new positions.
    /// </summary>
    internal void Translate(XYZ delta)
    {
        for (var i = 0; i < _vertices.Count; i++)
        {
            _vertices[i] += delta;
        }
    }
}

/// <summary>One triangle of a mesh.</summary>
public class MeshTriangle
{
    private readonly Mesh _mesh;
    private readonly int[] _indices;

    internal MeshTriangle(Mesh mesh, int a, int b, int c)
    {
        _mesh = mesh;
        _indices = new[] { a, b, c };
    }

    public XYZ get_Vertex(int corner) => _mesh.Vertices[_indices[corner]];
}

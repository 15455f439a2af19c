// Stand-in for the Revit API (Autodesk.Revit.DB.SunAndShadowSettings): a still sun given by angles.
namespace Autodesk.Revit.DB;

/// <summary>Sun of a view; angles in radians, azimuth clockwise from north.</summary>
public class SunAndShadowSettings : Element
{
    private double _azimuth, _altitude;

    public double Azimuth
    {
        get => _azimuth;
        set
        {
            Modify();
            _azimuth = value;
        }
    }

    public double Altitude
    {
        get => _altitude;
        set
        {
            Modify();
            _altitude = value;
        }
    }

    internal void Init(double azimuth, double altitude)
    {
        _azimuth = azimuth;
        _altitude = altitude;
    }
}

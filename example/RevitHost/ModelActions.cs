/*
 * Splits an action string into a verb, a name and a value, finds the named element, material or
 * view by exact name in the active document, and applies the change. Every action except view
 * switching goes through Edit, which opens a transaction named after the full action text and
 * commits it once the change has run. Bad names or numbers throw. Only an unknown verb returns
 * false, and each handled action prints one done line.
 */
using System.Globalization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;

namespace RevitHost;

/// <summary>
/// Model edits the example performs as a Revit user would, each in its own transaction:
/// move:&lt;element&gt;=dx,dy,dz (feet), color:&lt;material&gt;=#rrggbb, delete:&lt;element&gt;,
/// sun:&lt;azimuth&gt;,&lt;altitude&gt; (degrees), view:&lt;view name&gt;, orbit[:degrees] (turns the active 3D view about Z).
/// </summary>
public static class ModelActions
{
    /// <summary>Runs the action on the active document; false when the action is not one of these.</summary>
    public static bool TryRun(string action, UIApplication app, TextWriter? output = null)
    {
        output ??= Console.Out;
        var uiDocument = app.ActiveUIDocument ?? throw new InvalidOperationException("No document is open.");
        var document = uiDocument.Document;
        // Splits at the first colon: "move:Wall 1=1,0,0" gives verb "move" and argument "Wall
        // 1=1,0,0"; with no colon the argument is empty.
        var (verb, argument) = action.IndexOf(':') is var i and >= 0 ? (action[..i], action[(i + 1)..]) : (action, "");
        // The example then gives name "Wall 1" and value "1,0,0"; sun and orbit have no equals
        // sign, so their numbers arrive in name.
        var (name, value) = argument.IndexOf('=') is var j and >= 0 ? (argument[..j], argument[(j + 1)..]) : (argument, "");

        switch (verb)
        {
            case "move":
                var d = Numbers(value);
                // The element lookup runs inside the lambda, so an unknown name throws with the
                // transaction already started.
                Edit(document, action, () => ElementTransformUtils.MoveElement(document, Find<Element>(document, name).Id, new XYZ(d[0], d[1], d[2])));
                break;
            case "color":
                var material = Find<Material>(document, name);
                // For "#ff8000" rgb is 0xFF8000, and each shift plus byte cast keeps the low eight
                // bits, giving 255, 128, 0.
                var rgb = int.Parse(value.TrimStart('#'), NumberStyles.HexNumber);
                var color = new Color((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
                Edit(document, action, () =>
                {
                    material.Color = color;
                    // The rendering colour changes only when the material has an appearance asset
                    // with a four-value generic_diffuse property; otherwise only the shading
                    // colour changes.
                    if (document.GetElement(material.AppearanceAssetId) is AppearanceAssetElement appearance
                        && appearance.GetRenderingAsset() is var asset && asset.FindByName("generic_diffuse") is AssetPropertyDoubleArray4d diffuse)
                    {
                        diffuse.SetValueAsColor(color);
                        appearance.SetRenderingAsset(asset);
                    }
                });
                break;
            case "delete":
                Edit(document, action, () => document.Delete(Find<Element>(document, name).Id));
                break;
            case "sun":
                var angles = Numbers(name);
                var sun = uiDocument.ActiveView.SunAndShadowSettings ?? throw new InvalidOperationException("The view has no sun.");
                Edit(document, action, () =>
                {
                    sun.Azimuth = angles[0] * Math.PI / 180;
                    sun.Altitude = angles[1] * Math.PI / 180;
                });
                break;
            case "view":
                // Unlike the other actions, this runs without a transaction.
                uiDocument.ActiveView = Find<View>(document, name);
                break;
            case "orbit":
                var view = uiDocument.ActiveView as View3D ?? throw new InvalidOperationException("The active view is not a 3D view.");
                // With no argument the view turns 15 degrees; the invariant culture makes "22.5"
                // parse the same under any locale.
                var angle = (name.Length > 0 ? double.Parse(name, CultureInfo.InvariantCulture) : 15) * Math.PI / 180;
                var o = view.GetOrientation();
                // Eye, up and forward turn by one angle about the world Z axis through the origin,
                // so the camera circles that axis and keeps its height.
                Edit(document, action, () => view.SetOrientation(new ViewOrientation3D(RotateZ(o.EyePosition, angle), RotateZ(o.UpDirection, angle), RotateZ(o.ForwardDirection, angle))));
                break;
            default:
                return false;
        }
        output.WriteLine($"> {action}: done");
        return true;
    }

    private static void Edit(Document document, string name, Action edit)
    {
        using var transaction = new Transaction(document, name);
        transaction.Start();
        // If the edit throws, Commit is never reached and the exception goes to the caller.
        edit();
        transaction.Commit();
    }

    /// <summary>
    /// Returns the first element of type T whose name matches exactly and case-sensitively; later
    /// duplicates are never found.
    /// </summary>
    private static T Find<T>(Document document, string name) where T : Element =>
        new FilteredElementCollector(document).OfClass(typeof(T)).Cast<T>().FirstOrDefault(e => e.Name == name)
        ?? throw new ArgumentException($"No {typeof(T).Name} named '{name}'.");

    private static double[] Numbers(string text) => text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();

    /// <summary>
    /// Rotates about Z and keeps the height: (1, 0, 5) turned 90 degrees gives (0, 1, 5).
    /// </summary>
    private static XYZ RotateZ(XYZ p, double angle) =>
        new(p.X * Math.Cos(angle) - p.Y * Math.Sin(angle), p.X * Math.Sin(angle) + p.Y * Math.Cos(angle), p.Z);
}

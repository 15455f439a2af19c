/*
 * Debug-only handler: it runs the injected generator's Update and reports success, and its button
 * is created only in DEBUG builds.
 */
using ElraLor.LiveSync.Revit.Export.Materials;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Commands;

public class CommandGenerateAssetPropertyNameConstants : IExternalCommandHandler
{
    private readonly AssetPropertyNameConstantsGenerator _generator;

    public CommandGenerateAssetPropertyNameConstants(AssetPropertyNameConstantsGenerator generator)
    {
        _generator = generator;
    }

    public Result Execute()
    {
        _generator.Update();
        return Result.Succeeded;
    }
}

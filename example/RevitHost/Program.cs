// Plays Revit's part for the Axogram add-in: loads a model file, starts the add-in, presses buttons, shuts down.
if (args.Length == 0)
{
    Console.Error.WriteLine("usage: RevitHost <model.json> [actions...]   (actions: About Start Stop CameraSync GenerateConstants viewer print ribbon answer:<n> and model actions)");
    return 2;
}

return RevitHost.Host.Run(args[0], args.Skip(1), Console.Out);

/*
 * Sets up the shared RevitLiveUi with its ribbon tab name and the live sync UI turned on. Each
 * ribbon command is routed through CommandBaseWrapper so it runs in the isolated plugin copy, and
 * CommandAvailabilityAll supplies the availability check.
 */
using System;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.Revit.Commands;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit;

public class LiveSyncUi(UIControlledApplication revitApp, IRegistryProvider registryProvider, LorderoVersionInformation
    lorderoVersion, EndPoints endPoints,
    RevitMainWindow revitMainWindow, OptionsConfiguration optionsConfiguration) : RevitLiveUi(revitApp, registryProvider, lorderoVersion, endPoints,
    revitMainWindow, optionsConfiguration, new UiConfiguration
{
    RibbonTabName = "Lordero®",
    CreateLiveSyncUi = true
})
{
    protected override Type GetCommandClass<THandler>()
    {
        return typeof(CommandBaseWrapper<THandler>);
    }

    protected override Type GetCommandAvailabilityClass()
    {
        return typeof(CommandAvailabilityAll);
    }
}

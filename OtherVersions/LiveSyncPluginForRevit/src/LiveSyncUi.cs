/*
 * Configures the shared RevitLiveUi base with a Lumion ribbon tab and the LiveSync UI enabled, and
 * tells it which Revit classes to use for its buttons. Each handler type maps to CommandBase of
 * that handler, so a button resolves its handler from the container, and CommandAvailabilityAll
 * keeps every button available.
 */
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.Revit.LiveSync;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit
{
	public class LiveSyncUi : RevitLiveUi
	{
		public LiveSyncUi(
			UIControlledApplication revitApp,
			IRegistryProvider registryProvider,
			LumionVersionInformation lumionVersion,
			EndPoints endPoints,
			RevitMainWindow revitMainWindow,
			OptionsConfiguration optionsConfiguration)
			: base(
				  revitApp,
				  registryProvider,
				  lumionVersion,
				  endPoints,
				  revitMainWindow,
				  optionsConfiguration,
				  new UiConfiguration
				  {
					  RibbonTabName = "Lumion®",
					  CreateLiveSyncUi = true
				  })
		{
		}

		protected override System.Type GetCommandClass<THandler>()
        {
            return typeof(Commands.CommandBase<THandler>);
        }

        protected override System.Type GetCommandAvailabilityClass()
        {
            return typeof(Commands.CommandAvailabilityAll);
        }
	}
}

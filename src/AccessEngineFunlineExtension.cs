using LORRIVEX.Comms.Data;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Devices.FunLine;
using LORRIVEX.Comms.Devices.FunLine.EventArguments;
using LORRIVEX.Comms.Devices.G7;
using LORRIVEX.Comms.AccessEngine.Data.SpecificInterfaces;
using LORRIVEX.Utils;
using LORRIVEX.Comms.Devices.FunLine.Dialogs;

namespace LORRIVEX.Comms.AccessEngine
{
	public partial class AccessEngineFunlineExtension : ISpecificCommands
    {
		/// <summary>
		/// Called when the LORRIVEXVending6100 data is received.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="LORRIVEX.Comms.Devices.FunLine.EventArguments.DataReceivedVending6100EventArguments"/> instance containing the event data.</param>
		public void AccessEngine_DataReceivedToAllAdapters(object sender, DataReceivedVending6100EventArguments e)
		{
			var engine = AccessEngine.Instance;
			if (engine != null)
			{
				// Every adapter gets the data, whatever the device's CreatedByAdapter says. There
				// is no try around each adapter, so an exception from one adapter skips the
				// remaining ones and propagates to the terminal that raised the event.
				foreach (var pair in engine.Adapters)
				{
					pair.Value.DataReceivedVending6100Notification(sender, e);
				}
			}
		}
    }
}

using System;
using LORRIVEX.Comms.Data;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Devices.FunLine;
using LORRIVEX.Comms.Devices.FunLine.EventArguments;
using LORRIVEX.Comms.Devices.G7;
using LORRIVEX.Comms.AccessEngine.Data.SpecificInterfaces;
using LORRIVEX.Utils;
using LORRIVEX.Comms.Devices.FunLine.Dialogs;
using LORRIVEX.Logging;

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
				// The device's owner gets the data, or every adapter when the device notifies all
				// or has no recorded creator; each call has its own try, as in the other handlers.
				IDeviceInformation deviceInfo = engine.GetDeviceFromTerminal(sender);
				foreach (var pair in engine.Adapters)
				{
					if (deviceInfo != null && (deviceInfo.SendNotificationsToAllAdapters || deviceInfo.CreatedByAdapter == pair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
					{
						try
						{
							pair.Value.DataReceivedVending6100Notification(sender, e);
						}
						catch (Exception ex)
						{
							ApplicationLogger.LogError("", ex);
							engine.LastEventException = ex;
						}
					}
				}
			}
		}
    }
}

/*
 * Receives the events of network writer terminals; CreateNetWriterTerminal attaches these
 * handlers. Each handler maps the sender to its descriptor with GetDeviceFromTerminal, picks the
 * adapters that should hear about it, and calls their CardReaderEventSection, with a try around
 * each call, so one failing adapter does not stop the others. ConnectionRecovered also reopens the
 * writer and applies its punch settings again before it notifies.
 */
using System;
using System.Linq;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Devices.CardReader;
using LORRIVEX.Comms.Devices.NetWriter;
using LORRIVEX.Comms.Devices.G7.Helpers;
using LORRIVEX.Logging;

namespace LORRIVEX.Comms.AccessEngine
{
    public partial class AccessEngineNetWriterExtension
    {
		/// <summary>
		/// Called when the card is detected.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="LorrivexWriter_Helpers.CardDetectedEventArgs"/> instance containing the event data.</param>
        public void CardDetected(object sender, Devices.G7.Helpers.LorrivexWriter_Helpers.CardDetectedEventArgs e)
        {
            // Returns null for a sender that no registered descriptor matches by UniqueId, and
            // then no adapter is notified.
            var device = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            if (device != null)
            {
                // The filter is the same one the engine uses for card writers. ToList below fixes
                // the list of adapters before the loop starts.
                var adaptersToNotify = (from adapter in AccessEngine.Instance.Adapters
                                             where device.SendNotificationsToAllAdapters ||
                                                   device.CreatedByAdapter == adapter.Key ||
                                                   device.CreatedByAdapter == Guid.Empty
                                             select adapter);

                foreach (var pair in adaptersToNotify.ToList())
                {
                    try
                    {
                        // The sectors are cast with as, so sector data of any other type arrives
                        // as null.
                        pair.Value.CardReaderEventSection.CardDetectedNotification(e.SerialNumber, e.CardType, e.CardSectors as CardSectorsNetWriter, device);
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("", ex);
                        AccessEngine.Instance.LastEventException = ex;
                    }
                }
            }
        }

		/// <summary>
		/// Called when the card is lost.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public void CardLost(object sender, EventArgs e)
        {
            var device = AccessEngine.Instance.GetDeviceFromTerminal(sender);
            if (device != null)
            {
                var adaptersToNotify = (from adapter in AccessEngine.Instance.Adapters
                                             where device.SendNotificationsToAllAdapters ||
                                                   device.CreatedByAdapter == adapter.Key ||
                                                   device.CreatedByAdapter == Guid.Empty
                                             select adapter);

                foreach (var pair in adaptersToNotify.ToList())
                {
                    try
                    {
                        pair.Value.CardReaderEventSection.CardLostNotification(device);
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("", ex);
                        AccessEngine.Instance.LastEventException = ex;
                    }
                }
            }
        }

		/// <summary>
		/// Called when the connection is recovered.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public void ConnectionRecovered(object sender, EventArgs e)
		{
			var device = AccessEngine.Instance.GetDeviceFromTerminal(sender);
			if (device != null)
			{
				var adaptersToNotify = (from adapter in AccessEngine.Instance.Adapters
											 where device.SendNotificationsToAllAdapters ||
												   device.CreatedByAdapter == adapter.Key ||
												   device.CreatedByAdapter == Guid.Empty
											 select adapter);

				foreach (var pair in adaptersToNotify.ToList())
				{
					try
					{
						// This runs once per notified adapter. With two adapters, the writer is
						// reopened and configured twice; with none, not at all.
						var terminal = AccessEngine.Instance.GetNetWriterTerminal(device);
						if (terminal != null)
						{
							// ValueAdd only reopens the device. TimeAttendance also applies the
							// punch settings again. Any other mode is not reopened.
							if (terminal.Mode == NetWriterMode.ValueAdd)
							{
								terminal.OpenDevice();
							}
							else if (terminal.Mode == NetWriterMode.TimeAttendance)
							{
								terminal.OpenDevice();

                                // Manual punch is reset with zero and null. Automatic punch sends
                                // every stored property, with the password and logo converted to
                                // ASCII bytes.
                                if (device.NetWriterPropertiesSection.PunchType == NetWriterPunchType.ManualDaylightPunch)
								{
									terminal.SetManualDaylightPunchSettings(0, null);
								}
								else if (device.NetWriterPropertiesSection.PunchType == NetWriterPunchType.AutomaticDaylightPunch)
								{
									terminal.SetAutomaticDaylightPunchSettings(
										device.NetWriterPropertiesSection.Password.ToBytesASCII(),
										device.NetWriterPropertiesSection.Logo.ToBytesASCII(),
										device.NetWriterPropertiesSection.LogoColumn,
										device.NetWriterPropertiesSection.LogoRow,
                                        device.NetWriterPropertiesSection.DisableOSDPass,
                                        device.NetWriterPropertiesSection.DisableAutoOSD, device.NetWriterPropertiesSection.DisableInActivity,
										device.NetWriterPropertiesSection.OSDHourFormat, device.NetWriterPropertiesSection.OSDText,
										device.NetWriterPropertiesSection.OSDColumn, device.NetWriterPropertiesSection.OSDRow,
										device.NetWriterPropertiesSection.SecondOSDText, device.NetWriterPropertiesSection.SecondOSDColumn,
										device.NetWriterPropertiesSection.SecondOSDRow, device.NetWriterPropertiesSection.PunchinOSDText,
										device.NetWriterPropertiesSection.PunchoutOSDText, device.NetWriterPropertiesSection.TOFrameTimeout,
										device.NetWriterPropertiesSection.OfflineTimeout, device.NetWriterPropertiesSection.IdleTimeout,
                                        device.NetWriterPropertiesSection.EnableSync);
								}
							}
						}

						// Sent after the reconfiguration. If that throws, this adapter is not
						// notified, but the loop goes on.
						pair.Value.CardReaderEventSection.ConnectionRecoveredNotification(device);

					}
					catch (Exception ex)
					{
						ApplicationLogger.LogError("", ex);
						AccessEngine.Instance.LastEventException = ex;
					}
				}
			}
		}

		/// <summary>
		/// Called when the connection is lost.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		public void ConnectionLost(object sender, EventArgs e)
		{
			// No reconnection is tried here. Every selected adapter only receives the lost
			// notification.
			var device = AccessEngine.Instance.GetDeviceFromTerminal(sender);
			if (device != null)
			{
				var adaptersToNotify = (from adapter in AccessEngine.Instance.Adapters
											 where device.SendNotificationsToAllAdapters ||
												   device.CreatedByAdapter == adapter.Key ||
												   device.CreatedByAdapter == Guid.Empty
											 select adapter);

				foreach (var pair in adaptersToNotify.ToList())
				{
					try
					{
						pair.Value.CardReaderEventSection.ConnectionLostNotification(device);
					}
					catch (Exception ex)
					{
						ApplicationLogger.LogError("", ex);
						AccessEngine.Instance.LastEventException = ex;
					}
				}
			}
		}

		
    }
}

/*
 * Forwards card-lost, card-detected, connection-recovered and connection-lost events from a
 * terminal to each eligible adapter's NetWriterEventSection, and journals each delivery. The
 * sender is mapped to its device record first. An adapter is eligible when the device notifies all
 * adapters, was created by that adapter, or has Guid.Empty as its creator. A failure from one
 * adapter is logged and kept in AccessEngine.Instance.LastEventException, and the remaining
 * adapters are still notified.
 */
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Devices.G7.Helpers.LorrivexWriter_Helpers;
using LORRIVEX.Logging;
using System;

namespace LORRIVEX.Comms.AccessEngine
{
    public partial class AccessEngineNetWriterExtension
    {
        /// <summary>
        /// The journal line is written once per adapter that accepts the notification, so two
        /// eligible adapters produce two identical lines for one card-lost event.
        /// </summary>
        internal void NetWriterSection_CardLost(object sender, EventArgs args)
        {
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (var adapter in AccessEngine.Instance.Adapters)
            {
                // The null check is repeated for each adapter; an unknown sender leaves every
                // adapter unnotified and nothing journaled.
                if (deviceInformation != null && (deviceInformation.SendNotificationsToAllAdapters || deviceInformation.CreatedByAdapter == adapter.Key || deviceInformation.CreatedByAdapter == Guid.Empty))
                {
                    try
                    {
                        adapter.Value.NetWriterEventSection.CardLostNotification(deviceInformation);
                        // Journaling comes after the notification inside the try, so an adapter
                        // that throws leaves no journal line for that delivery.
                        ApplicationLogger.LogJournal("journal",
                            string.Format("Card lost triggered by card reader device with Id {0}",
                            deviceInformation.UniqueId));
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
        /// The card data in eventArgs is passed unchanged to each eligible adapter, but the journal
        /// line records only the device id.
        /// </summary>
        internal void NetWriterSection_CardDetected(object sender, CardDetectedEventArgs eventArgs)
        {
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (var adapter in AccessEngine.Instance.Adapters)
            {
                if (deviceInformation != null && (deviceInformation.SendNotificationsToAllAdapters || deviceInformation.CreatedByAdapter == adapter.Key || deviceInformation.CreatedByAdapter == Guid.Empty))
                {
                    try
                    {
                        adapter.Value.NetWriterEventSection.CardDetectedNotification(deviceInformation, eventArgs);
                        ApplicationLogger.LogJournal("journal",
                            string.Format("Card detected triggered by card reader device with Id {0}",
                            deviceInformation.UniqueId));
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
        /// Adapters receive this through ConnectionReopenedNotification; the journal wording and
        /// the notification name differ, but they describe the same event.
        /// </summary>
        internal void NetWriterSection_ConnectionRecovered(object sender, EventArgs e)
        {
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (var adapter in AccessEngine.Instance.Adapters)
            {
                if (deviceInformation != null && (deviceInformation.SendNotificationsToAllAdapters || deviceInformation.CreatedByAdapter == adapter.Key || deviceInformation.CreatedByAdapter == Guid.Empty))
                {
                    try
                    {
                        adapter.Value.NetWriterEventSection.ConnectionReopenedNotification(deviceInformation);
                        ApplicationLogger.LogJournal("journal",
                            string.Format("Connection recovered with device with Id {0}",
                            deviceInformation.UniqueId));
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
        /// Same delivery rules as the other handlers here, but the null check is made once before
        /// the loop instead of once per adapter.
        /// </summary>
        internal void NetWriterSection_ConnectionLost(object sender, EventArgs e)
        {
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            // When GetDeviceFromTerminal returns null, nothing is notified or journaled.
            if (deviceInformation != null)
            {
                foreach (var adapter in AccessEngine.Instance.Adapters)
                {
                    if (deviceInformation.SendNotificationsToAllAdapters || deviceInformation.CreatedByAdapter == adapter.Key || deviceInformation.CreatedByAdapter == Guid.Empty)
                    {
                        try
                        {
                            // As in the other handlers, a throwing notification skips that
                            // adapter's journal line and the loop continues.
                            adapter.Value.NetWriterEventSection.ConnectionLostNotification(deviceInformation);
                            ApplicationLogger.LogJournal("journal",
                                string.Format("Connection lost with device with Id {0}",
                                deviceInformation.UniqueId));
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
}

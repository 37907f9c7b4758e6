/*
 * Relays card-reader events from a terminal to the registered access engine adapters, and keeps a
 * per-device set that suppresses repeated detections. CardDetected notifies adapters only when the
 * device is not in the set, then adds it. CardLost always notifies and then removes the device, so
 * the next detection is passed on again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Devices;
using LORRIVEX.Comms.Devices.DeviceScanner;
using LORRIVEX.Comms;
using LORRIVEX.Comms.Devices.DeviceConfiguration;
using LORRIVEX.Utils;
using LORRIVEX.Logging;
using LORRIVEX.Comms.Devices.AdapterImplementation_V_0_6.Common;
using LORRIVEX.Comms.Devices.Access;
using LORRIVEX.Comms.Devices.CardReadersHelper;

namespace LORRIVEX.Comms.AccessEngine
{
    public partial class AccessEngineCardReaderExtension
    {
        /// <summary>
        /// Holds the UniqueId of each device whose detection has been forwarded with no card loss
        /// since; CardDetected and CardLost are the only members here that touch it.
        /// </summary>
        private HashSet<string> _devicesWithCardDetected = new HashSet<string>();

        internal void CardLost(object sender)
        {
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvp in AccessEngine.Instance.Adapters)
            {
                // An adapter is notified if the device broadcasts to all adapters, if the adapter
                // created the device, or if the device has no creating adapter (Guid.Empty).
                if (deviceInformation.SendNotificationsToAllAdapters || deviceInformation.CreatedByAdapter == kvp.Key || deviceInformation.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        kvp.Value.CardReaderEventSection.CardLostNotification(deviceInformation);
                        
                        // The journal line is written once per adapter notified without error, so
                        // with three matching adapters one loss gives three entries.
                        LORRIVEX.Logging.ApplicationLogger.LogJournal("journal", string.Format("Card lost by device Id {0}", deviceInformation.UniqueId));

                    }
                    catch (Exception e)
                    {
                        // A failing adapter does not stop the loop; the remaining adapters are
                        // still notified, and LastEventException keeps only the latest failure.
                        ApplicationLogger.LogError("", e);
                        AccessEngine.Instance.LastEventException = e;
                    }
                }
            }
            // Runs after the adapter loop whether or not any adapter was notified, which
            // re-enables forwarding of the next detection.
            if (_devicesWithCardDetected.Contains(deviceInformation.UniqueId))
            {
                _devicesWithCardDetected.Remove(deviceInformation.UniqueId);
            }
        }

        internal void CardDetected(object sender, LORRIVEX.Comms.Devices.CardReadersHelper.CardDetectedEventArgs eventArgs)
        {
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);
            // A device already in the set is ignored, so repeated detections without a loss in
            // between reach the adapters only once.
            if (!_devicesWithCardDetected.Contains(deviceInformation.UniqueId))
            {
                foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvp in AccessEngine.Instance.Adapters)
                {
                    if (deviceInformation.SendNotificationsToAllAdapters || deviceInformation.CreatedByAdapter == kvp.Key || deviceInformation.CreatedByAdapter == Guid.Empty)
                    {
                        try
                        {
                            kvp.Value.CardReaderEventSection.CardDetectedNotification(deviceInformation, eventArgs);

                            LORRIVEX.Logging.ApplicationLogger.LogJournal("journal", string.Format("Card detected by device Id {0} / UID {1}", deviceInformation.UniqueId, (eventArgs.CardUniqueNumber ?? "-")));

                        }
                        catch (Exception e)
                        {
                            ApplicationLogger.LogError("", e);
                            AccessEngine.Instance.LastEventException = e;
                        }
                    }
                }
                // Added even when no adapter matched or every adapter threw, so those repeats are
                // not retried until CardLost runs.
                _devicesWithCardDetected.Add(deviceInformation.UniqueId);
            }
        }
    }
}

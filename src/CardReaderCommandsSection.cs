/*
 * Runs card writer commands for callers. Each method requires a non-null descriptor with a card
 * reader extension, finds its writer through AccessEngine.GetCardReaderTerminal and forwards the
 * call. Because the device is checked for null first, the lookup's first-writer fallback for a
 * null device is never used from here. Every failure is logged, stored in LastCommandException and
 * rethrown, under a lock on this section.
 */
using System;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Devices.FunLine;
using LORRIVEX.Comms.Devices.CardReader;
using LORRIVEX.Comms.Devices.FunLine.EventArguments;
using LORRIVEX.Logging;

namespace LORRIVEX.Comms.AccessEngine
{
    /// <summary>
    /// The engine exposes this class through ICardReaderCommandsSection, which declares only
    /// FindCard. ModuleChanged and SendUpgrade can be reached only through the concrete type.
    /// </summary>
    public class CardReaderCommandsSection : ICardReaderCommandsSection
    {
		/// <summary>
		/// Finds the card.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="key">The key.</param>
		/// <param name="sector">The sector.</param>
		/// <param name="blockZero">The block zero.</param>
        public void FindCard(DeviceInformation device, string key, byte[] sector, byte[] blockZero)
        {
            try
            {
                lock (this)
                {
                    // A descriptor of another family has no card reader extension and is rejected
                    // before any lookup.
                    if ((device != null) && (device.CardReaderDeviceExtension != null))
                    {
                        var terminal = AccessEngine.Instance.GetCardReaderTerminal(device);
                        if (terminal != null)
                        {
                            terminal.BeginFindCard(key, sector, blockZero);
                        }
                        else
                        {
                            throw new Exception("Cannot find the terminal with the provided device.");
                        }
                    }
                    else
                    {
                        throw new Exception("The provided device is null or it is not supported.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

		/// <summary>
		/// Modules the changed.
		/// </summary>
		/// <param name="device">The device.</param>
        public void ModuleChanged(DeviceInformation device)
        {
            try
            {
                lock (this)
                {
                    if ((device != null) && (device.CardReaderDeviceExtension != null))
                    {
                        var terminal = AccessEngine.Instance.GetCardReaderTerminal(device);
                        if (terminal != null)
                        {
                            // Forwarded with no arguments. The writer decides what a module change
                            // means.
                            terminal.ModuleChanged();
                        }
                        else
                        {
                            throw new Exception("Cannot find the terminal with the provided device.");
                        }
                    }
                    else
                    {
                        throw new Exception("The provided device is null or it is not supported.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

        /// <summary>
        /// Sends the upgrade.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="stxTerminalBytes">The STX terminal bytes.</param>
        public void SendUpgrade(DeviceInformation device, byte[] stxTerminalBytes)
        {
            try
            {
                lock (this)
                {
                    if ((device != null) && (device.CardReaderDeviceExtension != null))
                    {
                        var terminal = AccessEngine.Instance.GetCardReaderTerminal(device);
                        if (terminal != null)
                        {
                            // The byte array is passed to the writer unchanged.
                            terminal.SendUpgrade(stxTerminalBytes);
                        }
                        else
                        {
                            throw new Exception("Cannot find the terminal with the provided device.");
                        }
                    }
                    else
                    {
                        throw new Exception("The provided device is null or it is not supported.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }
    }
}

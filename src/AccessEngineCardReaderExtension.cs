using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Devices.CardReader;
using LORRIVEX.Comms.Devices.FunLine;
using LORRIVEX.Comms.Devices.FunLine.EventArguments;
using LORRIVEX.Comms.AccessEngine.Data.SpecificInterfaces;
using System;
using LORRIVEX.Logging;

namespace LORRIVEX.Comms.AccessEngine
{
    public partial class AccessEngineCardReaderExtension : ISpecificCommands
    {
		/// <summary>
		/// Finds the card.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="sector">The sector.</param>
		/// <param name="blockZero">The block zero.</param>
		/// <param name="device">The device.</param>
		/// <exception cref="System.Exception">
		/// Cannot find the terminal with the provided device.
		/// or
		/// The provided device is null or it is not supported.
		/// </exception>
		public void BeginFindCard(string key, byte[] sector, byte[] blockZero, DeviceInformation device)
        {
            // Same behaviour as CardReaderCommandsSection.FindCard. The descriptor needs a card
            // reader extension, a missing terminal throws, and failures are logged, stored in
            // LastCommandException and rethrown.
            try
            {
                lock (this)
                {
                    if ((device != null) && (device.CardReaderDeviceExtension != null))
                    {
						var terminal = AccessEngine.Instance.GetCardReaderTerminal(device);
                        if (terminal != null)
                        {
							terminal.BeginFindCard(key, sector, blockZero);
                        }
                        else
                        {
                            throw new System.Exception("Cannot find the terminal with the provided device.");
                        }
                    }
                    else
                        throw new Exception("The provided device is null or it is not supported.");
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

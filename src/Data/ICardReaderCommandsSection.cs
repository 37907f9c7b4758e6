using LORRIVEX.Comms.Devices.FunLine;
using LORRIVEX.Comms.Devices.CardReader;
using LORRIVEX.Comms.Devices.FunLine.EventArguments;

namespace LORRIVEX.Comms.AccessEngine.Data
{
	/// <summary>
	/// Card writer commands section.
	/// </summary>
	public interface ICardReaderCommandsSection
	{
		/// <summary>
		/// Finds the card.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="key">The key.</param>
		/// <param name="sector">The sector.</param>
		/// <param name="blockZero">The block zero.</param>
		void FindCard(DeviceInformation device, string key, byte[] sector, byte[] blockZero);
	}
}

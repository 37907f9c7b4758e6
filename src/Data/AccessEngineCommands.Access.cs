using System.Linq;
using LORRIVEX.Comms.Data;
using LORRIVEX.Comms.Devices.Access.UserCommands;
using LORRIVEX.Comms.Devices.Access.EventArguments;

namespace LORRIVEX.Comms.AccessEngine.Data
{
	/// <summary>
	/// Implemented by AccessCommandsSection. A null device is accepted and addresses the first
	/// registered access terminal, while a device with no terminal throws. Failures are logged,
	/// kept in AccessEngine.LastCommandException and rethrown.
	/// </summary>
	public interface IAccessCommandsSection
	{
		#region Public methods

		/// <summary>
		/// This command is used to provide the terminal with the card number for
		/// validation if the terminal should open the gate or not. If the card
		/// number is not validated, the LORRIVEX terminal goes into reject-mode, and
		/// the terminal displays on the display “Access denied”.
		/// </summary>
		/// <param name="cardNumber">Card number from the card reader (Big endian).</param>
		/// <param name="customerMessage">Customer message is shown on additional
		/// display boards, STB120 and STB080.</param>
		/// <param name="grantAccess">True if access is granted.</param>
		/// <param name="doNotOpenGate">True if the gate should not be opened.</param>
		/// <param name="useExtendedEventInfo">if set to <c>true</c> the terminal
		/// uses the extended format.</param>
		/// <param name="device">The device information.</param>
        void SendCardInformation(byte[] cardNumber, string customerMessage, bool grantAccess, bool doNotOpenGate, bool useExtendedEventInfo, DeviceInformation device);

		/// <summary>
		/// The terminal is immediately transferred to LoadInit mode, to load a new
		/// application version via the Base Module.
		/// </summary>
		/// <param name="device">The device information.</param>
		void Upgrade(DeviceInformation device);

		/// <summary>
		/// The command commits a transition from Terminal (base) mode to
		/// Standalone or IO mode. Changing mode from Terminal mode stops the card
		/// reader. The LORRIVEX terminal commits the mode change directly.
		/// </summary>
		/// <param name="terminalOperationModes">The terminal operation modes.</param>
		/// <param name="device">The device information.</param>
		void ModeChanged(TerminalOperationModes terminalOperationModes, DeviceInformation device);

		/// <summary>
		/// The temperature is readed from the temperature sensor on the LORRIVEX
		/// terminal motherboard. The logic is the same as used in the terminal’s
		/// service menu item Motherboard temperature.
		/// </summary>
		/// <param name="device">The device information.</param>
		void TemperatureRequest(DeviceInformation device);

		/// <summary>
		/// The terminal sends information about what operational version (firmware
		/// version) currently running in the terminal. If a new version is
		/// installed via LoadInit, the new version number will be received in
		/// this command.
		/// </summary>
		/// <param name="device">The device information.</param>
		void TerminalInformationRequest(DeviceInformation device);
		#endregion Public methods
	}

}

using System;
using System.Linq;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Devices.Access;
using LORRIVEX.Comms.TCPIP;
using LORRIVEX.Utils;
using LORRIVEX.Comms.Devices.Access.EventArguments;
using LORRIVEX.Comms.Devices.Access.UserCommands;
using LORRIVEX.Comms.Data;
using LORRIVEX.Logging;

namespace LORRIVEX.Comms.AccessEngine
{
	public partial class AccessEngineAccessExtension
	{
		/// <summary>
		/// This command is used to provide the terminal with the card number for
		/// validation if the terminal should open the gate or not. If the card
		/// number is not validated, the LORRIVEX terminal goes into reject-mode, and
		/// the terminal displays on the display “Access denied”.
		/// </summary>
		/// <param name="cardNumber">The card number.</param>
		/// <param name="customerMessage">The customer message.</param>
		/// <param name="lorrivexStatus">The grant status.</param>
		/// <param name="extended">if set to <c>true</c> use extended Info format.</param>
		/// <param name="device">The device.</param>
		public void BeginSendTerminalEventInfo(byte[] cardNumber, string customerMessage, 
			GrantStatus lorrivexStatus, bool extended, DeviceInformation device)
		{
			// These methods have no try block, so exceptions reach the caller without being logged
			// or stored in LastCommandException. A null device targets the first registered access
			// terminal. The lock is this extension's; GetAccessTerminal does not take the engine
			// lock.
			lock (this)
			{
				var terminal = AccessEngine.Instance.GetAccessTerminal(device);
				if (terminal != null)
				{
					terminal.BeginSendTerminalEventInfo(cardNumber, customerMessage, lorrivexStatus, extended);
				}
				else
				{
					throw new Exception("Cannot find the terminal with the provided device.");
				}
			}
		}

		/// <summary>
		/// The terminal is immediately transferred to LoadInit mode, to load a new
		/// application version via the Base Module.
		/// </summary>
		/// <param name="device">The device.</param>
		public void BeginUpgrade(DeviceInformation device)
		{
			lock (this)
			{
				// Same lookup and error behaviour as BeginSendTerminalEventInfo.
				var terminal = AccessEngine.Instance.GetAccessTerminal(device);
				if (terminal != null)
				{
					terminal.BeginUpgrade();
				}
				else
				{
					throw new Exception("Cannot find the terminal with the provided device.");
				}
			}
		}

		/// <summary>
		/// The command commits a transition from Terminal (base) mode to
		/// Standalone or IO mode. Changing mode from Terminal mode stops the card
		/// reader. The LORRIVEX terminal commits the mode change directly.
		/// </summary>
		/// <param name="terminalOperationModes">The terminal operation modes.</param>
		/// <param name="device">The device.</param>
		public void BeginModeChanged(TerminalOperationModes terminalOperationModes, DeviceInformation device)
		{
			lock (this)
			{
				var terminal = AccessEngine.Instance.GetAccessTerminal(device);
				if (terminal != null)
				{
					terminal.BeginModeChanged(terminalOperationModes);
				}
				else
				{
					throw new Exception("Cannot find the terminal with the provided device.");
				}
			}
		}

		/// <summary>
		/// The temperature is read from the temperature sensor on the LORRIVEX
		/// terminal motherboard. The logic is the same as used in the terminal’s
		/// service menu item Motherboard temperature.
		/// </summary>
		/// <param name="device">The device.</param>
		public void BeginTemperatureRequest(DeviceInformation device)
		{
			lock (this)
			{
				var terminal = AccessEngine.Instance.GetAccessTerminal(device);
				if (terminal != null)
				{
					terminal.BeginTemperatureRequest();
				}
				else
				{
					throw new Exception("Cannot find the terminal with the provided device.");
				}
			}
		}

		/// <summary>
		/// The terminal sends information about what operational version (firmware
		/// version) currently running in the terminal. If a new version is
		/// installed via LoadInit, the new version number will be received in
		/// this command.
		/// </summary>
		/// <param name="device">The device.</param>
		public void BeginTerminalInformationRequest(DeviceInformation device)
		{
			lock (this)
			{
				var terminal = AccessEngine.Instance.GetAccessTerminal(device);
				if (terminal != null)
				{
					terminal.BeginTerminalInformationRequest();
				}
				else
				{
					throw new Exception("Cannot find the terminal with the provided device.");
				}
			}
		}
	}
}

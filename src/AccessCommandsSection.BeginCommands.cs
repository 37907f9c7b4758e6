using System;
using System.Linq;
using LORRIVEX.Comms.Devices.Access;
using LORRIVEX.Comms.Data;
using LORRIVEX.Comms.Devices.Access.EventArguments;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Logging;

namespace LORRIVEX.Comms.AccessEngine
{
    /// <summary>
    /// Access terminal commands for adapters. Each method locks on this section, resolves the
    /// terminal with GetAccessTerminal and calls the terminal's matching Begin method. A missing
    /// terminal throws. Failures are logged, stored in LastCommandException and rethrown.
    /// </summary>
    public partial class AccessCommandsSection : IAccessCommandsSection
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
        /// <returns></returns>
        public void SendCardInformation(byte[] cardNumber, string customerMessage, bool grantAccess,
            bool doNotOpenGate, bool useExtendedEventInfo, DeviceInformation device)
        {
            try
            {
                lock (this)
                {
                    // A null device is not rejected. GetAccessTerminal then returns the first
                    // registered access terminal, and the command goes to that terminal.
                    var terminal = AccessEngine.Instance.GetAccessTerminal(device);
                    if (terminal != null)
                    {
                        // Both flags are folded into one GrantStatus; GrantStatus.GrantAccess
                        // decides how they combine.
                        GrantStatus lorrivexStatus = GrantStatus.GrantAccess(grantAccess, doNotOpenGate);
                        terminal.BeginSendTerminalEventInfo(cardNumber, customerMessage, lorrivexStatus, useExtendedEventInfo);
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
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
        /// The terminal is immediately transferred to LoadInit mode, to load a new
        /// application version via the Base Module.
        /// </summary>
        /// <param name="device">The device information.</param>
        /// <returns></returns>
        public void Upgrade(DeviceInformation device)
        {
            try
            {
                lock (this)
                {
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
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

        /// <summary>
        /// The command commits a transition from Terminal (base) mode to
        /// Standalone or IO mode. Changing mode from Terminal mode stops the card
        /// reader. The LORRIVEX terminal commits the mode change directly.
        /// </summary>
        /// <param name="terminalOperationModes">The terminal operation modes.</param>
        /// <param name="device">The device information.</param>
        /// <returns></returns>
        public void ModeChanged(TerminalOperationModes terminalOperationModes, DeviceInformation device)
        {
            try
            {
                lock (this)
                {
                    // As in the other commands here, a null device targets the first registered
                    // access terminal.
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
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

        /// <summary>
        /// The temperature is readed from the temperature sensor on the LORRIVEX
        /// terminal motherboard. The logic is the same as used in the terminal’s
        /// service menu item Motherboard temperature.
        /// </summary>
        /// <param name="device">The device information.</param>
        /// <returns></returns>
        public void TemperatureRequest(DeviceInformation device)
        {
            try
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
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

        /// <summary>
        /// The terminal sends information about what operational version (firmware
        /// version) currently running in the terminal. If a new version is
        /// installed via LoadInit, the new version number will be received in
        /// this command.
        /// </summary>
        /// <param name="device">The device information.</param>
        /// <returns></returns>
        public void TerminalInformationRequest(DeviceInformation device)
        {
            try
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
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

        #endregion Public methods
    }
}

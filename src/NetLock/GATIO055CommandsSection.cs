using System;
using System.Collections.Generic;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.AccessEngine.Data.SpecificInterfaces;
using LORRIVEX.Comms.Devices.G7.Helpers.NetLock_Helpers;
using LORRIVEX.Logging;

namespace LORRIVEX.Comms.AccessEngine.NetLock
{
    /// <summary>
    /// Thin wrapper that looks up the GATIO055 controller for a device through the AccessEngine
    /// singleton and serialises calls on this instance.
    /// </summary>
    class GATIO055CommandsSection : IGATIO055CommandsSection
    {
        /// <summary>
		/// Starts listening to the specified device
		/// </summary>
		/// <param name="device">The device to start listening to.</param>
		/// <param name="startReconnectLoop">If true, when the device loses the connection it will attempt to reconnect.</param>
		/// <returns>Returns true if the device started successfully.</returns>
        public bool StartDevice(IDeviceInformation device, bool startReconnectLoop = false)
        {
            var result = false;

            lock (this)
            {
                try
                {
                    var deviceController = AccessEngine.Instance.GetGATIO055Controller(device);

                    // With the reconnect loop the method returns false even when the start
                    // succeeds, because result is never assigned on this path; the device is still
                    // marked as started.
                    if (startReconnectLoop == true)
                    {
                        deviceController.StartDeviceWithReconnect();
                        (device as DeviceInformation).WasDeviceStarted = true;
                    }
                    else
                    {
                        result = deviceController.StartDevice();
                        if (result == true)
                        {
                            (device as DeviceInformation).WasDeviceStarted = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including a null device, is logged and the method returns
                    // false instead of throwing.
                    string uniqueId = device != null ? device.UniqueId : "Unspecified";
                    ApplicationLogger.LogError("Could not open device: " + uniqueId, ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Stops listening to the specified device
        /// </summary>
        /// <param name="device">The device to stop listening to.</param>
        /// <returns>Returns true if the device was successfully stopped.</returns>
        public bool StopDevice(IDeviceInformation device)
        {
            bool result;

            lock (this)
            {
                // A missing controller gives false. There is no catch here, unlike StartDevice, so
                // a failing stop reaches the caller as an exception.
                var controller = AccessEngine.Instance.GetGATIO055Controller(device);
                result = controller != null && controller.StopDevice();
            }

            return result;
        }

        /// <summary>
        /// Gets the relay states from the specified controller
        /// </summary>
        /// <param name="device">The device to retieve the controller states from or read.</param>
        /// <returns>The relays state.</returns>
        public List<NetLockControllerRelayState> GetRelayStates(IDeviceInformation device)
        {
            lock (this)
            {
                var controller = AccessEngine.Instance.GetGATIO055Controller(device);

                if (controller != null)
                {
                    return controller.GetRelayStates();
                }
            }

            // Null, not an empty list, tells the caller that no controller was found for the
            // device.
            return null;
        }

        /// <summary>
        /// Opens the specified relay
        /// </summary>
        /// <param name="device">The device to open the relay for.</param>
        /// <param name="relayNumber">The relay number.</param>
        /// <param name="isActive">If true will set the relay to on state, else will turn the relay off.</param>
        /// <param name="pulseInSeconds">If 0 will turn on relay indefinetly else will keep the relay open for the specifed duration.</param>
        /// <returns>True, if the operation succeeds; otherwise, false.</returns>
        public bool SetRelayState(IDeviceInformation device, byte relayNumber, bool isActive, ushort pulseInSeconds)
        {
            // The pulse value is passed on in both branches; for the off state it is handed to the
            // controller as the duration.
            if (isActive == true)
            {
                return SetRelayOn(device, relayNumber, pulseInSeconds);
            }

            return SetRelayOff(device, relayNumber, pulseInSeconds);
        }

        /// <summary>
        /// Opens the specified relay
        /// </summary>
        /// <param name="device">The device to open the relay for.</param>
        /// <param name="relayNumber">The relay number.</param>
        /// <param name="duration">If 0 will turn on relay indefinetly else will keep the relay open for the specifed duration.</param>
        /// <returns>True, if the relay state has been successfully set; otherwise, false.</returns>
        private bool SetRelayOn(IDeviceInformation device, byte relayNumber, ushort duration)
        {
            // Each relay call takes the lock on its own; SetRelayState itself holds no lock, so
            // the controller lookup and the switch happen under one lock per call.
            lock (this)
            {
                var controller = AccessEngine.Instance.GetGATIO055Controller(device);
                if (controller != null)
                {
                    return controller.setRelayOn(relayNumber, duration);
                }
            }

            // False here means no controller was found; a controller that exists returns its own
            // result.
            return false;
        }

        /// <summary>
        /// Turns off the specified relay
        /// </summary>
        /// <param name="device">The device to turn off the relay for.</param>
        /// <param name="relayNumber">The relay number.</param>
        /// <param name="duration">The duration passed to the controller.</param>
        /// <returns>True, if the relay state has been successfully set; otherwise, false.</returns>
        private bool SetRelayOff(IDeviceInformation device, byte relayNumber, ushort duration)
        {
            lock (this)
            {
                var controller = AccessEngine.Instance.GetGATIO055Controller(device);
                if (controller != null)
                {
                    return controller.setRelayOff(relayNumber, duration);
                }
            }

            return false;
        }
    }
}

// Stand-in for the outside LORRIVEX GATIO055 (NetLock relay controller) library; it is not that
// library and speaks no protocol. StartDevice connects the controller's endpoint through
// TCP_Client; relay commands received while connected are kept per relay and recorded as one
// line each in ReceivedCommands.
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIVEX.Comms.Devices.G7.Helpers.NetLock_Helpers;
using LORRIVEX.Comms.TCPIP;

namespace LORRIVEX.Comms.Devices.G7.Helpers.NetLock_Helpers
{
    public class NetLockControllerRelayState
    {
        public byte RelayNumber { get; set; }

        public bool IsActive { get; set; }

        public ushort PulseInSeconds { get; set; }
    }
}

namespace LORRIVEX.Comms.Devices.GATIO055
{
    /// <summary>
    /// A relay command returns false, and GetRelayStates throws InvalidOperationException, while the
    /// controller is not connected. The pulse is recorded;
    /// a relay keeps its state until the next command for it.
    /// </summary>
    public class GATIO055Controller
    {
        private readonly TCP_Client _client;
        private readonly SortedDictionary<byte, NetLockControllerRelayState> _relays = new SortedDictionary<byte, NetLockControllerRelayState>();

        public GATIO055Controller(string remoteLocation, uint port, string password, uint readWriteTimeout, uint connectionTimeout)
        {
            _client = new TCP_Client(remoteLocation, (int)port);
            _client.OpenTimeout = (int)connectionTimeout;
            ReceivedCommands = new List<string>();
        }

        public string UniqueId { get; set; }

        public bool ReconnectLoopStarted { get; private set; }

        public List<string> ReceivedCommands { get; private set; }

        public bool StartDevice()
        {
            return _client.Open();
        }

        public void StartDeviceWithReconnect()
        {
            // Tries once; the flag tells that the caller asked for the reconnect loop.
            ReconnectLoopStarted = true;
            _client.Open();
        }

        public bool StopDevice()
        {
            ReconnectLoopStarted = false;
            _client.Close();
            return !_client.IsOpen;
        }

        public List<NetLockControllerRelayState> GetRelayStates()
        {
            if (!Receive("GetRelayStates"))
            {
                throw new InvalidOperationException("The GATIO055 controller is not connected.");
            }

            lock (_relays)
            {
                return _relays.Values.Select(x => new NetLockControllerRelayState
                {
                    RelayNumber = x.RelayNumber,
                    IsActive = x.IsActive,
                    PulseInSeconds = x.PulseInSeconds
                }).ToList();
            }
        }

        public bool setRelayOn(byte relayNumber, ushort duration)
        {
            return SetRelay(relayNumber, true, duration);
        }

        public bool setRelayOff(byte relayNumber, ushort duration)
        {
            return SetRelay(relayNumber, false, duration);
        }

        private bool SetRelay(byte relayNumber, bool isActive, ushort duration)
        {
            if (!Receive(isActive ? "setRelayOn" : "setRelayOff", relayNumber, duration))
            {
                return false;
            }

            lock (_relays)
            {
                _relays[relayNumber] = new NetLockControllerRelayState { RelayNumber = relayNumber, IsActive = isActive, PulseInSeconds = duration };
            }

            return true;
        }

        private bool Receive(string name, params object[] args)
        {
            if (!_client.IsOpen)
            {
                return false;
            }

            lock (ReceivedCommands)
            {
                ReceivedCommands.Add(string.Join(" ", new[] { name }.Concat(args.Select(x => x.ToString()))));
            }

            return true;
        }
    }
}

// Stand-in for the time synchronizer of the outside LORRIVEX.Comms.DeviceConfiguration library; it
// is not that library. It keeps its settings and records each sync signal it is asked to
// generate; it sends nothing.
using System;
using System.Collections.Generic;
using System.Net;

namespace LORRIVEX.Comms.DeviceConfiguration.TimeSynchronizer
{
    public class TimeSynchronizer
    {
        public enum UDPModes
        {
            BroadcastSyncSignal,
            TargetSyncSignal,
            CustomTime
        }

        public static readonly TimeSynchronizer Instance = new TimeSynchronizer();

        private TimeSynchronizer()
        {
            Targets = new List<IPAddress>();
            ReceivedCommands = new List<string>();
        }

        public List<IPAddress> Targets { get; private set; }

        public bool UTCModeEnabled { get; set; }

        public int UDPPort { get; set; }

        public UDPModes UDPMode { get; set; }

        public int TimeListenerPort { get; set; }

        public int TimeServerTimeout { get; set; }

        public int TimeServerPort { get; set; }

        public string TimeServer { get; set; }

        public DateTime CustomTime { get; set; }

        public bool UseTcpIpProtocol { get; set; }

        /// <summary>
        /// One line per signal: the local address and the settings it would be sent with.
        /// </summary>
        public List<string> ReceivedCommands { get; private set; }

        public void GenerateSyncSignal(IPAddress localAddress)
        {
            lock (ReceivedCommands)
            {
                ReceivedCommands.Add(string.Format("GenerateSyncSignal {0} {1} targets={2} port={3} utc={4} tcp={5} time={6:O} server={7}:{8}",
                    localAddress, UDPMode, string.Join(",", Targets), UDPPort, UTCModeEnabled, UseTcpIpProtocol, CustomTime, TimeServer, TimeServerPort));
            }
        }
    }
}

// Stand-in for the configuration part of the outside LORRIVEX G7 device library (G7 communication
// factory and its parameter protocol); it is not that library. Each endpoint's parameter set is
// held in memory (G7Communication.Devices), put there by whoever plays the device.
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIVEX.Comms.Devices.G7.Helpers;
using LORRIVEX.Comms.Devices.G7.Interfaces;

namespace LORRIVEX.Comms.Devices.G7.Helpers
{
    public class ConfigurationParameter
    {
        public int ItemId { get; set; }

        public int HelpId { get; set; }

        public string Name { get; set; }

        public byte Type { get; set; }

        public bool ReadOnly { get; set; }

        public object Value { get; set; }

        public object Default { get; set; }

        public decimal Min { get; set; }

        public decimal Max { get; set; }

        public string ValueList { get; set; }

        /// <summary>
        /// Path of group ids from the top level down to the parameter's group.
        /// </summary>
        public List<int> GID { get; set; }
    }
}

namespace LORRIVEX.Comms.Devices.G7.Interfaces
{
    public interface IG7Communication
    {
        bool Start();

        void Stop();

        Dictionary<List<int>, string> GetConfigurationGroupNames();

        List<ConfigurationParameter> GetDeviceConfiguration();

        bool WriteConfiguration(List<ConfigurationParameter> configurationParameters);
    }
}

namespace LORRIVEX.Comms.Devices.G7.Communication
{
    public enum G7DeviceType
    {
        NetWriter
    }

    /// <summary>
    /// What a G7 device holds: its parameters, the names of its groups (by GID path), and one line
    /// per command it received.
    /// </summary>
    public class G7ParameterSet
    {
        public G7ParameterSet()
        {
            Parameters = new List<ConfigurationParameter>();
            GroupNames = new Dictionary<List<int>, string>();
            ReceivedCommands = new List<string>();
        }

        public List<ConfigurationParameter> Parameters { get; private set; }

        public Dictionary<List<int>, string> GroupNames { get; private set; }

        public List<string> ReceivedCommands { get; private set; }
    }

    public class G7CommunicationFactory
    {
        private readonly ICommunication _channel;

        public G7CommunicationFactory(ICommunication channel, G7DeviceType deviceType)
        {
            _channel = channel;
        }

        public IG7Communication CreateCommsChanel()
        {
            return new G7Communication(_channel);
        }
    }

    public class G7Communication : IG7Communication
    {
        /// <summary>
        /// Parameter set of each device, keyed "RemoteLocation:Port".
        /// </summary>
        public static readonly Dictionary<string, G7ParameterSet> Devices = new Dictionary<string, G7ParameterSet>();

        private readonly ICommunication _channel;
        private readonly string _endpoint;

        public G7Communication(ICommunication channel)
        {
            _channel = channel;
            TCPIP.TCP_Client tcpClient = channel as TCPIP.TCP_Client;
            _endpoint = tcpClient == null ? "" : tcpClient.RemoteLocation + ":" + tcpClient.Port;
        }

        public bool Start()
        {
            return _channel.IsOpen || _channel.Open();
        }

        public void Stop()
        {
            _channel.Close();
        }

        public Dictionary<List<int>, string> GetConfigurationGroupNames()
        {
            lock (Devices)
            {
                return new Dictionary<List<int>, string>(GetParameterSet().GroupNames);
            }
        }

        public List<ConfigurationParameter> GetDeviceConfiguration()
        {
            lock (Devices)
            {
                return GetParameterSet().Parameters.ToList();
            }
        }

        /// <summary>
        /// Stores each value in the device's parameter with the same ItemId. Nothing is stored if
        /// any parameter is unknown or read-only.
        /// </summary>
        public bool WriteConfiguration(List<ConfigurationParameter> configurationParameters)
        {
            lock (Devices)
            {
                G7ParameterSet parameterSet = GetParameterSet();
                parameterSet.ReceivedCommands.Add("WriteConfiguration " + string.Join(",", configurationParameters.Select(x => x.ItemId + "=" + x.Value)));
                List<ConfigurationParameter> existing = configurationParameters.Select(x => parameterSet.Parameters.FirstOrDefault(p => p.ItemId == x.ItemId)).ToList();
                if (existing.Any(x => x == null || x.ReadOnly))
                {
                    return false;
                }
                for (int i = 0; i < existing.Count; i++)
                {
                    existing[i].Value = configurationParameters[i].Value;
                }
                return true;
            }
        }

        private G7ParameterSet GetParameterSet()
        {
            if (!_channel.IsOpen)
            {
                throw new InvalidOperationException("Not connected to " + _endpoint);
            }
            G7ParameterSet parameterSet;
            if (!Devices.TryGetValue(_endpoint, out parameterSet))
            {
                parameterSet = new G7ParameterSet();
                Devices[_endpoint] = parameterSet;
            }
            return parameterSet;
        }
    }
}

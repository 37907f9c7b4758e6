// Stand-in for the outside LORRIVEX.Comms.DeviceConfiguration library (device descriptions,
// communication options, the NTG configurator, schema types) and the device it configures; it is
// not that library. The configurator connects the device's endpoint and keeps each endpoint's
// configuration XML in memory, starting from NTGDefaultConfiguration.xml (embedded resource).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using LORRIVEX.Comms.DeviceConfiguration.Schema;
using LORRIVEX.Comms.Devices.NTG.Business;

namespace LORRIVEX.Comms.DeviceConfiguration
{
    public class Device
    {
        public enum CommunicationModes
        {
            Stream,
            TCPClient,
            NetworkConnection
        }

        public Device()
        {
            CommunicationOptions = new List<CommunicationOptions>();
        }

        public string TypeName { get; set; }

        public string Assembly { get; set; }

        public string Class { get; set; }

        public CommunicationModes CommunicationMode { get; set; }

        public List<CommunicationOptions> CommunicationOptions { get; private set; }
    }

    public abstract class CommunicationOptions
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public abstract Device.CommunicationModes CommunicationMode { get; }

        public abstract ICommunication CreateCommsChannel();

        public object GetPropertyValue(string propertyName)
        {
            object value;
            _properties.TryGetValue(propertyName, out value);
            return value;
        }

        public void SetPropertyValue(string propertyName, object propertyValue)
        {
            if (!IsValidPropertyValue(propertyName, propertyValue))
            {
                throw new ArgumentException("Invalid value for " + propertyName, propertyName);
            }
            _properties[propertyName] = propertyValue;
        }

        protected virtual bool IsValidPropertyValue(string propertyName, object propertyValue)
        {
            return true;
        }
    }

    public class CommunicationOptionsTCP : CommunicationOptions
    {
        public string RemoteLocation
        {
            get { return (string)GetPropertyValue("RemoteLocation"); }
            set { SetPropertyValue("RemoteLocation", value); }
        }

        public int PortNumber
        {
            get { object value = GetPropertyValue("PortNumber"); return value == null ? 0 : (int)value; }
            set { SetPropertyValue("PortNumber", value); }
        }

        public override Device.CommunicationModes CommunicationMode
        {
            get { return Device.CommunicationModes.TCPClient; }
        }

        public override ICommunication CreateCommsChannel()
        {
            return new TCPIP.TCP_Client(RemoteLocation, PortNumber);
        }
    }
}

namespace LORRIVEX.Comms.DeviceConfiguration.Configurators
{
    public class NTGConfigurator
    {
        /// <summary>
        /// The configuration XML of each device, keyed "RemoteLocation:PortNumber". An endpoint
        /// not yet present starts from the shipped default configuration.
        /// </summary>
        public static readonly Dictionary<string, string> ConfigurationXml = new Dictionary<string, string>();

        /// <summary>
        /// One line per command sent to a device: name and endpoint.
        /// </summary>
        public static readonly List<string> ReceivedCommands = new List<string>();

        private readonly Device _device;

        public NTGConfigurator(Device device)
        {
            _device = device;
            ErrorList = new List<string>();
        }

        public SchemaMapperBase SchemaMapper { get; set; }

        public bool SendTransactionNummber { get; set; }

        public List<string> ErrorList { get; private set; }

        public DeviceInformationExtended GetDeviceInformationExtended()
        {
            string endpoint = Connect();
            if (endpoint == null)
            {
                return null;
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(ReadConfiguration(endpoint));
            XmlNode modelNode = xmlDoc.GetElementsByTagName("MODEL").Cast<XmlNode>().FirstOrDefault();
            return new DeviceInformationExtended { DeviceModel = modelNode == null ? null : modelNode.InnerText };
        }

        public string GetConfiguration()
        {
            string endpoint = Connect();
            if (endpoint == null)
            {
                return null;
            }
            lock (ConfigurationXml)
            {
                ReceivedCommands.Add("GetConfiguration " + endpoint + (SendTransactionNummber ? " with transaction number" : ""));
            }
            return ReadConfiguration(endpoint);
        }

        public bool SaveConfiguration(string configurationXml)
        {
            string endpoint = Connect();
            if (endpoint == null)
            {
                return false;
            }
            try
            {
                new XmlDocument().LoadXml(configurationXml);
            }
            catch (XmlException ex)
            {
                ErrorList.Add("Invalid configuration: " + ex.Message);
                return false;
            }
            lock (ConfigurationXml)
            {
                ConfigurationXml[endpoint] = configurationXml;
                ReceivedCommands.Add("SaveConfiguration " + endpoint);
            }
            return true;
        }

        public bool ResetDevice()
        {
            string endpoint = Connect();
            if (endpoint == null)
            {
                return false;
            }
            lock (ConfigurationXml)
            {
                ReceivedCommands.Add("ResetDevice " + endpoint);
            }
            return true;
        }

        /// <summary>
        /// Connects the endpoint of the first communication options and closes it again if it
        /// opened it. Returns the endpoint key, or null (with an entry in ErrorList) on failure.
        /// </summary>
        private string Connect()
        {
            CommunicationOptions options = _device.CommunicationOptions.FirstOrDefault();
            if (options == null)
            {
                ErrorList.Add("No communication options specified");
                return null;
            }
            string endpoint = options.GetPropertyValue("RemoteLocation") + ":" + options.GetPropertyValue("PortNumber");
            ICommunication channel = options.CreateCommsChannel();
            if (!channel.IsOpen)
            {
                if (!channel.Open())
                {
                    ErrorList.Add("Could not connect to " + endpoint);
                    return null;
                }
                channel.Close();
            }
            return endpoint;
        }

        private static string ReadConfiguration(string endpoint)
        {
            lock (ConfigurationXml)
            {
                string xml;
                if (!ConfigurationXml.TryGetValue(endpoint, out xml))
                {
                    using (Stream stream = typeof(NTGConfigurator).Assembly.GetManifestResourceStream("NTGDefaultConfiguration.xml"))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        xml = reader.ReadToEnd();
                    }
                    ConfigurationXml[endpoint] = xml;
                }
                return xml;
            }
        }
    }
}

namespace LORRIVEX.Comms.Devices.NTG.Business
{
    public class DeviceInformationExtended
    {
        public string DeviceModel { get; set; }
    }
}

namespace LORRIVEX.Comms.DeviceConfiguration.Schema
{
    public class SchemaMapperBase
    {
    }

    public enum DataTypes
    {
        TEXT,
        BYTE,
        WORD,
        INTEGER,
        UINTEGER,
        DECIMAL,
        FLOAT,
        BOOLEAN,
        DATE,
        TIME,
        TIME_OF_DAY,
        DAYS_SINCE,
        SECS_SINCE,
        IPADDRESS,
        COLOR,
        UPDOWN,
        URL,
        EMAIL
    }
}

namespace LORRIVEX.Comms.DeviceConfiguration.G7ConfigParameter
{
    public enum G7ParameterType
    {
        Integer8,
        Integer16,
        Integer32,
        Boolean,
        String,
        StringPlus,
        TrueString,
        FixedLengthString,
        LocalTime,
        DaysSinceDate,
        SecsSinceDate,
        TimeOfDay,
        IPAddress,
        SignedDecimal,
        IEEEFloat
    }
}

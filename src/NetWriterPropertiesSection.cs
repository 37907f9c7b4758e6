using LORRIVEX.Comms.Devices.NetWriter;
using LORRIVEX.Comms.Devices.CardReader;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms;

namespace LORRIVEX.Comms.AccessEngine
{
    /// <summary>
    /// Plain per-device settings holder; values are stored as given, with no checks and no locking.
    /// </summary>
    public class NetWriterPropertiesSection : INetWriterPropertiesSection
    {
        private IDeviceInformation _deviceInformation;
        private string _authenticationPassword;
        /// <summary>
        /// Default used until a caller sets another value; zero or any other uint is accepted as
        /// is.
        /// </summary>
        private uint _readWriteTimeout = 1000;

        public NetWriterPropertiesSection( IDeviceInformation deviceInformation )
        {
            _deviceInformation = deviceInformation;
        }
    
        /// <summary>
        /// Null until set; no default password exists.
        /// </summary>
        public string AuthenticationPassword
        {
            get
            {
                return _authenticationPassword;
            }
            set
            {
                _authenticationPassword = value;
            }
        }

        public uint ReadWriteTimeout
        {
            get
            {
                return _readWriteTimeout;
            }
            set
            {
                _readWriteTimeout = value;
            }
        }

        
    }
}

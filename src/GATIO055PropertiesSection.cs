/*
 * Keeps two per-device settings, an authentication password and a read/write timeout, which start
 * at the defaults below until a caller assigns new values. The device record passed to the
 * constructor is stored but is not read by these properties.
 */
using LORRIVEX.Comms.AccessEngine.Data;

namespace LORRIVEX.Comms.AccessEngine
{
    public class GATIO055PropertiesSection : IGATIO055PropertiesSection
    {
        private IDeviceInformation _deviceInformation;
        private string _authenticationPassword = "<DEFAULT_AUTHENTICATION_PASSWORD>";
        /// <summary>
        /// The default is 1000; no unit is fixed here, and the setter accepts any uint, including
        /// zero.
        /// </summary>
        private uint _readWriteTimeout = 1000u;

        public GATIO055PropertiesSection(IDeviceInformation deviceInformation)
        {
            _deviceInformation = deviceInformation;
        }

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

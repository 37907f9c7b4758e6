using LORRIVEX.Comms.DeviceConfiguration;
using LORRIVEX.Comms.TCPIP;
using System;
using System.Net;

#pragma warning disable 1591
namespace LORRIVEX.Comms.AccessEngine.Managers.Configuration
{
    [Serializable]
    public class CommunicationOptionsAccessEngine : CommunicationOptions
    {
        private TCP_Client _tcpClient;

        public string RemoteLocation
        {
            get { return GetPropertyValue("RemoteLocation").ToString(); }
            set { SetPropertyValue("RemoteLocation", value); }
        }

        public int PortNumber
        {
            // The cast throws if the stored value is not a boxed int.
            get { return (int)GetPropertyValue("PortNumber"); }
            set { SetPropertyValue("PortNumber", value); }
        }

        public override Comms.DeviceConfiguration.Device.CommunicationModes CommunicationMode
        {
            get { return Comms.DeviceConfiguration.Device.CommunicationModes.NetworkConnection; }
        }

        public CommunicationOptionsAccessEngine()
        {
            SetPropertyValue("RemoteLocation", "127.0.0.1");
            SetPropertyValue("PortNumber", 8208);
            SetPropertyValue("Type", "TCPIP");
        }

        protected override bool IsValidPropertyValue(string propertyName, object propertyValue)
        {
            bool isValid = false;

            // Property names are compared case-insensitively by lowercasing them first. Every
            // property other than the port number passes validation.
            switch (propertyName.ToLower())
            {
                case "portnumber":
                    // A value that is not a boxed int, such as a long or a string, makes the cast
                    // throw. The catch leaves isValid false, so such a value counts as invalid,
                    // the same as 0 or a negative number.
                    try { isValid = ((int)propertyValue) > 0; }
                    catch { /* invalid port number specified as settings */ }
                    break;

                default:
                    isValid = true;
                    break;
            }

            return isValid;

        }

        public override ICommunication CreateCommsChannel()
        {
            // Settings are read only when the client is first created, so later changes to
            // RemoteLocation or PortNumber do not reach an existing client.
            if (_tcpClient == null)
            {
                _tcpClient = new TCP_Client();
                _tcpClient.OpenTimeout = 5000;
                try { _tcpClient.RemoteLocation = RemoteLocation; }
                catch { _tcpClient.RemoteLocation = Dns.GetHostAddresses(RemoteLocation)[0].ToString(); }
                _tcpClient.Port = PortNumber;
            }
            return _tcpClient;
        }

        public void CloseCommChannel()
        {
            // The client is not set to null here, so the next CreateCommsChannel call returns this
            // same client after it has been closed.
            if (_tcpClient != null && _tcpClient.IsOpen)
            {
                _tcpClient.Close();
            }
        }
    }
}

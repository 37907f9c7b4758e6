/*
 * Exposes connection and protocol settings of the terminal that AccessEngine holds for one device.
 * The terminal is looked up lazily from the device information and cached once found. While no
 * terminal is found, getters return defaults (Encoding.Default, false, 0 or null) and setters
 * throw. The two booking properties are stored in this object only.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LORRIVEX.Comms.Devices;
using LORRIVEX.Comms.Devices.Access;
using LORRIVEX.Comms.AccessEngine.Data;

namespace LORRIVEX.Comms.AccessEngine
{
    public class AccessPropertiesSection : IAccessPropertiesSection
    {
        /// <summary>
        /// Given once by the constructor and used only as the key for the terminal lookup.
        /// </summary>
        IDeviceInformation _deviceInformation;

        private LORRIVEX.Comms.Devices.Access.Terminal _managedTerminal;

        private LORRIVEX.Comms.Devices.Access.Terminal ManagedTerminal
        { 
            get
            {
                // Only a non-null lookup result is cached, so while the device is not added to
                // AccessEngine, every access repeats the lookup. A getter that checks and then
                // reads therefore calls it twice.
                if (_managedTerminal == null)
                {
                    _managedTerminal = AccessEngine.Instance.GetAccessTerminal(_deviceInformation);
                }
                return _managedTerminal; 
            }
        }

        public System.Text.Encoding DataEncoding
        {
            get
            {
                // Falls back to the process default encoding when no terminal is found, so callers
                // always receive a usable encoding.
                Encoding result = System.Text.Encoding.Default;
                if (ManagedTerminal != null)
                {
                    result = ManagedTerminal.DataEncoding;
                }
                return result;
            }
        }

        public bool AutoReconnect
        {
            get
            {
                bool result = false;
                if (ManagedTerminal != null)
                {
                    result = ManagedTerminal.AutoReconnect;
                }
                return result;
            }
            // Unlike the getter, which quietly returns false, setting the value fails loudly when
            // the device has no terminal yet.
            set 
            {
                if (ManagedTerminal != null)
                {
                    ManagedTerminal.AutoReconnect = value;
                }
                else
                {
                    throw new Exception("Unable to set the property. Device has not been added to AccessEngine");
                }
            }
        }

        /// <summary>
        /// Reads return 0 without a terminal, the same as an interval of zero.
        /// </summary>
        public uint AutoReconnectIntervall
        {
            get
            {
                uint result = 0;
                if (ManagedTerminal != null)
                {
                    result = ManagedTerminal.AutoReconnectIntervall;
                }
                return result;
            }
            set 
            {
                if (ManagedTerminal != null)
                {
                    ManagedTerminal.AutoReconnectIntervall = value;
                }
                else
                {
                    throw new Exception("Unable to set the property. Device has not been added to AccessEngine");
                }
            }
        }

        public uint ConnectionTestIntervall
        {
            get
            {
                uint result = 0;
                if (ManagedTerminal != null)
                {
                    result = ManagedTerminal.ConnectionTestIntervall;
                }

                return result;
            }
            set
            {
                if (ManagedTerminal != null)
                {
                    ManagedTerminal.ConnectionTestIntervall = value;
                }
                else
                {
                    throw new Exception("Unable to set the property. Device has not been added to AccessEngine");
                }
            }
            
        }

        public string LastException
        {
            get 
            {
                string result = null;

                // Both checks are needed, since a terminal with no recorded failure gives null
                // here. Only the message is returned; the exception object and its stack trace
                // stay with the terminal.
                if (ManagedTerminal != null && ManagedTerminal.LastException != null)
                {
                    result = ManagedTerminal.LastException.Message;
                }

                return result;
            }
        }

        /// <summary>
        /// Reports false both for a disconnected terminal and for a device that has no terminal.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                bool result = false;
                if (ManagedTerminal != null)
                {
                    result = ManagedTerminal.IsConnected;
                }
                return result;
            }
        }

        public uint ResponseTimeout
        {
            get
            {
                uint result = 0;

                if (ManagedTerminal != null)
                {
                    result = ManagedTerminal.ResponseTimeout;
                }

                return result;
            }
            set
            {
                if (ManagedTerminal != null)
                {
                    ManagedTerminal.ResponseTimeout = value;
                }
                else
                {
                    throw new Exception("Unable to set the property. Device has not been added to AccessEngine");
                }
            }
        }

        /// <summary>
        /// Null means no terminal has been found for the device.
        /// </summary>
        public TerminalDefinition TerminalDefinition
        {
            get
            {
                TerminalDefinition result = null;
                if(ManagedTerminal != null)
                {
                    result = ManagedTerminal.TerminalDefinition;
                }

                return result;
            }
        }

        /// <summary>
        /// The constructor performs no lookup, so it succeeds even before the device is added to
        /// AccessEngine.
        /// </summary>
        public AccessPropertiesSection(IDeviceInformation deviceInformation)
        {
            _deviceInformation = deviceInformation;
        }


        /// <summary>
        /// Plain stored value with no link to the terminal. Its default pair has a null key and
        /// DateTime.MinValue.
        /// </summary>
        public KeyValuePair<string, DateTime> LastReceivedOnlineBooking { get; set; }


        /// <summary>
        /// Plain stored value that nothing in this class sets. It stays null until a caller assigns
        /// it.
        /// </summary>
        public string LastFailedOfflineBooking { get; set;  }
    }
}

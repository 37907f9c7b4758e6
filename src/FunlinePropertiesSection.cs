/*
 * Presents one device's FunLine terminal settings as plain properties by forwarding each read and
 * write to a Terminal that AccessEngine.Instance looks up from the device information given to the
 * constructor. The lookup happens lazily on first use through ManagedTerminal, and all other
 * members go through that property. When no terminal is found, getters return a fixed fallback
 * (false, 0, null, an empty string, the default encoding, Master, or 255 cast to the terminal-type
 * enum) and setters do nothing. Some settings exist only on particular terminal subclasses, and
 * any other terminal type is handled as if no terminal were present.
 */
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Devices.FunLine;
using System.Text;

#pragma warning disable 1591

namespace LORRIVEX.Comms.AccessEngine
{
    public class FunlinePropertiesSection : IFunlinePropertiesSection
    {
        /// <summary>
        /// Set once by the constructor and used only as the key for the terminal lookup.
        /// </summary>
        private IDeviceInformation _deviceInformation;

        private Terminal _managedTerminal;
        private Terminal ManagedTerminal
        {
            get
            {
                // Only a non-null result is cached. While the lookup returns null, every property
                // access repeats it, so a terminal that appears later is still picked up. Once a
                // terminal is found, that instance is kept for the life of this section.
                if (_managedTerminal == null)
                {
                    _managedTerminal = AccessEngine.Instance.GetFunlineTerminal(_deviceInformation);
                }

                return _managedTerminal;
            }
        }

        /// <summary>
        /// The getter reads DataEncoding from the base Terminal, but the setter writes
        /// StringEncoding, which can only be reached through the subclasses listed below.
        /// </summary>
        public Encoding TextEncoding
        {
            get
            {
                // This is used when no terminal is found.
                Encoding encoding = System.Text.Encoding.Default;

                if (ManagedTerminal != null)
                {
                    encoding = ManagedTerminal.DataEncoding;
                }

                return encoding;
            }

            set
            {
                if (ManagedTerminal != null)
                {
                    // The write goes to the first type in this chain that matches. A terminal of
                    // any type not listed here ignores the write without reporting it.
                    if (ManagedTerminal is LORRIVEXAccess)
                    {
                        (ManagedTerminal as LORRIVEXAccess).StringEncoding = value;
                    }
                    else if (ManagedTerminal is LORRIVEXCentral)
                    {
                        (ManagedTerminal as LORRIVEXCentral).StringEncoding = value;
                    }
                    else if (ManagedTerminal is LORRIVEXInfo)
                    {
                        (ManagedTerminal as LORRIVEXInfo).StringEncoding = value;
                    }
                    else if (ManagedTerminal is LORRIVEXTime)
                    {
                        (ManagedTerminal as LORRIVEXTime).StringEncoding = value;
                    }
                    else if (ManagedTerminal is LORRIVEXReturn)
                    {
                        (ManagedTerminal as LORRIVEXReturn).StringEncoding = value;
                    }
                    else if (ManagedTerminal is LORRIVEXVending6100)
                    {
                        (ManagedTerminal as LORRIVEXVending6100).StringEncoding = value;
                    }
                    else if (ManagedTerminal is LORRIVEXVending6100Galdaza)
                    {
                        (ManagedTerminal as LORRIVEXVending6100Galdaza).StringEncoding = value;
                    }
                }
            }
        }

        /// <summary>
        /// Only the message text is exposed. The result is null both when there is no terminal and
        /// when the terminal has recorded no exception.
        /// </summary>
        public string LastException
        {
            get
            {
                string message = null;

                if ((ManagedTerminal != null) && ManagedTerminal.LastException != null)
                {
                    message = ManagedTerminal.LastException.Message;
                }

                return message;
            }
        }

        /// <summary>
        /// A missing terminal reads as offline, and writes are dropped.
        /// </summary>
        public bool OnlineMode
        {
            get
            {
                bool onlineMode = false;

                if (ManagedTerminal != null)
                {
                    onlineMode = ManagedTerminal.OnlineMode;
                }

                return onlineMode;
            }

            set
            {
                if (ManagedTerminal != null)
                {
                    ManagedTerminal.OnlineMode = value;
                }
            }
        }

        public bool IsConnected
        {
            get
            {
                bool connected = false;

                if (ManagedTerminal != null)
                {
                    connected = ManagedTerminal.IsConnected;
                }

                return connected;
            }
        }

        /// <summary>
        /// This reads 0 when no terminal is found. It and the inactivity interval below are passed
        /// through unchanged, with no range check here.
        /// </summary>
        public uint AutoReconnectInterval
        {
            get
            {
                uint interval = 0;

                if (ManagedTerminal != null)
                {
                    interval = ManagedTerminal.AutoReconnectInterval;
                }

                return interval;
            }

            set
            {
                if (ManagedTerminal != null)
                {
                    ManagedTerminal.AutoReconnectInterval = value;
                }
            }
        }

        public uint AutoReconnectInactivityInterval
        {
            get
            {
                uint interval = 0;

                if (ManagedTerminal != null)
                {
                    interval = ManagedTerminal.AutoReconnectInactivityInterval;
                }

                return interval;
            }
            set
            {
                if (ManagedTerminal != null)
                {
                    ManagedTerminal.AutoReconnectInactivityInterval = value;
                }
            }
        }

        public bool AutoReconnect
        {
            get
            {
                bool autoReconnect = false;

                if (ManagedTerminal != null)
                {
                    autoReconnect = ManagedTerminal.AutoReconnect;
                }

                return autoReconnect;
            }

            set
            {
                if (ManagedTerminal != null)
                {
                    ManagedTerminal.AutoReconnect = value;
                }
            }
        }

        /// <summary>
        /// This is read-only here. It reads false when there is no terminal, which looks the same
        /// as a terminal with no bookings.
        /// </summary>
        public bool BookingsAvailable
        {
            get
            {
                bool bookingsAvailable = false;

                if (ManagedTerminal != null)
                {
                    bookingsAvailable = ManagedTerminal.BookingsAvailable;
                }

                return bookingsAvailable;
            }
        }

        public bool IsSlave
        {
            get
            {
                bool isSlave = false;

                if (ManagedTerminal != null)
                {
                    isSlave = ManagedTerminal.IsSlave;
                }

                return isSlave;
            }

            set
            {
                if (ManagedTerminal != null)
                {
                    ManagedTerminal.IsSlave = value;
                }
            }
        }

        /// <summary>
        /// The fallback 0 is also a valid byte value, so a caller cannot tell a missing terminal
        /// from address 0 by this value alone.
        /// </summary>
        public byte Address
        {
            get
            {
                byte address = 0;

                if (ManagedTerminal != null)
                {
                    address = ManagedTerminal.Address;
                }

                return address;
            }

            set
            {
                if (ManagedTerminal != null)
                {
                    ManagedTerminal.Address = value;
                }
            }
        }

        public FunLineHelper.TerminalTypes TerminalType
        {
            get
            {
                // With no terminal, the result is 255 cast to the enum. That value need not be a
                // named member, so switch statements over TerminalType may reach their default
                // branch.
                FunLineHelper.TerminalTypes terminalType = (FunLineHelper.TerminalTypes)255;

                if (ManagedTerminal != null)
                {
                    terminalType = ManagedTerminal.TerminalType;
                }

                return terminalType;
            }
        }

        public int ResponseTimeout
        {
            get
            {
                int timeout = 0;

                if (ManagedTerminal != null)
                {
                    timeout = ManagedTerminal.ResponseTimeout;
                }

                return timeout;
            }

            set
            {
                if (ManagedTerminal != null)
                {
                    ManagedTerminal.ResponseTimeout = value;
                }
            }
        }

        public FunLineHelper.TerminalModes TerminalMode
        {
            get
            {
                // With no terminal this reads Master, the same as a real master terminal.
                FunLineHelper.TerminalModes terminalMode = FunLineHelper.TerminalModes.Master;

                if (ManagedTerminal != null)
                {
                    terminalMode = ManagedTerminal.TerminalMode;
                }

                return terminalMode;
            }

            set
            {
                if (ManagedTerminal != null)
                {
                    ManagedTerminal.TerminalMode = value;
                }
            }
        }

        public string RemoteLocation
        {
            get
            {
                // This falls back to an empty string, unlike LastException, which falls back to
                // null.
                string remoteLocation = string.Empty;
                if (ManagedTerminal != null)
                {
                    remoteLocation = ManagedTerminal.RemoteLocation;
                }

                return remoteLocation;
            }
        }

        public bool SendingPrice
        {
            get
            {
                bool sendPrice = false;
                // Only LORRIVEXTime terminals carry this setting; others read false and ignore
                // writes.
                if (ManagedTerminal != null && ManagedTerminal is LORRIVEXTime)
                {
                    sendPrice = (ManagedTerminal as LORRIVEXTime).SendingPrice;
                }

                return sendPrice;
            }

            set
            {
                if (ManagedTerminal != null && ManagedTerminal is LORRIVEXTime)
                {
                    (ManagedTerminal as LORRIVEXTime).SendingPrice = value;
                }
            }
        }

        public bool UseDeviceAddress
        {
            get
            {
                bool useAddress = false;
                // Only LORRIVEXVendo terminals carry this setting; others read false and ignore
                // writes.
                if (ManagedTerminal != null && ManagedTerminal is LORRIVEXVendo)
                {
                    useAddress = (ManagedTerminal as LORRIVEXVendo).UseDeviceAddress;
                }

                return useAddress;
            }

            set
            {
                if (ManagedTerminal != null && ManagedTerminal is LORRIVEXVendo)
                {
                    (ManagedTerminal as LORRIVEXVendo).UseDeviceAddress = value;
                }
            }
        }

        public bool UseMifareEmulation
        {
            get
            {
                bool useMifareEmulation = false;
                // This uses the same LORRIVEXVendo-only rule as UseDeviceAddress: other terminal
                // types read false and ignore writes.
                if (ManagedTerminal != null && ManagedTerminal is LORRIVEXVendo)
                {
                    useMifareEmulation = (ManagedTerminal as LORRIVEXVendo).UseMifareEmulation;
                }

                return useMifareEmulation;
            }

            set
            {
                if (ManagedTerminal != null && ManagedTerminal is LORRIVEXVendo)
                {
                    (ManagedTerminal as LORRIVEXVendo).UseMifareEmulation = value;
                }
            }
        }

        /// <summary>
        /// Null means no terminal or a terminal that is not LORRIVEXVending6100; only that type
        /// reports true or false.
        /// </summary>
        public bool? IsLorrivexVending6100TerminalDisabled
        {
            get
            {
                // The as-cast gives null both for a missing terminal and for any other type, so
                // one null check covers both cases.
                var terminal = ManagedTerminal as LORRIVEXVending6100;
                bool? vendingTerminalDisabled = null;
                if (terminal != null)
                {
                    // The terminal is asked on every read; the answer is not cached.
                    vendingTerminalDisabled = terminal.IsVendingTerminalDisabled();
                }
                return vendingTerminalDisabled;
            }
        }

        /// <summary>
        /// The constructor does no lookup, so a section can be created before its terminal exists.
        /// </summary>
        public FunlinePropertiesSection(IDeviceInformation deviceInformation)
        {
            _deviceInformation = deviceInformation;
        }
    }
}

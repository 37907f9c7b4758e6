/*
 * Holds per-device writer settings as plain values that callers read and write freely. The
 * constructor only stores the device information, and nothing in this class reads it back or sends
 * any setting to a device. ReadWriteTimeout starts at 1000; every other setting starts at its
 * type's default until assigned.
 */
using LORRIVEX.Comms.Devices.NetWriter;
using LORRIVEX.Comms.Devices.CardReader;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms;

namespace LORRIVEX.Comms.AccessEngine
{
    public class NetWriterPropertiesSection : INetWriterPropertiesSection
    {
        /// <summary>
        /// Kept from construction; no member here exposes or uses it.
        /// </summary>
        private IDeviceInformation _deviceInformation;
        private string _authenticationPassword;
        /// <summary>
        /// Initial value used until a caller assigns ReadWriteTimeout.
        /// </summary>
        private uint _readWriteTimeout = 1000;

        public NetWriterPropertiesSection( IDeviceInformation deviceInformation )
        {
            _deviceInformation = deviceInformation;
        }
    
        /// <summary>
        /// Stored and returned without validation; null is accepted.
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

        /// <summary>
        /// Daylight punch settings: stored as given, and sent to the writer again when its
        /// connection recovers in time attendance mode.
        /// </summary>
        public NetWriterPunchType PunchType { get; set; }
        /// <summary>
        /// Held separately from AuthenticationPassword; this class does not link the two.
        /// </summary>
        public string Password { get; set; }
        public string Logo { get; set; }
        /// <summary>
        /// Logo, OSD and second OSD positions are separate column and row bytes, each 0 until
        /// assigned.
        /// </summary>
        public byte LogoColumn { get; set; }
        public byte LogoRow { get; set; }
        public bool DisableOSDPass { get; set; }
        public bool DisableAutoOSD { get; set; }
        public bool DisableInActivity { get; set; }
        public byte OSDHourFormat { get; set; }
        public string OSDText { get; set; }
        public byte OSDColumn { get; set; }
        public byte OSDRow { get; set; }
        public string SecondOSDText { get; set; }
        public byte SecondOSDColumn { get; set; }
        public byte SecondOSDRow { get; set; }
        public string PunchinOSDText { get; set; }
        public string PunchoutOSDText { get; set; }
        /// <summary>
        /// These three timeouts default to 0 when not assigned.
        /// </summary>
        public ushort TOFrameTimeout { get; set; }
        public ushort OfflineTimeout { get; set; }
        public ushort IdleTimeout { get; set; }
        public bool EnableSync { get; set; }

        
    }
}

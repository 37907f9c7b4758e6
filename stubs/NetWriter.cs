// Stand-in for the outside LORRIVEX net writer library (LORRIVEX.Comms.Devices.NetWriter and the
// G7 writer helpers, commands and responses); it is not that library and speaks no protocol.
// OpenDevice connects the writer's endpoint through TCP_Client; every command it receives while
// connected is recorded as one line in ReceivedCommands; reads answer from what the writes stored
// or from what a test, playing the device and the card in its field, puts there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DesfireEncryptionType = LORRIVEX.Comms.Devices.CardReadersHelper.DesfireEncryptionType;
using LORRIVEXSegments = LORRIVEX.Comms.Devices.CardReadersHelper.LORRIVEXSegments;
using LORRIVEX.Comms.Devices.G7.Commands.LorrivexWriterCommands.Response;
using LORRIVEX.Comms.Devices.G7.Helpers.LorrivexWriter_Helpers;
using LORRIVEX.Comms.TCPIP;

namespace LORRIVEX.Comms.Devices.CardReadersHelper
{
    // The tree names no values of these two enums; they are passed through and recorded.
    public enum LORRIVEXSegments
    {
    }

    public enum DesfireEncryptionType
    {
    }
}

namespace LORRIVEX.Comms.Devices.G7.Helpers
{
    public static class StringExtensions
    {
        public static byte[] ToBytesASCII(this string value)
        {
            return value == null ? null : System.Text.Encoding.ASCII.GetBytes(value);
        }
    }
}

namespace LORRIVEX.Comms.Devices.G7.Helpers.LorrivexWriter_Helpers
{
    // The tree names no colour; LEDs are kept per value given.
    public enum LedColorEnum
    {
    }

    public enum OutputAction
    {
        Led,
        Beep,
        Relay
    }

    public class CardDetectedEventArgs : EventArgs
    {
        public string SerialNumber { get; set; }

        public string CardType { get; set; }

        public object CardSectors { get; set; }
    }

    public class NetWriterLockerSegmentInfo
    {
    }

    public class NetWriterLockerInfo
    {
        public List<NetWriterLockerSegmentInfo> LockerSegments { get; set; }
    }

    public class NetWriterReaderConfiguration
    {
    }

    public class NetWriterCardInReaderData
    {
        public string DataCarrierUID { get; set; }

        public string RFIDStandard { get; set; }

        public string MifareCardType { get; set; }

        public bool Iso4Byte { get; set; }

        public bool? CertificateOk { get; set; }

        public List<NetWriterLockerSegmentInfo> LockerSegments { get; set; }
    }
}

namespace LORRIVEX.Comms.Devices.G7.Commands.LorrivexWriterCommands.Response
{
    public class TagInReaderResponse
    {
        public string DataCarrierUID { get; set; }

        public string RFIDStandard { get; set; }

        public string MifareCardType { get; set; }

        public bool Iso4Byte { get; set; }
    }

    public class TransparentModeTagInReaderResponse
    {
        public string DataCarrierUID { get; set; }
    }
}

namespace LORRIVEX.Comms.Devices.NetWriter
{
    public enum NetWriterMode
    {
        Standard,
        ValueAdd,
        TimeAttendance
    }

    public enum NetWriterPunchType
    {
        None,
        ManualDaylightPunch,
        AutomaticDaylightPunch
    }

    public class CardSectorsNetWriter
    {
    }

    public class LORRIVEXNetWriterDeviceInfo
    {
    }

    public interface IWriterDevice
    {
        bool OpenDevice();

        bool CloseDevice();

        bool ResetDevice();

        string GetCardUniqueNumber();
    }

    public interface INetWriter
    {
        string UniqueId { get; }

        NetWriterMode Mode { get; }

        event EventHandler<CardDetectedEventArgs> CardDetected;

        event EventHandler CardLost;

        bool OpenDevice();

        void OpenDeviceWithReconnect();

        bool CloseDevice();

        NetWriterLockerInfo ReadLockerInfo();

        bool WriteLockerInfo(List<NetWriterLockerSegmentInfo> lockerSegments);

        LORRIVEXNetWriterDeviceInfo GetDeviceInfo();

        bool SetLEDOn(LedColorEnum color, uint duration);

        bool SetLEDOff(LedColorEnum color);

        bool SetBeepOn(uint duration);

        bool SetBeepOff();

        bool SetRelayOn(uint duration);

        bool SetRelayOff();

        bool GetOutputState(OutputAction outputAction);

        void SetTemporaryKeys(byte keyNumber, string keyToSet, string pelnorexSiteKey, string pelnorexKeySet);

        void SetDateAndTime();

        void SetCurrentReaderConfiguration(NetWriterReaderConfiguration readerConfiguration);

        NetWriterReaderConfiguration GetCurrentReaderConfiguration();

        bool GetOptoStatus();

        byte[] ReadRawDataFromMifareClassicCard(LORRIVEXSegments segment, uint blockNumber, uint? keyNumber, string keyId);

        byte[] ReadCustomDataFromMifareClassic(uint sector, uint blockNumber, uint? keyNumber, string keyId);

        void WriteRawDataMifareClassic(LORRIVEXSegments segment, uint blockNumber, uint? keyNumber, string keyId, byte[] data);

        void WriteCustomDataMifareClassic(uint sector, uint blockNumber, uint? keyNumber, string keyId, byte[] data);

        byte[] ReadRawDataFromMifareDesfireCard(string applicationId, byte fileNumber, byte keyNumber, byte readKeyId,
            DesfireEncryptionType encryptionType, ushort position, ushort length);

        void WriteRawDataMifareDesfire(string applicationId, byte fileNumber, byte keyNumber, byte writeKeyId,
            DesfireEncryptionType encryptionType, ushort position, byte[] data);

        TagInReaderResponse GetTagInReader();

        void StartTransparentMode();

        void StopTransparentMode();

        void SetHFState(bool hfState);

        TransparentModeTagInReaderResponse TransparentModeTagInReader();

        void TransparentModeSelectTag(string dataCarrierUID);

        string TransparentModeSendReceive(string data, uint? timeout);

        void Initialize(bool restoreFactorySettings, bool reloadConfigurationFromMemory, bool enableAutomaticReadOfCardData);

        void SetManualDaylightPunchSettings(ushort timeout, byte[] password);

        void SetAutomaticDaylightPunchSettings(byte[] password, byte[] logo, byte logoColumn, byte logoRow,
            bool disableOSDPass, bool disableAutoOSD, bool disableInActivity, byte osdHourFormat,
            string osdText, byte osdColumn, byte osdRow, string secondOSDText, byte secondOSDColumn, byte secondOSDRow,
            string punchinOSDText, string punchoutOSDText, ushort toFrameTimeout, ushort offlineTimeout,
            ushort idleTimeout, bool enableSync);
    }

    /// <summary>
    /// Commands need an open connection: a bool command returns false and a void command or a read
    /// throws InvalidOperationException while the writer is not connected. Durations are recorded;
    /// an output stays on until its Off command.
    /// </summary>
    public class LORRIVEXNetWriter : INetWriter, IWriterDevice
    {
        private readonly TCP_Client _client;
        private readonly HashSet<LedColorEnum> _ledsOn = new HashSet<LedColorEnum>();
        private readonly Dictionary<string, byte[]> _classicBlocks = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, byte[]> _desfireFiles = new Dictionary<string, byte[]>();
        private bool _beepOn;
        private bool _relayOn;
        private bool _transparentModeStarted;
        private List<NetWriterLockerSegmentInfo> _lockerSegments;
        private NetWriterReaderConfiguration _readerConfiguration;

        public EventHandler<CardDetectedEventArgs> CardDetected;
        public EventHandler CardLost;
        public EventHandler ConnectionLost;
        public EventHandler ConnectionRecovered;

        public LORRIVEXNetWriter(string remoteLocation, uint port, string password, uint readWriteTimeout, uint connectionTimeout)
        {
            _client = new TCP_Client(remoteLocation, (int)port);
            _client.OpenTimeout = (int)connectionTimeout;
            ReceivedCommands = new List<string>();
            TransparentModeReplies = new Dictionary<string, string>();
        }

        event EventHandler<CardDetectedEventArgs> INetWriter.CardDetected
        {
            add { CardDetected += value; }
            remove { CardDetected -= value; }
        }

        event EventHandler INetWriter.CardLost
        {
            add { CardLost += value; }
            remove { CardLost -= value; }
        }

        public string UniqueId { get; set; }

        public bool ReconnectLoopStarted { get; private set; }

        public List<string> ReceivedCommands { get; private set; }

        // Set by a test playing the device.
        public NetWriterMode Mode { get; set; }

        public LORRIVEXNetWriterDeviceInfo DeviceInfo { get; set; }

        public bool OptoStatus { get; set; }

        // The card in the field, set by a test; null while no card is there.
        public TagInReaderResponse CardInField { get; set; }

        // The card's answer to each transparent-mode request, set by a test.
        public Dictionary<string, string> TransparentModeReplies { get; private set; }

        public bool OpenDevice()
        {
            return _client.Open();
        }

        public void OpenDeviceWithReconnect()
        {
            // Tries once; the flag tells that the caller asked for the reconnect loop.
            ReconnectLoopStarted = true;
            _client.Open();
        }

        public bool CloseDevice()
        {
            ReconnectLoopStarted = false;
            _client.Close();
            return !_client.IsOpen;
        }

        public bool ResetDevice()
        {
            return Receive("ResetDevice");
        }

        public string GetCardUniqueNumber()
        {
            Require("GetCardUniqueNumber");
            return CardInField == null ? null : CardInField.DataCarrierUID;
        }

        public NetWriterLockerInfo ReadLockerInfo()
        {
            Require("ReadLockerInfo");
            return new NetWriterLockerInfo { LockerSegments = _lockerSegments == null ? null : _lockerSegments.ToList() };
        }

        public bool WriteLockerInfo(List<NetWriterLockerSegmentInfo> lockerSegments)
        {
            if (!Receive("WriteLockerInfo", lockerSegments))
            {
                return false;
            }

            _lockerSegments = lockerSegments == null ? null : lockerSegments.ToList();
            return true;
        }

        public LORRIVEXNetWriterDeviceInfo GetDeviceInfo()
        {
            Require("GetDeviceInfo");
            return DeviceInfo;
        }

        public bool SetLEDOn(LedColorEnum color, uint duration)
        {
            if (!Receive("SetLEDOn", color, duration))
            {
                return false;
            }

            _ledsOn.Add(color);
            return true;
        }

        public bool SetLEDOff(LedColorEnum color)
        {
            if (!Receive("SetLEDOff", color))
            {
                return false;
            }

            _ledsOn.Remove(color);
            return true;
        }

        public bool SetBeepOn(uint duration)
        {
            return SetOutput(ref _beepOn, true, "SetBeepOn", duration);
        }

        public bool SetBeepOff()
        {
            return SetOutput(ref _beepOn, false, "SetBeepOff");
        }

        public bool SetRelayOn(uint duration)
        {
            return SetOutput(ref _relayOn, true, "SetRelayOn", duration);
        }

        public bool SetRelayOff()
        {
            return SetOutput(ref _relayOn, false, "SetRelayOff");
        }

        public bool GetOutputState(OutputAction outputAction)
        {
            if (!Receive("GetOutputState", outputAction))
            {
                return false;
            }

            switch (outputAction)
            {
                case OutputAction.Led:
                    return _ledsOn.Count > 0;
                case OutputAction.Beep:
                    return _beepOn;
                case OutputAction.Relay:
                    return _relayOn;
            }

            return false;
        }

        public void SetTemporaryKeys(byte keyNumber, string keyToSet, string pelnorexSiteKey, string pelnorexKeySet)
        {
            Require("SetTemporaryKeys", keyNumber, keyToSet, pelnorexSiteKey, pelnorexKeySet);
        }

        public void SetDateAndTime()
        {
            Require("SetDateAndTime");
        }

        public void SetCurrentReaderConfiguration(NetWriterReaderConfiguration readerConfiguration)
        {
            Require("SetCurrentReaderConfiguration");
            _readerConfiguration = readerConfiguration;
        }

        public NetWriterReaderConfiguration GetCurrentReaderConfiguration()
        {
            Require("GetCurrentReaderConfiguration");
            return _readerConfiguration;
        }

        public bool GetOptoStatus()
        {
            return Receive("GetOptoStatus") && OptoStatus;
        }

        public byte[] ReadRawDataFromMifareClassicCard(LORRIVEXSegments segment, uint blockNumber, uint? keyNumber, string keyId)
        {
            Require("ReadRawDataFromMifareClassicCard", segment, blockNumber, keyNumber, keyId);
            return Copy(Lookup(_classicBlocks, "segment " + segment + " block " + blockNumber));
        }

        public byte[] ReadCustomDataFromMifareClassic(uint sector, uint blockNumber, uint? keyNumber, string keyId)
        {
            Require("ReadCustomDataFromMifareClassic", sector, blockNumber, keyNumber, keyId);
            return Copy(Lookup(_classicBlocks, "sector " + sector + " block " + blockNumber));
        }

        public void WriteRawDataMifareClassic(LORRIVEXSegments segment, uint blockNumber, uint? keyNumber, string keyId, byte[] data)
        {
            Require("WriteRawDataMifareClassic", segment, blockNumber, keyNumber, keyId, data);
            _classicBlocks["segment " + segment + " block " + blockNumber] = Copy(data);
        }

        public void WriteCustomDataMifareClassic(uint sector, uint blockNumber, uint? keyNumber, string keyId, byte[] data)
        {
            Require("WriteCustomDataMifareClassic", sector, blockNumber, keyNumber, keyId, data);
            _classicBlocks["sector " + sector + " block " + blockNumber] = Copy(data);
        }

        public byte[] ReadRawDataFromMifareDesfireCard(string applicationId, byte fileNumber, byte keyNumber, byte readKeyId,
            DesfireEncryptionType encryptionType, ushort position, ushort length)
        {
            Require("ReadRawDataFromMifareDesfireCard", applicationId, fileNumber, keyNumber, readKeyId, encryptionType, position, length);
            byte[] file = Lookup(_desfireFiles, applicationId + " " + fileNumber);
            if (file == null)
            {
                return null;
            }

            int count = Math.Max(0, Math.Min(length, file.Length - position));
            byte[] result = new byte[count];
            Array.Copy(file, Math.Min(position, file.Length), result, 0, count);
            return result;
        }

        public void WriteRawDataMifareDesfire(string applicationId, byte fileNumber, byte keyNumber, byte writeKeyId,
            DesfireEncryptionType encryptionType, ushort position, byte[] data)
        {
            Require("WriteRawDataMifareDesfire", applicationId, fileNumber, keyNumber, writeKeyId, encryptionType, position, data);
            string key = applicationId + " " + fileNumber;
            byte[] file = Lookup(_desfireFiles, key) ?? new byte[0];
            data = data ?? new byte[0];
            if (file.Length < position + data.Length)
            {
                Array.Resize(ref file, position + data.Length);
            }

            Array.Copy(data, 0, file, position, data.Length);
            _desfireFiles[key] = file;
        }

        public TagInReaderResponse GetTagInReader()
        {
            Require("GetTagInReader");
            return CardInField;
        }

        public void StartTransparentMode()
        {
            Require("StartTransparentMode");
            _transparentModeStarted = true;
        }

        public void StopTransparentMode()
        {
            Require("StopTransparentMode");
            _transparentModeStarted = false;
        }

        public void SetHFState(bool hfState)
        {
            Require("SetHFState", hfState);
        }

        // The two transparent-mode queries below answer null outside transparent mode.
        public TransparentModeTagInReaderResponse TransparentModeTagInReader()
        {
            Require("TransparentModeTagInReader");
            if (!_transparentModeStarted || CardInField == null)
            {
                return null;
            }

            return new TransparentModeTagInReaderResponse { DataCarrierUID = CardInField.DataCarrierUID };
        }

        public void TransparentModeSelectTag(string dataCarrierUID)
        {
            Require("TransparentModeSelectTag", dataCarrierUID);
        }

        public string TransparentModeSendReceive(string data, uint? timeout)
        {
            Require("TransparentModeSendReceive", data, timeout);
            if (!_transparentModeStarted || data == null)
            {
                return null;
            }

            return Lookup(TransparentModeReplies, data);
        }

        public void Initialize(bool restoreFactorySettings, bool reloadConfigurationFromMemory, bool enableAutomaticReadOfCardData)
        {
            Require("Initialize", restoreFactorySettings, reloadConfigurationFromMemory, enableAutomaticReadOfCardData);
            if (restoreFactorySettings)
            {
                _readerConfiguration = null;
            }
        }

        public void SetManualDaylightPunchSettings(ushort timeout, byte[] password)
        {
            Require("SetManualDaylightPunchSettings", timeout, password);
        }

        public void SetAutomaticDaylightPunchSettings(byte[] password, byte[] logo, byte logoColumn, byte logoRow,
            bool disableOSDPass, bool disableAutoOSD, bool disableInActivity, byte osdHourFormat,
            string osdText, byte osdColumn, byte osdRow, string secondOSDText, byte secondOSDColumn, byte secondOSDRow,
            string punchinOSDText, string punchoutOSDText, ushort toFrameTimeout, ushort offlineTimeout,
            ushort idleTimeout, bool enableSync)
        {
            Require("SetAutomaticDaylightPunchSettings", password, logo, logoColumn, logoRow, disableOSDPass, disableAutoOSD,
                disableInActivity, osdHourFormat, osdText, osdColumn, osdRow, secondOSDText, secondOSDColumn, secondOSDRow,
                punchinOSDText, punchoutOSDText, toFrameTimeout, offlineTimeout, idleTimeout, enableSync);
        }

        private bool SetOutput(ref bool output, bool on, string name, params object[] args)
        {
            if (!Receive(name, args))
            {
                return false;
            }

            output = on;
            return true;
        }

        private void Require(string name, params object[] args)
        {
            if (!Receive(name, args))
            {
                throw new InvalidOperationException("The net writer is not connected.");
            }
        }

        private bool Receive(string name, params object[] args)
        {
            if (!_client.IsOpen)
            {
                return false;
            }

            lock (ReceivedCommands)
            {
                ReceivedCommands.Add(string.Join(" ", new[] { name }.Concat(args.Select(Format))));
            }

            return true;
        }

        private static string Format(object value)
        {
            if (value == null)
            {
                return "null";
            }

            if (value is byte[])
            {
                return Convert.ToHexString((byte[])value);
            }

            if (value is ICollection)
            {
                return ((ICollection)value).Count.ToString();
            }

            return value.ToString();
        }

        private static T Lookup<T>(Dictionary<string, T> values, string key) where T : class
        {
            T value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        private static byte[] Copy(byte[] data)
        {
            return data == null ? null : (byte[])data.Clone();
        }
    }
}

/*
 * Declares the command contracts for net writers, GATIO055 controllers and mobile devices, and
 * each command names its target by an IDeviceInformation descriptor. The net writer contract
 * covers locker data, LED, beeper and relay outputs, Mifare Classic and DESFire card access, a
 * transparent pass-through mode and device setup. The GATIO055 contract covers start, stop and
 * relays, and the mobile one is empty.
 */
using System.Collections.Generic;
using LORRIVEX.Comms.Devices.CardReadersHelper;
using LORRIVEX.Comms.Devices.G7.Commands.LorrivexWriterCommands.Response;
using LORRIVEX.Comms.Devices.G7.Helpers.LorrivexWriter_Helpers;
using LORRIVEX.Comms.Devices.G7.Helpers.NetLock_Helpers;
using LORRIVEX.Comms.Devices.NetWriter;

namespace LORRIVEX.Comms.AccessEngine.Data
{
    /// <summary>
    /// Implemented by NetWriterCommandsSection: commands for the net writer of the given device.
    /// </summary>
    public interface INetWriterCommandsSection
    {
        NetWriterLockerInfo ReadLockerInfo(IDeviceInformation device);

        bool WriteLockerInfo(IDeviceInformation device, List<NetWriterLockerSegmentInfo> lockerSegments);

        bool ResetDevice(IDeviceInformation device);

        LORRIVEXNetWriterDeviceInfo GetDeviceInfo(IDeviceInformation device);

        string GetCardUniqueNumber(IDeviceInformation device);

        /// <summary>
        /// LED, beep and relay each pair a timed On, with the duration as a uint, with an Off that
        /// takes no duration.
        /// </summary>
        bool SetLEDOn(IDeviceInformation device, LedColorEnum color, uint duration);

        bool SetLEDOff(IDeviceInformation device, LedColorEnum color);

        bool SetBeepOn(IDeviceInformation device, uint duration);

        bool SetBeepOff(IDeviceInformation device);

        bool SetRelayOn(IDeviceInformation device, uint duration);

        bool SetRelayOff(IDeviceInformation device);

        bool GetOutputState(IDeviceInformation device, OutputAction outputAction);

        /// <summary>
        /// Optional startReconnectLoop defaults to false; StartDevice on GATIO055 has the same
        /// shape.
        /// </summary>
        bool OpenDevice(IDeviceInformation device, bool startReconnectLoop = false);

        bool CloseDevice(IDeviceInformation device);

        void SetTemporaryKeys(IDeviceInformation device, byte keyNumber, string keyToSet, string pelnorexSiteKey, string pelnorexKeySet);

        /// <summary>
        /// Unlike the funline SetDateAndTime used by the example program, this one takes no time
        /// value.
        /// </summary>
        void SetDateAndTime(IDeviceInformation device);

        void SetCurrentReaderConfiguration(IDeviceInformation device, NetWriterReaderConfiguration readerConfiguration);

        NetWriterReaderConfiguration GetCurrentReaderConfiguration(IDeviceInformation device);

        bool GetOptoStatus(IDeviceInformation device);

        /// <summary>
        /// Classic reads and writes come in two forms, by LORRIVEXSegments segment or by a raw
        /// sector number, each with a block number, an optional key number and a key id.
        /// </summary>
        byte[] ReadRawDataFromMifareClassicCard(IDeviceInformation device, LORRIVEXSegments segment,
            uint blockNumber, uint? keyNumber, string keyId);

        byte[] ReadCustomDataFromMifareClassicCard(IDeviceInformation device, uint sector,
            uint blockNumber, uint? keyNumber, string keyId);

        void WriteRawDataMifareClassic(IDeviceInformation device, LORRIVEXSegments segment,
            uint blockNumber, uint? keyNumber, string keyId, byte[] data);

        void WriteCustomDataMifareClassic(IDeviceInformation device, uint sector,
            uint blockNumber, uint? keyNumber, string keyId, byte[] data);

        /// <summary>
        /// DESFire access addresses an application by string id and a file by byte number; position
        /// and length are ushort, so one read covers at most 65535 bytes.
        /// </summary>
        byte[] ReadRawDataFromMifareDesfireCard(IDeviceInformation device, string applicationId,
            byte fileNumber, byte keyNumber, byte readKeyId, DesfireEncryptionType encryptionType, ushort position, ushort length);

        /// <summary>
        /// The write takes its length from the data array rather than from a separate argument.
        /// </summary>
        void WriteRawDataMifareDesfire(IDeviceInformation device, string applicationId,
            byte fileNumber, byte keyNumber, byte writeKeyId, DesfireEncryptionType encryptionType, ushort position, byte[] data);

        NetWriterCardInReaderData GetTagInReader(IDeviceInformation device);

        void StartTransparentMode(IDeviceInformation device);

        void StopTransparentMode(IDeviceInformation device);

        void SetHFState(IDeviceInformation device, bool hfState);

        TransparentModeTagInReaderResponse TransparentModeTagInReader(IDeviceInformation device);

        void TransparentModeSelectTag(IDeviceInformation device, string dataCarrierUID);

        string TransparentModeSendReceive(IDeviceInformation device, string data, uint? timeout);

        void Initialize(IDeviceInformation device, bool restoreFactorySettings, bool reloadConfigurationFromMemory, bool enableAutomaticReadOfCardData);
    }

    /// <summary>
    /// Implemented by the internal GATIO055CommandsSection: start, stop and relays of a GATIO055
    /// controller.
    /// </summary>
    public interface IGATIO055CommandsSection
    {
        bool StartDevice(IDeviceInformation device, bool startReconnectLoop = false);

        bool StopDevice(IDeviceInformation device);

        List<NetLockControllerRelayState> GetRelayStates(IDeviceInformation device);

        /// <summary>
        /// relayNumber is a byte and pulseInSeconds a ushort, so a pulse can last at most 65535
        /// seconds, about 18 hours.
        /// </summary>
        bool SetRelayState(IDeviceInformation device, byte relayNumber, bool isActive, ushort pulseInSeconds);
    }

    /// <summary>
    /// Mobile devices take no commands.
    /// </summary>
    public interface IMobileCommandsSection
    {
    }
}

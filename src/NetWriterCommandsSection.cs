/*
 * Exposes a set of per-device writer commands by resolving each IDeviceInformation to its
 * INetWriter terminal through AccessEngine.Instance and forwarding the call with its arguments
 * unchanged. Every public method takes a lock on this section instance first, so calls through one
 * section run one at a time, even when they target different devices. GetTerminalByDevice is the
 * single lookup and throws ArgumentException for a device the engine does not manage. OpenDevice
 * is the one method that catches and logs failures instead of letting them propagate.
 * GetTagInReader is the one method that reshapes the terminal's response into a separate result
 * object.
 */
using System;
using System.Collections.Generic;
using LORRIVEX.Comms.Devices.NetWriter;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Logging;
using LORRIVEX.Comms.Devices.CardReader;
using LORRIVEX.Comms.Devices.G7.Helpers.LorrivexWriter_Helpers;
using LORRIVEX.Comms.Devices.G7.Commands.LorrivexWriterCommands;
using LORRIVEX.Comms.Devices.G7.Commands.LorrivexWriterCommands.Response;
using LORRIVEX.Comms.Devices.G7.Helpers;
using LORRIVEX.Comms.Devices.CardReadersHelper;

namespace LORRIVEX.Comms.AccessEngine
{
    public class NetWriterCommandsSection : INetWriterCommandsSection
    {
        /// <summary>
        /// Returns whatever the terminal reports for its locker data, under the section-wide lock.
        /// </summary>
        public NetWriterLockerInfo ReadLockerInfo(IDeviceInformation device)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).ReadLockerInfo();
            }
        }

        /// <summary>
        /// The boolean result comes straight from the terminal; this layer adds no check of the
        /// segment list.
        /// </summary>
        public bool WriteLockerInfo(IDeviceInformation device, List<NetWriterLockerSegmentInfo> lockerSegments)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).WriteLockerInfo(lockerSegments);
            }
        }

        public bool ResetDevice(IDeviceInformation device)
        {
            lock (this) {
                // The terminal is cast to IWriterDevice for reset, so a terminal that lacks that
                // interface raises InvalidCastException here.
                return ((IWriterDevice)this.GetTerminalByDevice(device)).ResetDevice();
            }
        }

        public LORRIVEXNetWriterDeviceInfo GetDeviceInfo(IDeviceInformation device)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).GetDeviceInfo();
            }
        }

        /// <summary>
        /// Uses the IWriterDevice view of the terminal, like ResetDevice, OpenDevice and
        /// CloseDevice.
        /// </summary>
        public string GetCardUniqueNumber(IDeviceInformation device)
        {
            lock (this) {
                return ((IWriterDevice)this.GetTerminalByDevice(device)).GetCardUniqueNumber();
            }
        }

        /// <summary>
        /// The color and duration are passed through as given, with no range check in this layer.
        /// </summary>
        public bool SetLEDOn(IDeviceInformation device, LedColorEnum color, uint duration)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).SetLEDOn(color, duration);
            }
        }

        public bool SetLEDOff(IDeviceInformation device, LedColorEnum color)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).SetLEDOff(color);
            }
        }

        public bool SetBeepOn(IDeviceInformation device, uint duration)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).SetBeepOn(duration);
            }
        }

        public bool SetBeepOff(IDeviceInformation device)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).SetBeepOff();
            }
        }

        public bool SetRelayOn(IDeviceInformation device, uint duration)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).SetRelayOn(duration);
            }
        }

        public bool SetRelayOff(IDeviceInformation device)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).SetRelayOff();
            }
        }

        /// <summary>
        /// Reports the state of the output selected by outputAction, as read by the terminal.
        /// </summary>
        public bool GetOutputState(IDeviceInformation device, OutputAction outputAction)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).GetOutputState(outputAction);
            }
        }

        /// <summary>
        /// Opens either directly or by starting the terminal's reconnect loop, and returns false
        /// instead of throwing when anything fails.
        /// </summary>
        public bool OpenDevice(IDeviceInformation device, bool startReconnectLoop = false)
        {
            bool result = false;
            lock (this) {
                try {
                    INetWriter netWriter = this.GetTerminalByDevice(device);
                    // With startReconnectLoop set, the device is marked started as soon as the
                    // loop is begun and result stays false, so the return value reflects only a
                    // direct open.
                    if (startReconnectLoop) {
                        netWriter.OpenDeviceWithReconnect();
                        (device as DeviceInformation).WasDeviceStarted = true;
                    }
                    else {
                        // WasDeviceStarted is set only when the direct open reports success.
                        result = ((IWriterDevice)netWriter).OpenDevice();

                        if (result) {
                            (device as DeviceInformation).WasDeviceStarted = true;
                        }
                    }
                }
                catch (Exception ex) {
                    // Guards the log message against a null device so that logging the original
                    // failure does not itself throw.
                    string uniqueDeviceId = (device != null ? device.UniqueId : "Unspecified");
                    ApplicationLogger.LogError("Could not open device: " + uniqueDeviceId, ex);
                }
            }
            return result;
        }

        public bool CloseDevice(IDeviceInformation device)
        {
            lock (this) {
                return ((IWriterDevice)this.GetTerminalByDevice(device)).CloseDevice();
            }
        }

        /// <summary>
        /// Key number and key strings are forwarded unchanged to the terminal.
        /// </summary>
        public void SetTemporaryKeys(IDeviceInformation device, byte keyNumber, string keyToSet, string pelnorexSiteKey, string pelnorexKeySet)
        {
            lock (this) {
                this.GetTerminalByDevice(device).SetTemporaryKeys(keyNumber, keyToSet, pelnorexSiteKey, pelnorexKeySet);
            }
        }

        public void SetDateAndTime(IDeviceInformation device)
        {
            lock (this) {
                this.GetTerminalByDevice(device).SetDateAndTime();
            }
        }

        public void SetCurrentReaderConfiguration(IDeviceInformation device, NetWriterReaderConfiguration readerConfiguration)
        {
            lock (this) {
                this.GetTerminalByDevice(device).SetCurrentReaderConfiguration(readerConfiguration);
            }
        }

        public NetWriterReaderConfiguration GetCurrentReaderConfiguration(IDeviceInformation device)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).GetCurrentReaderConfiguration();
            }
        }

        public bool GetOptoStatus(IDeviceInformation device)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).GetOptoStatus();
            }
        }

        /// <summary>
        /// Raw reads address a block within a named segment, whereas
        /// ReadCustomDataFromMifareClassicCard addresses a numeric sector; both pass an optional
        /// key number and a key id.
        /// </summary>
        public byte[] ReadRawDataFromMifareClassicCard(IDeviceInformation device, LORRIVEXSegments segment,
            uint blockNumber, uint? keyNumber, string keyId)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).ReadRawDataFromMifareClassicCard(segment, blockNumber, keyNumber, keyId);
            }
        }

        public byte[] ReadCustomDataFromMifareClassicCard(IDeviceInformation device, uint sector,
            uint blockNumber, uint? keyNumber, string keyId)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).ReadCustomDataFromMifareClassic(sector, blockNumber, keyNumber, keyId);
            }
        }

        public void WriteRawDataMifareClassic(IDeviceInformation device, LORRIVEXSegments segment,
            uint blockNumber, uint? keyNumber, string keyId, byte[] data)
        {
            lock (this) {
                this.GetTerminalByDevice(device).WriteRawDataMifareClassic(segment, blockNumber, keyNumber, keyId, data);
            }
        }

        /// <summary>
        /// Mirrors the custom read: the data array is handed to the terminal as is, with the sector
        /// and block numbers unchecked here.
        /// </summary>
        public void WriteCustomDataMifareClassic(IDeviceInformation device, uint sector,
            uint blockNumber, uint? keyNumber, string keyId, byte[] data)
        {
            lock (this) {
                this.GetTerminalByDevice(device).WriteCustomDataMifareClassic(sector, blockNumber, keyNumber, keyId, data);
            }
        }

        /// <summary>
        /// Reads length bytes starting at position from the given file of the Desfire application,
        /// using the given key and encryption type.
        /// </summary>
        public byte[] ReadRawDataFromMifareDesfireCard(IDeviceInformation device, string applicationId,
            byte fileNumber, byte keyNumber, byte readKeyId, DesfireEncryptionType encryptionType, ushort position, ushort length)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).ReadRawDataFromMifareDesfireCard(applicationId, fileNumber,
                    keyNumber, readKeyId, encryptionType, position, length);
            }
        }

        public void WriteRawDataMifareDesfire(IDeviceInformation device, string applicationId,
            byte fileNumber, byte keyNumber, byte writeKeyId, DesfireEncryptionType encryptionType, ushort position, byte[] data)
        {
            lock (this) {
                this.GetTerminalByDevice(device).WriteRawDataMifareDesfire(applicationId, fileNumber,
                    keyNumber, writeKeyId, encryptionType, position, data);
            }
        }

        /// <summary>
        /// Copies the identifying fields of the tag response into a NetWriterCardInReaderData
        /// object, leaving CertificateOk and LockerSegments null.
        /// </summary>
        public NetWriterCardInReaderData GetTagInReader(IDeviceInformation device)
        {
            lock (this) {
                TagInReaderResponse response = this.GetTerminalByDevice(device).GetTagInReader();
                NetWriterCardInReaderData result = new NetWriterCardInReaderData();

                // When the terminal returns null, the caller still receives a non-null object with
                // all fields left at their defaults, rather than null.
                if (response != null) {
                    result.DataCarrierUID = response.DataCarrierUID;
                    result.RFIDStandard = response.RFIDStandard;
                    result.MifareCardType = response.MifareCardType;
                    result.Iso4Byte = response.Iso4Byte;
                    result.CertificateOk = null;
                    result.LockerSegments = null;
                }
                return result;
            }
        }

        /// <summary>
        /// Transparent-mode start and stop are plain forwards; any required ordering with the other
        /// transparent-mode calls is up to the terminal.
        /// </summary>
        public void StartTransparentMode(IDeviceInformation device)
        {
            lock (this) {
                this.GetTerminalByDevice(device).StartTransparentMode();
            }
        }

        public void StopTransparentMode(IDeviceInformation device)
        {
            lock (this) {
                this.GetTerminalByDevice(device).StopTransparentMode();
            }
        }

        public void SetHFState(IDeviceInformation device, bool hfState)
        {
            lock (this) {
                this.GetTerminalByDevice(device).SetHFState(hfState);
            }
        }

        public TransparentModeTagInReaderResponse TransparentModeTagInReader(IDeviceInformation device)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).TransparentModeTagInReader();
            }
        }

        public void TransparentModeSelectTag(IDeviceInformation device, string dataCarrierUID)
        {
            lock (this) {
                this.GetTerminalByDevice(device).TransparentModeSelectTag(dataCarrierUID);
            }
        }

        /// <summary>
        /// Sends the data string and returns the terminal's reply string; a null timeout is
        /// forwarded as null.
        /// </summary>
        public string TransparentModeSendReceive(IDeviceInformation device, string data, uint? timeout)
        {
            lock (this) {
                return this.GetTerminalByDevice(device).TransparentModeSendReceive(data, timeout);
            }
        }

        /// <summary>
        /// All three flags are forwarded to the terminal, which decides how they combine.
        /// </summary>
        public void Initialize(IDeviceInformation device, bool restoreFactorySettings, bool reloadConfigurationFromMemory, bool enableAutomaticReadOfCardData)
        {
            lock (this) {
                this.GetTerminalByDevice(device).Initialize(restoreFactorySettings, reloadConfigurationFromMemory, enableAutomaticReadOfCardData);
            }
        }

        /// <summary>
        /// Return the INetWriter device that corresponds to the given DeviceInformation object
        /// </summary>
        private INetWriter GetTerminalByDevice(IDeviceInformation device)
        {
            // The engine owns the device-to-terminal mapping; this section keeps no cache, so each
            // call sees the current mapping.
            INetWriter netWriter = AccessEngine.Instance.GetNetWriterTerminal(device);
            if (netWriter == null) {
                throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
            }
            return netWriter;
        }
    }
}

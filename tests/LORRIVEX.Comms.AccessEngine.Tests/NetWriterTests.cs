/*
 * Checks the engine's NetWriter command section and its event routing, using the LORRIVEXNetWriter
 * the engine builds for each device that AddWriter adds, with a per-test loopback listener as the
 * endpoint. Command tests open the device, call the section, and compare the writer's
 * ReceivedCommands log, in call order, with the expected text for each call. Event tests call the
 * writer's CardDetected, CardLost, ConnectionLost and ConnectionRecovered handlers directly and
 * use NSubstitute to check which adapter's event section was notified. Unlike the GATIO055
 * section, CloseDevice on a device that was never added throws instead of returning false.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using LORRIVEX.Comms.AccessEngine.Data;
using DesfireEncryptionType = LORRIVEX.Comms.Devices.CardReadersHelper.DesfireEncryptionType;
using LORRIVEXSegments = LORRIVEX.Comms.Devices.CardReadersHelper.LORRIVEXSegments;
using LORRIVEX.Comms.Devices.G7.Commands.LorrivexWriterCommands.Response;
using LORRIVEX.Comms.Devices.G7.Helpers.LorrivexWriter_Helpers;
using LORRIVEX.Comms.Devices.NetWriter;
using NSubstitute;
using Xunit;

namespace LORRIVEX.Comms.AccessEngine.Tests
{
    public class NetWriterTests : EngineTest
    {
        private readonly TcpListener _listener = Listen();

        private INetWriterCommandsSection Commands
        {
            get { return Engine.NetWriterCommandsSection; }
        }

        /// <summary>
        /// The owner is passed in so the event tests can tell which adapter owns the device and
        /// which one does not. A port of 0 means the shared listener.
        /// </summary>
        private IDeviceInformation AddWriter(IAccessEngineAdapter owner, int port = 0)
        {
            var device = Engine.CreateNetWriterDevice(ManagedDeviceType.ExternalwriterLORRIVEX, "owner", "127.0.0.1",
                (uint)(port == 0 ? PortOf(_listener) : port), "SN1");
            Assert.True(Engine.AddManagedDevice(IdOf(owner), device, Guid.NewGuid().ToString()));
            return device;
        }

        /// <summary>
        /// Used by the command tests, which need a device that is both added and open; it fails the
        /// test at once if the open fails.
        /// </summary>
        private IDeviceInformation OpenWriter()
        {
            var device = AddWriter(RegisterAdapter());
            Assert.True(Commands.OpenDevice(device));
            return device;
        }

        /// <summary>
        /// The cast throws if the engine holds a different terminal type for this device, which
        /// fails the test there.
        /// </summary>
        private LORRIVEXNetWriter WriterOf(IDeviceInformation device)
        {
            return (LORRIVEXNetWriter)Engine.GetNetWriterTerminal(device);
        }

        public override void Dispose()
        {
            base.Dispose();
            _listener.Stop();
        }

        [Fact]
        public void OpenResetInitializeAndCloseReachTheWriterBuiltFromItsSettings()
        {
            var device = AddWriter(RegisterAdapter());
            var writer = WriterOf(device);
            // DeviceInfo is set before the calls so that Assert.Same can show GetDeviceInfo hands
            // back the writer's own object.
            writer.DeviceInfo = new LORRIVEXNetWriterDeviceInfo();

            Assert.True(Commands.OpenDevice(device));
            Assert.True(Commands.ResetDevice(device));
            Commands.Initialize(device, true, false, true);
            Assert.Same(writer.DeviceInfo, Commands.GetDeviceInfo(device));

            // A UniqueId that matches the device's shows the writer was built from this device's
            // settings.
            Assert.Equal(new object[] { device.UniqueId, true }, new object[] { writer.UniqueId, device.WasDeviceStarted });
            // OpenDevice does not appear in the log; Initialize logs its three flags in the order
            // they were passed.
            Assert.Equal(new[] { "ResetDevice", "Initialize True False True", "GetDeviceInfo" }, writer.ReceivedCommands);
            Assert.True(Commands.CloseDevice(device));
            // Once the device is closed, commands that need an open device return false.
            Assert.False(Commands.ResetDevice(device));
        }

        [Fact]
        public void OpenWithTheReconnectLoopConnectsButReturnsFalse()
        {
            var device = AddWriter(RegisterAdapter());

            Assert.False(Commands.OpenDevice(device, true));

            var writer = WriterOf(device);
            // ResetDevice succeeding proves the device was opened, even though OpenDevice with the
            // reconnect flag returned false.
            Assert.Equal(new[] { true, true, true }, new[] { Commands.ResetDevice(device), device.WasDeviceStarted, writer.ReconnectLoopStarted });
        }

        [Fact]
        public void OpenDeviceReturnsFalseOnAnyError()
        {
            // Starting and then stopping a listener gives a port with nothing behind it, so the
            // open is refused. The second device is created but never added.
            var closed = Listen();
            int closedPort = PortOf(closed);
            closed.Stop();
            var unreachable = AddWriter(RegisterAdapter(), closedPort);
            var unknown = Engine.CreateNetWriterDevice(ManagedDeviceType.ExternalwriterLORRIVEX, "owner", "127.0.0.1", (uint)PortOf(_listener));

            Assert.False(Commands.OpenDevice(unreachable));
            Assert.False(Commands.OpenDevice(unknown));
            Assert.False(unreachable.WasDeviceStarted);
        }

        [Fact]
        public void ACommandForAnUnknownDeviceThrowsArgumentException()
        {
            AddWriter(RegisterAdapter());
            var unknown = Engine.CreateNetWriterDevice(ManagedDeviceType.ExternalwriterLORRIVEX, "owner", "127.0.0.1", (uint)PortOf(_listener));

            // The exception names the device parameter, which tells an unknown device apart from
            // other failures.
            Assert.Equal("device", Assert.Throws<ArgumentException>(() => Commands.CloseDevice(unknown)).ParamName);
        }

        [Fact]
        public void OutputCommandsSwitchTheWritersOutputsAndStatesAreReadBack()
        {
            var device = OpenWriter();
            var writer = WriterOf(device);
            // OptoStatus is preset so that GetOptoStatus further down has a true value to read
            // back.
            writer.OptoStatus = true;

            // The non-short-circuit & runs all three commands even when an earlier one returns
            // false, so every one of them lands in the log.
            Assert.True(Commands.SetLEDOn(device, (LedColorEnum)2, 500) & Commands.SetBeepOn(device, 300) & Commands.SetRelayOn(device, 1000));
            // The relay was switched on with a 1000 pulse just above, so the state read back is
            // true.
            Assert.True(Commands.GetOutputState(device, OutputAction.Relay));
            Assert.True(Commands.SetLEDOff(device, (LedColorEnum)2) & Commands.SetBeepOff(device) & Commands.SetRelayOff(device));
            Assert.True(Commands.GetOptoStatus(device));

            // Numeric arguments appear in the log as plain numbers: the colour cast from 2 shows
            // as "2", followed by its duration of 500.
            Assert.Equal(new[] { "SetLEDOn 2 500", "SetBeepOn 300", "SetRelayOn 1000", "GetOutputState Relay", "SetLEDOff 2", "SetBeepOff",
                "SetRelayOff", "GetOptoStatus" }, writer.ReceivedCommands);
        }

        [Fact]
        public void CardCommandsReachTheWriterAndTheTagInTheFieldIsReadBack()
        {
            var device = OpenWriter();
            var writer = WriterOf(device);
            // The card preset in the field supplies both the UID that GetCardUniqueNumber returns
            // and the tag that GetTagInReader returns.
            writer.CardInField = new TagInReaderResponse { DataCarrierUID = "04A1", RFIDStandard = "ISO14443A", MifareCardType = "1K", Iso4Byte = true };
            var segments = new List<NetWriterLockerSegmentInfo> { new NetWriterLockerSegmentInfo(), new NetWriterLockerSegmentInfo() };

            Assert.Equal("04A1", Commands.GetCardUniqueNumber(device));
            var tag = Commands.GetTagInReader(device);
            // CertificateOk and LockerSegments are expected to stay null because the preset tag
            // leaves them unset.
            Assert.Equal(new object[] { "04A1", "ISO14443A", "1K", true, null, null },
                new object[] { tag.DataCarrierUID, tag.RFIDStandard, tag.MifareCardType, tag.Iso4Byte, tag.CertificateOk, tag.LockerSegments });

            // Byte arrays are logged as two-digit hex per byte, so { 1, 2 } becomes "0102" and {
            // 9, 8, 7 } further down becomes "090807".
            Commands.WriteRawDataMifareClassic(device, (LORRIVEXSegments)1, 2, 3, "A", new byte[] { 1, 2 });
            // A null argument is logged as the word "null".
            Commands.WriteCustomDataMifareClassic(device, 4, 1, null, "B", new byte[] { 3 });
            Commands.WriteRawDataMifareDesfire(device, "F0", 1, 2, 3, (DesfireEncryptionType)1, 2, new byte[] { 9, 8, 7 });
            // WriteLockerInfo logs only how many segments it received, 2 here.
            Assert.True(Commands.WriteLockerInfo(device, segments));

            Commands.ReadRawDataFromMifareClassicCard(device, (LORRIVEXSegments)1, 2, 3, "A");
            Commands.ReadCustomDataFromMifareClassicCard(device, 4, 1, null, "B");
            Commands.ReadRawDataFromMifareDesfireCard(device, "F0", 1, 2, 4, (DesfireEncryptionType)1, 3, 2);
            Commands.ReadLockerInfo(device);
            // GetRange(2, 8) skips the two entries from GetCardUniqueNumber and GetTagInReader and
            // takes the eight read and write commands that follow. Note that the custom-data read
            // is logged without the word "Card".
            Assert.Equal(new[]
            {
                "WriteRawDataMifareClassic 1 2 3 A 0102",
                "WriteCustomDataMifareClassic 4 1 null B 03",
                "WriteRawDataMifareDesfire F0 1 2 3 1 2 090807",
                "WriteLockerInfo 2",
                "ReadRawDataFromMifareClassicCard 1 2 3 A",
                "ReadCustomDataFromMifareClassic 4 1 null B",
                "ReadRawDataFromMifareDesfireCard F0 1 2 4 1 3 2",
                "ReadLockerInfo"
            }, writer.ReceivedCommands.GetRange(2, 8));
        }

        [Fact]
        public void GetTagInReaderWithNoCardGivesAnEmptyResult()
        {
            var device = OpenWriter();

            // No card was preset in the field, so the writer has no tag to report.
            var tag = Commands.GetTagInReader(device);

            Assert.NotNull(tag);
            // The result is an empty response object rather than null: its UID is null.
            Assert.Null(tag.DataCarrierUID);
        }

        [Fact]
        public void TransparentModeSelectsTheTagInTheFieldAndExchangesData()
        {
            var device = OpenWriter();
            var writer = WriterOf(device);
            writer.CardInField = new TagInReaderResponse { DataCarrierUID = "04B2" };
            // The writer answers the APDU "00A4" with "9000"; this is the only exchange the test
            // performs.
            writer.TransparentModeReplies["00A4"] = "9000";

            Commands.StartTransparentMode(device);
            Commands.SetHFState(device, true);
            // The UID read in transparent mode is passed on to the select call, which is why
            // "04B2" appears in the log.
            var uid = Commands.TransparentModeTagInReader(device).DataCarrierUID;
            Commands.TransparentModeSelectTag(device, uid);
            Assert.Equal("9000", Commands.TransparentModeSendReceive(device, "00A4", null));
            Commands.StopTransparentMode(device);

            Assert.Equal(new[]
            {
                "StartTransparentMode", "SetHFState True", "TransparentModeTagInReader", "TransparentModeSelectTag 04B2",
                "TransparentModeSendReceive 00A4 null", "StopTransparentMode"
            }, writer.ReceivedCommands);
        }

        [Fact]
        public void KeysTimeAndReaderConfigurationReachTheWriter()
        {
            var device = OpenWriter();
            var writer = WriterOf(device);
            var configuration = new NetWriterReaderConfiguration();

            Commands.SetTemporaryKeys(device, 2, "KEY", "SITE", "SET");
            Commands.SetDateAndTime(device);
            Commands.SetCurrentReaderConfiguration(device, configuration);

            // The section returns the very configuration object that was set on it, not a copy.
            Assert.Same(configuration, Commands.GetCurrentReaderConfiguration(device));
            Assert.Equal(new[] { "SetTemporaryKeys 2 KEY SITE SET", "SetDateAndTime", "SetCurrentReaderConfiguration", "GetCurrentReaderConfiguration" },
                writer.ReceivedCommands);
        }

        [Fact]
        public void WriterEventsReachOnlyTheOwnersCardReaderSection()
        {
            var owner = RegisterAdapter();
            var other = RegisterAdapter();
            var device = AddWriter(owner);
            var writer = WriterOf(device);
            var sectors = new CardSectorsNetWriter();

            // The handlers are called directly with the writer as sender, as if the writer itself
            // had raised them.
            writer.CardDetected(writer, new CardDetectedEventArgs { SerialNumber = "S1", CardType = "T1", CardSectors = sectors });
            writer.CardLost(writer, EventArgs.Empty);
            writer.ConnectionLost(writer, EventArgs.Empty);
            writer.ConnectionRecovered(writer, EventArgs.Empty);

            owner.CardReaderEventSection.Received(1).CardDetectedNotification("S1", "T1", sectors, device);
            owner.CardReaderEventSection.Received(1).CardLostNotification(device);
            owner.CardReaderEventSection.Received(1).ConnectionLostNotification(device);
            owner.CardReaderEventSection.Received(1).ConnectionRecoveredNotification(device);
            // The second adapter does not own the device, so none of its section's members may
            // have been called.
            Assert.Empty(other.CardReaderEventSection.ReceivedCalls());
        }

        [Fact]
        public void NotifyAllReachesEveryAdapterEvenWhenOneThrows()
        {
            var owner = RegisterAdapter();
            var other = RegisterAdapter();
            // Casting to the concrete type lets the test switch the device to notify every
            // adapter, not just its owner.
            var device = (DeviceInformation)AddWriter(owner);
            device.SendNotificationsToAllAdapters = true;
            var failure = new InvalidOperationException("adapter failed");
            // The owner's handler throws, so the test can check that the failure neither stops
            // delivery to the other adapter nor gets lost.
            owner.CardReaderEventSection.When(x => x.CardLostNotification(device)).Do(x => { throw failure; });

            WriterOf(device).CardLost(WriterOf(device), EventArgs.Empty);

            other.CardReaderEventSection.Received(1).CardLostNotification(device);
            // The engine keeps the thrown exception as LastEventException instead of letting it
            // escape from the handler call.
            Assert.Same(failure, Engine.LastEventException);
        }

        [Fact]
        public void ReaderEventsFromASenderTheEngineDoesNotManageNotifyNobody()
        {
            var owner = RegisterAdapter();
            AddWriter(owner);
            // A standalone extension, with a plain object as sender that does not match any
            // managed writer.
            var extension = new AccessEngineNetWriterExtension();
            var stranger = new object();

            extension.NetWriterSection_CardDetected(stranger, new CardDetectedEventArgs());
            extension.NetWriterSection_CardLost(stranger, EventArgs.Empty);
            extension.NetWriterSection_ConnectionRecovered(stranger, EventArgs.Empty);

            // This checks the NetWriter event section, which is the one these extension handlers
            // would notify.
            Assert.Empty(owner.NetWriterEventSection.ReceivedCalls());
        }

        /// <summary>
        /// Only Standard mode is not reopened after recovery. Punch settings are resent only in
        /// TimeAttendance mode with a punch type other than None. The manual row logs "0 null",
        /// while the automatic row logs the settings values set below, ending with the three
        /// timeouts and the sync flag.
        /// </summary>
        [Theory]
        [InlineData(NetWriterMode.Standard, NetWriterPunchType.AutomaticDaylightPunch, false, null)]
        [InlineData(NetWriterMode.ValueAdd, NetWriterPunchType.AutomaticDaylightPunch, true, null)]
        [InlineData(NetWriterMode.TimeAttendance, NetWriterPunchType.None, true, null)]
        [InlineData(NetWriterMode.TimeAttendance, NetWriterPunchType.ManualDaylightPunch, true, "SetManualDaylightPunchSettings 0 null")]
        [InlineData(NetWriterMode.TimeAttendance, NetWriterPunchType.AutomaticDaylightPunch, true,
            "SetAutomaticDaylightPunchSettings 7077 4C4F474F 1 2 True False True 24 OSD 3 4 OSD2 5 6 IN OUT 100 200 300 True")]
        public void ConnectionRecoveredReopensByModeAndResendsThePunchSettings(NetWriterMode mode, NetWriterPunchType punchType, bool reopened, string command)
        {
            var owner = RegisterAdapter();
            var device = AddWriter(owner);
            var writer = WriterOf(device);
            writer.Mode = mode;
            // The settings live on the device's property section, not on the writer, so the writer
            // has to read them from there when the connection recovers.
            var settings = device.NetWriterPropertiesSection;
            settings.PunchType = punchType;
            settings.Password = "pw";
            settings.Logo = "LOGO";
            settings.LogoColumn = 1;
            settings.LogoRow = 2;
            settings.DisableOSDPass = true;
            settings.DisableInActivity = true;
            settings.OSDHourFormat = 24;
            settings.OSDText = "OSD";
            settings.OSDColumn = 3;
            settings.OSDRow = 4;
            settings.SecondOSDText = "OSD2";
            settings.SecondOSDColumn = 5;
            settings.SecondOSDRow = 6;
            settings.PunchinOSDText = "IN";
            settings.PunchoutOSDText = "OUT";
            settings.TOFrameTimeout = 100;
            settings.OfflineTimeout = 200;
            settings.IdleTimeout = 300;
            settings.EnableSync = true;

            writer.ConnectionRecovered(writer, EventArgs.Empty);

            // A row without a command expects an empty log: recovery sends nothing in that case.
            Assert.Equal(command == null ? new string[0] : new[] { command }, writer.ReceivedCommands);
            // The device is never opened before this point, so ResetDevice succeeding is the sign
            // that recovery reopened it.
            Assert.Equal(reopened, Commands.ResetDevice(device));
            // The owner is told of the recovery in every row, whatever the mode.
            owner.CardReaderEventSection.Received(1).ConnectionRecoveredNotification(device);
        }
    }
}

/*
 * Tests the engine's card reader handling. AddReader creates a reader device through the engine
 * and registers it under an adapter. ReaderOf fetches the writer object the engine built for that
 * device. Each test then drives the writer directly, or through the card reader commands section.
 * The writer records the commands it receives and exposes its event callbacks, so tests can fire
 * card and connection events and then use NSubstitute's Received checks on each adapter's event
 * section to see which adapters were notified and how often.
 */
using System;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Devices.CardReader;
using LORRIVEX.Comms.Devices.CardReadersHelper;
using NSubstitute;
using Xunit;

namespace LORRIVEX.Comms.AccessEngine.Tests
{
    public class CardReaderTests : EngineTest
    {
        /// <summary>
        /// The cast gives the concrete CardReaderCommandsSection, whose FindCard, ModuleChanged and
        /// SendUpgrade the tests call.
        /// </summary>
        private CardReaderCommandsSection Commands
        {
            get { return (CardReaderCommandsSection)Engine.CardReaderCommandsSection; }
        }

        /// <summary>
        /// Creates a reader with auto-scan on and 9 as its locker segment, then adds it as a
        /// managed device of the given adapter. The Assert fails the test if the engine refuses the
        /// device. The defaults give a 5250 on COM3 with an empty serial number and an empty master
        /// key.
        /// </summary>
        private DeviceInformation AddReader(IAccessEngineAdapter owner, ManagedDeviceType type = ManagedDeviceType.LORRIVEXWriter5250,
            byte comPort = 3, string serialNumber = "", string masterKey = "")
        {
            var device = (DeviceInformation)Engine.CreateCardReaderDevice(type, "owner", comPort, serialNumber, true, masterKey, 9);
            // Each test uses fresh ids: the engine remembers detected cards by device id.
            Assert.True(Engine.AddManagedDevice(IdOf(owner), device, Guid.NewGuid().ToString()));
            return device;
        }

        private LORRIVEXWriter ReaderOf(IDeviceInformation device)
        {
            // The cast fails for any terminal that is not a LORRIVEXWriter, so only card reader
            // devices may be passed here.
            return (LORRIVEXWriter)Engine.GetCardReaderTerminal(device);
        }

        /// <summary>
        /// Connection reads "COM&lt;port&gt; &lt;baud&gt;" when no serial number is given, e.g.
        /// port 2 on a 5200 gives "COM2 9600". When a serial number is given it reads "SN
        /// &lt;serial&gt;" and the port of 0 plays no part. The 5200 row is the only one at 9600
        /// baud; every other row uses 38400.
        /// </summary>
        [Theory]
        [InlineData(ManagedDeviceType.LORRIVEXWriter5200, typeof(LORRIVEXWriter5200), 2, "", "COM2 9600")]
        [InlineData(ManagedDeviceType.LORRIVEXWriter5250, typeof(LORRIVEXWriter5250), 3, "", "COM3 38400")]
        [InlineData(ManagedDeviceType.LORRIVEXWriter5250, typeof(LORRIVEXWriter5250), 0, "S1", "SN S1")]
        [InlineData(ManagedDeviceType.LORRIVEXWriter5300, typeof(LORRIVEXWriter5300), 4, "", "COM4 38400")]
        [InlineData(ManagedDeviceType.LORRIVEXWriter5300, typeof(LORRIVEXWriter5300), 0, "S2", "SN S2")]
        [InlineData(ManagedDeviceType.LORRIVEXWriter5310, typeof(LORRIVEXWriter5310), 5, "", "COM5 38400")]
        [InlineData(ManagedDeviceType.LORRIVEXWriter5350, typeof(LORRIVEXWriter5350), 6, "", "COM6 38400")]
        [InlineData(ManagedDeviceType.LORRIVEXWriter5350, typeof(LORRIVEXWriter5350), 0, "S3", "SN S3")]
        [InlineData(ManagedDeviceType.LORRIVEXWriter6000F, typeof(LORRIVEXWriter6000F), 7, "", "COM7 38400")]
        [InlineData(ManagedDeviceType.LORRIVEXWriter6000F, typeof(LORRIVEXWriter6000F), 0, "S4", "SN S4")]
        [InlineData(ManagedDeviceType.LORRIVEXWriter6000I, typeof(LORRIVEXWriter6000ISO), 8, "", "COM8 38400")]
        [InlineData(ManagedDeviceType.LORRIVEXWriter6000I, typeof(LORRIVEXWriter6000ISO), 0, "S5", "SN S5")]
        public void AddManagedDeviceBuildsTheWriterOfItsType(ManagedDeviceType type, Type writerType, byte comPort, string serialNumber, string connection)
        {
            var device = AddReader(RegisterAdapter(), type, comPort, serialNumber, "K1");

            var reader = ReaderOf(device);
            Assert.IsType(writerType, reader);
            Assert.Equal(new object[] { connection, "K1", true, device.UniqueId },
                new object[] { reader.Connection, reader.MasterKey, reader.AutoScanEnabled, reader.UniqueId });
            // The 9 that AddReader passes lands in the locker segment sector for the 6000F and in
            // the block for the 6000ISO.
            if (reader is LORRIVEXWriter6000F)
            {
                Assert.Equal(9, ((LORRIVEXWriter6000F)reader).LockerSegmentSector);
            }
            if (reader is LORRIVEXWriter6000ISO)
            {
                Assert.Equal(9, ((LORRIVEXWriter6000ISO)reader).LockerSegmentBlock);
            }
        }

        /// <summary>
        /// AddReader's default empty master key comes back as null, not as an empty string, from
        /// these two writer types.
        /// </summary>
        [Theory]
        [InlineData(ManagedDeviceType.LORRIVEXWriter6000F, null)]
        [InlineData(ManagedDeviceType.LORRIVEXWriter6000I, null)]
        public void OnlyThe6000WritersKeepTheirMasterKeyWhenNoneIsGiven(ManagedDeviceType type, string masterKey)
        {
            var device = AddReader(RegisterAdapter(), type);

            Assert.Equal(masterKey, ReaderOf(device).MasterKey);
        }

        [Fact]
        public void CommandsReachTheWriter()
        {
            var device = AddReader(RegisterAdapter());

            // Byte arrays are recorded as hyphen-separated hex, so { 2, 3 } reads "02-03".
            // FindCard reaches the writer as BeginFindCard, and the order of the calls is kept.
            Commands.FindCard(device, "FFFF", new byte[] { 1 }, new byte[] { 2, 3 });
            Commands.ModuleChanged(device);
            Commands.SendUpgrade(device, new byte[] { 4, 5 });

            Assert.Equal(new[] { "BeginFindCard FFFF 01 02-03", "ModuleChanged", "SendUpgrade 04-05" }, ReaderOf(device).ReceivedCommands);
        }

        [Theory]
        [InlineData("FindCard")]
        [InlineData("ModuleChanged")]
        [InlineData("SendUpgrade")]
        public void CommandForAnUnmanagedOrOtherFamilyDeviceIsRecordedAndRethrown(string command)
        {
            Action<DeviceInformation> run = d =>
            {
                switch (command)
                {
                    case "FindCard": Commands.FindCard(d, "k", new byte[0], new byte[0]); break;
                    case "ModuleChanged": Commands.ModuleChanged(d); break;
                    default: Commands.SendUpgrade(d, new byte[] { 1 }); break;
                }
            };
            // This device is created but never added, so the engine has no terminal for it.
            var unmanaged = (DeviceInformation)Engine.CreateCardReaderDevice(ManagedDeviceType.LORRIVEXWriter5250, "owner", 3);
            // An access device does not belong to the card reader family, so it gets the other
            // message.
            var access = (DeviceInformation)Engine.CreateAccessDevice(ManagedDeviceType.GATSTX70, "owner", "127.0.0.1");
            AddReader(RegisterAdapter());

            var thrown = Record.Exception(() => run(unmanaged));
            Assert.Equal("Cannot find the terminal with the provided device.", thrown.Message);
            // Each failure is stored as the engine's last command exception, as the same instance
            // that is rethrown.
            Assert.Same(thrown, Engine.LastCommandException);

            thrown = Record.Exception(() => run(access));
            Assert.Equal("The provided device is null or it is not supported.", thrown.Message);
            Assert.Same(thrown, Engine.LastCommandException);
        }

        [Fact]
        public void CardDetectedIsReportedOnceUntilLost()
        {
            var owner = RegisterAdapter();
            var other = RegisterAdapter();
            var device = AddReader(owner);
            var reader = ReaderOf(device);
            var card = new CardDetectedEventArgs { CardUniqueNumber = "04AB" };

            // The second detection of the same card is swallowed. After CardLost the next
            // detection is reported again, which gives 2 notifications in all. Card events go only
            // to the owning adapter, never to the other one.
            reader.CardDetected(reader, card);
            reader.CardDetected(reader, card);
            owner.CardReaderEventSection.Received(1).CardDetectedNotification(device, card);
            reader.CardLost(reader);
            reader.CardDetected(reader, card);

            owner.CardReaderEventSection.Received(2).CardDetectedNotification(device, card);
            owner.CardReaderEventSection.Received(1).CardLostNotification(device);
            Assert.Empty(other.CardReaderEventSection.ReceivedCalls());
        }

        [Fact]
        public void EachReaderReportsItsOwnCardUntilItReportsItLost()
        {
            var owner = RegisterAdapter();
            var first = AddReader(owner);
            var second = AddReader(owner);
            var card = new CardDetectedEventArgs();

            // Detection state is kept per reader. The second reader's CardLost does not clear the
            // first reader's state, so the first reader's repeated detection is still suppressed
            // and each device is reported exactly once.
            ReaderOf(first).CardDetected(ReaderOf(first), card);
            ReaderOf(second).CardDetected(ReaderOf(second), card);
            ReaderOf(second).CardLost(ReaderOf(second));
            ReaderOf(first).CardDetected(ReaderOf(first), card);

            owner.CardReaderEventSection.Received(1).CardDetectedNotification(first, card);
            owner.CardReaderEventSection.Received(1).CardDetectedNotification(second, card);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ConnectionLostAndRecoveredReachTheOwnerAndOthersOnlyWhenAllAreNotified(bool notifyAll)
        {
            var owner = RegisterAdapter();
            var other = RegisterAdapter();
            var device = AddReader(owner);
            // This flag decides whether connection events also go to adapters that do not own the
            // device.
            device.SendNotificationsToAllAdapters = notifyAll;
            var reader = ReaderOf(device);

            reader.ConnectionLost(reader, EventArgs.Empty);
            reader.ConnectionRecovered(reader, EventArgs.Empty);

            foreach (var adapter in new[] { owner, other })
            {
                // The owner always gets one of each event. The other adapter gets them only when
                // notifyAll is set, e.g. notifyAll false expects 0 calls for it.
                int expected = adapter == owner || notifyAll ? 1 : 0;
                adapter.CardReaderEventSection.Received(expected).ConnectionLostNotification(device);
                adapter.CardReaderEventSection.Received(expected).ConnectionRecoveredNotification(device);
            }
        }
    }
}

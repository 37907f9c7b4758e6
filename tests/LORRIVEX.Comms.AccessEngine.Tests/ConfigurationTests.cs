/*
 * Tests the engine's configuration commands section in three areas: network scans, reading and
 * writing device configuration, and time synchronization. The tests seed and read static state on
 * the scanner, NTGConfigurator, G7Communication and TimeSynchronizer types. That state covers the
 * devices a scan returns, a scan failure, configuration XML keyed by address and port, G7
 * parameter sets, and the commands each type received. Configuration reads and writes need a
 * listener on the given loopback port, which ConfigurationPort opens and Dispose stops. This state
 * is static and async scans run on their own timers, so Dispose clears the state and waits for the
 * scanner to be free before the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.AccessEngine.Data.Configuration;
using LORRIVEX.Comms.AccessEngine.Data.Enums;
using LORRIVEX.Comms.DeviceConfiguration.Configurators;
using LORRIVEX.Comms.DeviceConfiguration.G7ConfigParameter;
using LORRIVEX.Comms.DeviceConfiguration.TimeSynchronizer;
using LORRIVEX.Comms.Devices.G7.Communication;
using LORRIVEX.Comms.Devices.G7.Helpers;
using LORRIVEX.Comms.DeviceScanner;
using NSubstitute;
using Xunit;

namespace LORRIVEX.Comms.AccessEngine.Tests
{
    using DeviceConfiguration = LORRIVEX.Comms.DeviceScanner.DeviceConfiguration;

    public class ConfigurationTests : EngineTest
    {
        /// <summary>
        /// The time passed to the custom-time commands. It appears in the expected settings,
        /// formatted with "O", as 2030-01-02T03:04:05.0000000.
        /// </summary>
        private static readonly DateTime CustomTime = new DateTime(2030, 1, 2, 3, 4, 5);
        /// <summary>
        /// Listeners opened by the tests. Dispose stops them so their ports close.
        /// </summary>
        private readonly List<TcpListener> _listeners = new List<TcpListener>();

        private IConfigurationCommandsSection Section
        {
            get { return Engine.ConfigurationCommandsSection; }
        }

        // ---- scan ----

        [Fact]
        public void EveryBlockingScanNotifiesEachAdapterOnceWithTheDevicesOfAllInterfaces()
        {
            // A blocking scan reports all found devices in one DevicesFoundNotification per
            // adapter. The list holds the scanned interface's devices first, then those of the
            // other interfaces, so it equals devices in exactly this order. Scanning twice checks
            // that the second list holds the same two devices and nothing carried over from the
            // first scan.
            var adapters = new[] { RegisterAdapter(), RegisterAdapter() };
            var devices = new[] { new DeviceConfiguration(), new DeviceConfiguration() };
            LORRIVEXNetworkScanner.PresentDevices.Add(devices[0]);
            LORRIVEXNetworkScanner.OtherInterfaceDevices.Add(new[] { devices[1] });

            Section.ScanDevices(1000, "255.255.255.0", true);
            Section.ScanDevices(1000, "255.255.255.0", true);

            foreach (var adapter in adapters)
            {
                adapter.ConfigurationEventsSection.ReceivedWithAnyArgs(2).DevicesFoundNotification(null);
                Assert.All(adapter.ConfigurationEventsSection.ReceivedCalls(), x => Assert.Equal(devices, (List<DeviceConfiguration>)x.GetArguments()[0]));
            }
        }

        [Fact]
        public void AsyncScanNotifiesEachDeviceOnce()
        {
            var adapter = RegisterAdapter();
            var devices = new[] { new DeviceConfiguration(), new DeviceConfiguration() };
            LORRIVEXNetworkScanner.PresentDevices.AddRange(devices);

            // An async scan reports each device through its own SingleDeviceFoundNotification on
            // another thread, so the test polls until both calls arrive.
            Section.ScanDevicesAsync(1000, "0.0.0.0", false);

            Assert.True(WaitUntil(() => adapter.ConfigurationEventsSection.ReceivedCalls().Count() == 2));
            adapter.ConfigurationEventsSection.Received(1).SingleDeviceFoundNotification(devices[0]);
            adapter.ConfigurationEventsSection.Received(1).SingleDeviceFoundNotification(devices[1]);
        }

        /// <summary>
        /// A mask with three octets or a non-numeric octet is an invalid subnet. A 1000 ms timeout
        /// is accepted elsewhere in these tests, while 999 is refused. The refusal comes before any
        /// scan runs, so no adapter hears anything.
        /// </summary>
        [Theory]
        [InlineData(false, "255.255.0", 1000, "Invalid subnet")]
        [InlineData(false, "255.255.255.0", 999, "timeout too small")]
        [InlineData(true, "255.255.x.0", 1000, "Invalid subnet")]
        [InlineData(true, "255.255.255.0", 999, "timeout too small")]
        public void ScanWithBadMaskOrShortTimeoutIsRefused(bool async, string mask, int timeout, string reason)
        {
            var adapter = RegisterAdapter();
            LORRIVEXNetworkScanner.PresentDevices.Add(new DeviceConfiguration());

            var ex = Assert.Throws<Exception>(() =>
            {
                if (async) Section.ScanDevicesAsync(timeout, mask, true);
                else Section.ScanDevices(timeout, mask, true);
            });

            Assert.Contains(reason, ex.Message);
            Assert.Empty(adapter.ConfigurationEventsSection.ReceivedCalls());
        }

        [Fact]
        public void ScanFailureIsRethrownAndTheScannerRunsAgainAfterIt()
        {
            var adapter = RegisterAdapter();
            // The section rethrows this same exception instance. A failed scan must release the
            // scanner, which the next scan shows by running and giving the single notification.
            var failure = LORRIVEXNetworkScanner.ScanFailure = new Exception("network down");

            Assert.Same(failure, Assert.Throws<Exception>(() => Section.ScanDevices(1000, "0.0.0.0", false)));
            LORRIVEXNetworkScanner.ScanFailure = null;
            Section.ScanDevices(1000, "0.0.0.0", false);

            adapter.ConfigurationEventsSection.ReceivedWithAnyArgs(1).DevicesFoundNotification(null);
        }

        [Fact]
        public void TwoAsyncScansInARowEachEndByTheirOwnTimeout()
        {
            var adapter = RegisterAdapter();
            LORRIVEXNetworkScanner.PresentDevices.Add(new DeviceConfiguration());
            // Taken just before the scan starts. The test treats this as when the first scan's
            // timer fires, and waits until 300 ms past it further down.
            DateTime firstTimeout = DateTime.UtcNow.AddMilliseconds(2000);
            Section.ScanDevicesAsync(2000, "0.0.0.0", false);
            Assert.True(WaitUntil(() => adapter.ConfigurationEventsSection.ReceivedCalls().Any()));

            // The second scan starts once the first has completed; it fails and never completes.
            var failure = LORRIVEXNetworkScanner.ScanFailure = new Exception("network down");
            // Retried until accepted, because starting fails while the first scan still holds the
            // scanner.
            Assert.True(WaitUntil(() => Record.Exception(() => Section.ScanDevicesAsync(1000, "0.0.0.0", false)) == null));
            // The failing second scan holds the scanner until its own 1000 ms timeout.
            Assert.Equal("Scanner is already running", Assert.Throws<Exception>(() => Section.ScanDevices(1000, "0.0.0.0", false)).Message);

            // Its own timeout frees the scanner; the first scan's timer, when its time comes, must
            // end nothing (a null timer there ends the test process).
            Assert.True(WaitUntil(() => Record.Exception(() => Section.ScanDevices(1000, "0.0.0.0", false)) == failure));
            // Sleeps until 300 ms after the first scan's timeout, e.g. 1.2 s if that point is 1.2
            // s away. Math.Max makes it sleep 0 if the point has already passed.
            Thread.Sleep(TimeSpan.FromTicks(Math.Max(0, (firstTimeout.AddMilliseconds(300) - DateTime.UtcNow).Ticks)));
            // The scanner still reaches the failing scan, so the first scan's late timer released
            // nothing and stopped nothing.
            Assert.Same(failure, Record.Exception(() => Section.ScanDevices(1000, "0.0.0.0", false)));
        }

        // ---- device configuration ----

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DeviceXmlIsReadAsAConfigurationTree(bool accessDevice)
        {
            // With no XML seeded for this address and port, the read returns the default device
            // configuration.
            int port = ConfigurationPort();
            var device = accessDevice
                ? Engine.CreateAccessDevice(ManagedDeviceType.GATSTX70, "owner", "127.0.0.1")
                : Engine.CreateFunlineDevice(ManagedDeviceType.LORRIVEXAccess, "owner", "127.0.0.1");

            var root = Section.GetDeviceConfiguration(device, (ushort)port).Configuration;

            // Access and Funline devices both read through NTGConfigurator, and the default
            // device's model takes a transaction number.
            Assert.Equal("GetConfiguration 127.0.0.1:" + port + " with transaction number", NTGConfigurator.ReceivedCommands.Last());
            Assert.True(root.IsGroup);
            Assert.Equal(new[] { "INFO", "NETWORK", "DISPLAY" }, root.SubItems.Select(x => x.Name));
            var item = Find(root, "PORT");
            // Numeric limits are kept as strings, and a WORD item has no MaxLength.
            Assert.Equal(new object[] { false, "WORD", "1024", "65535", null, "8200", "8200", false, "NETWORK" },
                new object[] { item.IsGroup, item.ValueType, item.MinValue, item.MaxValue, item.MaxLength, item.DefaultValue, item.Value, item.IsReadOnly, item.Parent.Name });
            item = Find(root, "WELCOME_TEXT");
            // A text item carries length limits and no value limits.
            Assert.Equal(new object[] { null, 1, 16 }, new object[] { item.MinValue, item.MinLength, item.MaxLength });
            Assert.True(Find(root, "MODEL").IsReadOnly);
            Assert.Equal("ON,OFF,AUTO", Find(root, "BACKLIGHT").ListOfPossibleValues);
        }

        [Fact]
        public void ConfigurationPortDefaultsTo8208()
        {
            // Only a listener on 8208 can answer, so a read made without a port shows that 8208 is
            // the port used.
            var listener = new TcpListener(IPAddress.Loopback, 8208);
            listener.Start();
            _listeners.Add(listener);

            Section.GetDeviceConfiguration(Engine.CreateFunlineDevice(ManagedDeviceType.LORRIVEXInfo, "owner", "127.0.0.1"));

            Assert.StartsWith("GetConfiguration 127.0.0.1:8208", NTGConfigurator.ReceivedCommands.Last());
        }

        [Theory]
        [InlineData("pTime 40", " with transaction number")]
        [InlineData("FL 5000", "")]
        public void TransactionNumberIsSentOnlyToModelsThatTakeIt(string model, string expected)
        {
            int port = ConfigurationPort();
            // Seeding the XML for this address and port replaces the default device. The rows
            // differ only in the MODEL text, which decides whether the transaction number is sent.
            NTGConfigurator.ConfigurationXml["127.0.0.1:" + port] =
                "<CONFIGURATION><INFO><MODEL TYPE=\"FIELD\" DATATYPE=\"TEXT\">" + model + "</MODEL></INFO></CONFIGURATION>";

            Section.GetDeviceConfiguration(Engine.CreateFunlineDevice(ManagedDeviceType.LORRIVEXTime, "owner", "127.0.0.1"), (ushort)port);

            Assert.Equal("GetConfiguration 127.0.0.1:" + port + expected, NTGConfigurator.ReceivedCommands.Last());
        }

        [Theory]
        [InlineData("cardreader")]
        [InlineData("gatio055")]
        public void OtherDeviceTypesAreRefused(string kind)
        {
            // Card readers and GATIO055 devices have no configuration reader in the section.
            var device = kind == "cardreader"
                ? Engine.CreateCardReaderDevice(ManagedDeviceType.LORRIVEXWriter5200, "owner", 3)
                : Engine.CreateGATIO055Device(ManagedDeviceType.ExternalIO_055, "owner", "127.0.0.1", (uint)ConfigurationPort());

            // The section wraps a NotImplementedException in a plain Exception.
            var ex = Assert.Throws<Exception>(() => Section.GetDeviceConfiguration(device, 1));

            Assert.IsType<NotImplementedException>(ex.InnerException);
        }

        [Fact]
        public void ChangedValueIsSavedAndReadBack()
        {
            int port = ConfigurationPort();
            // A group with no items on the device is read without SubItems; the save goes on.
            NTGConfigurator.ConfigurationXml["127.0.0.1:" + port] = "<CONFIGURATION><INFO /><DISPLAY>"
                + "<BRIGHTNESS TYPE=\"FIELD\" DATATYPE=\"BYTE\" MINVALUE=\"10\" MAXVALUE=\"100\">80</BRIGHTNESS></DISPLAY></CONFIGURATION>";
            var device = Engine.CreateFunlineDevice(ManagedDeviceType.LORRIVEXAccess, "owner", "127.0.0.1");
            // The change is made on the tree that was just read.
            var root = Section.GetDeviceConfiguration(device, (ushort)port).Configuration;
            Find(root, "BRIGHTNESS").Value = "50";

            // The tree is validated against the device's own items, then saved. The saved value is
            // what the next read returns.
            var result = Section.SetDeviceConfiguration(device, (ushort)port, root);

            Assert.True(result.IsSuccessfull);
            Assert.Empty(result.Errors);
            Assert.Equal("SaveConfiguration 127.0.0.1:" + port, NTGConfigurator.ReceivedCommands.Last());
            Assert.Equal("50", Find(Section.GetDeviceConfiguration(device, (ushort)port).Configuration, "BRIGHTNESS").Value);
        }

        /// <summary>
        /// Each row breaks one device rule. VOLUME does not exist on the device, MODEL is
        /// read-only, "port" is not a WORD, 101 is out of BRIGHTNESS's range, and the 19-character
        /// text is longer than WELCOME_TEXT's 16.
        /// </summary>
        [Theory]
        [InlineData("VOLUME", "5", ValidationErrorType.ItemNotFoundInDevice)]
        [InlineData("MODEL", "FL 9999", ValidationErrorType.ReadOnlyValue)]
        [InlineData("PORT", "port", ValidationErrorType.InvalidValuType)]
        [InlineData("BRIGHTNESS", "101", ValidationErrorType.InvalidValueRange)]
        [InlineData("WELCOME_TEXT", "Welcome to the door", ValidationErrorType.InvalidValueRange)]
        public void RejectedValueComesBackAsValidationErrorAndNothingIsSaved(string name, string value, ValidationErrorType expected)
        {
            int port = ConfigurationPort();
            var device = Engine.CreateFunlineDevice(ManagedDeviceType.LORRIVEXAccess, "owner", "127.0.0.1");
            var root = Section.GetDeviceConfiguration(device, (ushort)port).Configuration;
            var item = Find(root, name);
            // VOLUME is not on the device, so it is added under DISPLAY for the section to meet as
            // an unknown item.
            if (item == null)
            {
                item = new ConfigurationItem { Name = name };
                Find(root, "DISPLAY").SubItems.Add(item);
            }
            // The caller's limits are ignored: the device's own apply.
            item.ValueType = "TEXT";
            item.MinValue = item.MaxValue = null;
            item.MaxLength = null;
            item.IsReadOnly = false;
            item.Value = value;
            // A valid change made alongside the bad one. Reading "false" back afterwards shows the
            // whole save is refused, not only the bad item.
            Find(root, "DHCP").Value = "true";

            var result = Section.SetDeviceConfiguration(device, (ushort)port, root);

            Assert.False(result.IsSuccessfull);
            // Exactly one error is reported, and it references the caller's own item instance.
            var error = Assert.Single(result.Errors);
            Assert.Same(item, error.ConfigurationItem);
            Assert.Equal(expected, error.ValidationErrorType);
            Assert.DoesNotContain("SaveConfiguration 127.0.0.1:" + port, NTGConfigurator.ReceivedCommands);
            Assert.Equal("false", Find(Section.GetDeviceConfiguration(device, (ushort)port).Configuration, "DHCP").Value);
        }

        [Fact]
        public void NetWriterParametersAreReadAsATreeAndWritten()
        {
            int port = ConfigurationPort();
            // Group names are keyed by id paths: [0] is WRITER and [0, 1] is NETWORK inside it.
            // Each parameter's GID puts it into one of the two groups.
            var writer = new G7ParameterSet();
            writer.GroupNames.Add(new List<int> { 0 }, "WRITER");
            writer.GroupNames.Add(new List<int> { 0, 1 }, "NETWORK");
            // Integer16 maps to WORD with Min and Max as value limits. For the String parameter
            // below, Min and Max become length limits under the UPDOWN value type.
            writer.Parameters.Add(new ConfigurationParameter { ItemId = 1, Name = "PORT", Type = (byte)G7ParameterType.Integer16, Value = (ushort)8300, Default = (ushort)8300, Min = 1024, Max = 65535, GID = new List<int> { 0, 1 } });
            writer.Parameters.Add(new ConfigurationParameter { ItemId = 2, Name = "NAME", Type = (byte)G7ParameterType.String, Value = "writer", Default = "", Min = 1, Max = 20, GID = new List<int> { 0, 1 } });
            writer.Parameters.Add(new ConfigurationParameter { ItemId = 3, Name = "BEEP", Type = (byte)G7ParameterType.Boolean, Value = true, Default = true, GID = new List<int> { 0 } });
            // Keyed by the address and the port passed to the section, not by the 8100 given when
            // the device is created.
            G7Communication.Devices["127.0.0.1:" + port] = writer;
            var device = Engine.CreateNetWriterDevice(ManagedDeviceType.ExternalwriterLORRIVEX, "owner", "127.0.0.1", 8100);

            var root = Section.GetDeviceConfiguration(device, (ushort)port).Configuration;
            Assert.Equal("WRITER", root.Name);
            // BEEP, which sits directly in WRITER, is listed before the NETWORK group.
            Assert.Equal(new[] { "BEEP", "NETWORK" }, root.SubItems.Select(x => x.Name));
            var item = Find(root, "PORT");
            Assert.Equal(new object[] { "WORD", "1024", "65535", "8300", "8300", false }, new object[] { item.ValueType, item.MinValue, item.MaxValue, item.DefaultValue, item.Value, item.IsReadOnly });
            item = Find(root, "NAME");
            Assert.Equal(new object[] { "UPDOWN", null, 1, 20 }, new object[] { item.ValueType, item.MinValue, item.MinLength, item.MaxLength });

            Find(root, "PORT").Value = "8400";
            Assert.True(Section.SetDeviceConfiguration(device, (ushort)port, root).IsSuccessfull);

            // Parameters are written as ItemId=value in tree order: BEEP, then PORT and NAME from
            // NETWORK, with the boolean written as True. The new value is stored back as the
            // parameter's ushort type.
            Assert.Equal("WriteConfiguration 3=True,1=8400,2=writer", writer.ReceivedCommands.Last());
            Assert.Equal((ushort)8400, writer.Parameters[0].Value);
            Assert.Equal("8400", Find(Section.GetDeviceConfiguration(device, (ushort)port).Configuration, "PORT").Value);
        }

        // ---- time ----

        [Theory]
        [InlineData("SetTimeWithCustomTime", "TargetSyncSignal targets=127.0.0.1 port=8300 utc=True tcp=False time=2030-01-02T03:04:05.0000000 server=old:1")]
        [InlineData("SetTimeWithNtp", "TargetSyncSignal targets=127.0.0.1 port=8300 utc=True tcp=False time=0001-01-01T00:00:00.0000000 server=ntp.test:124")]
        [InlineData("BroadcastTimeWithCustomTime", "BroadcastSyncSignal targets=127.0.0.9 port=8300 utc=True tcp=True time=2030-01-02T03:04:05.0000000 server=old:1")]
        [InlineData("BroadcastTimeWithNtp", "BroadcastSyncSignal targets=127.0.0.9 port=8300 utc=True tcp=True time=0001-01-01T00:00:00.0000000 server=ntp.test:124")]
        [InlineData("TimeSynchronize", "CustomTime targets=127.0.0.1 port=1 utc=True tcp=True time=2030-01-02T03:04:05.0000000 server=ntp.test:1")]
        [InlineData("TimeSynchronizeNtp", "TargetSyncSignal targets=127.0.0.1 port=8300 utc=True tcp=True time=0001-01-01T00:00:00.0000000 server=ntp.test:124")]
        public void TimeCommandSetsTheSynchronizerAndSignalsOncePerLocalAddress(string command, string settings)
        {
            var sync = TimeSynchronizer.Instance;
            int before = sync.ReceivedCommands.Count;

            RunTimeCommand(command, new[] { "127.0.0.1" });

            Assert.Equal(settings, string.Format("{0} targets={1} port={2} utc={3} tcp={4} time={5:O} server={6}:{7}",
                sync.UDPMode, string.Join(",", sync.Targets), sync.UDPPort, sync.UTCModeEnabled, sync.UseTcpIpProtocol, sync.CustomTime, sync.TimeServer, sync.TimeServerPort));
            // One GenerateSyncSignal is sent per local IPv4 address, each carrying the settings
            // above. A host without such an address expects none.
            Assert.Equal(LocalIPv4().Select(x => "GenerateSyncSignal " + x + " " + settings), sync.ReceivedCommands.Skip(before));
        }

        [Theory]
        [InlineData("BroadcastTimeWithCustomTime")]
        [InlineData("BroadcastTimeWithNtp")]
        public void BroadcastLeavesTheSynchronizerAloneWhileAnotherTimeCommandRuns(string command)
        {
            var sync = TimeSynchronizer.Instance;
            sync.UDPPort = 1;
            System.Threading.Tasks.Task broadcast;
            // The test holds the section's own monitor, which the broadcast must take before it
            // touches the synchronizer. UDPPort still reading 1 after 300 ms shows the broadcast
            // is waiting.
            lock (Section)
            {
                broadcast = System.Threading.Tasks.Task.Run(() => RunTimeCommand(command, null));
                Thread.Sleep(300);
                Assert.Equal(1, sync.UDPPort);
            }
            broadcast.Wait();
            // Once the lock is released the broadcast runs through and sets 8300.
            Assert.Equal(8300, sync.UDPPort);
        }

        [Theory]
        [InlineData("SetTimeWithCustomTime", "The specified IP address is invalid: door-1", "")]
        [InlineData("SetTimeWithNtp", "The specified IP address is invalid: door-1", "")]
        [InlineData("TimeSynchronize", "IP addresses specified in targets are invalid", "127.0.0.1")]
        public void InvalidTargetAddressIsRefusedWithoutSignal(string command, string message, string targetsLeft)
        {
            var sync = TimeSynchronizer.Instance;
            int before = sync.ReceivedCommands.Count;

            // "door-1" is not an IP address. The SetTime commands end with no targets, while
            // TimeSynchronize keeps the valid 127.0.0.1. Neither sends a sync signal.
            Assert.Equal(message, Record.Exception(() => RunTimeCommand(command, new[] { "127.0.0.1", "door-1" })).Message);

            Assert.Equal(targetsLeft, string.Join(",", sync.Targets));
            Assert.Equal(before, sync.ReceivedCommands.Count);
        }

        // ---- helpers ----

#pragma warning disable 618
        private void RunTimeCommand(string command, string[] targets)
        {
            // Sets old values that differ from every expected one, so the tests can see which
            // settings a command changes. Warning 618, for use of an obsolete member, is turned
            // off around this method.
            var sync = TimeSynchronizer.Instance;
            sync.Targets.Clear();
            sync.Targets.Add(IPAddress.Parse("127.0.0.9"));
            sync.UDPPort = sync.TimeServerPort = 1;
            sync.UTCModeEnabled = false;
            sync.UseTcpIpProtocol = true;
            sync.TimeServer = "old";
            sync.CustomTime = new DateTime(2000, 1, 1);
            switch (command)
            {
                case "SetTimeWithCustomTime": Section.SetTimeWithCustomTime(targets, true, CustomTime, 8300, false); break;
                case "SetTimeWithNtp": Section.SetTimeWithNtp(targets, true, "ntp.test", 124, 3000, 8300, false); break;
                case "BroadcastTimeWithCustomTime": Section.BroadcastTimeWithCustomTime(true, CustomTime, 8300); break;
                case "BroadcastTimeWithNtp": Section.BroadcastTimeWithNtp(true, "ntp.test", 124, 3000, 8300); break;
                case "TimeSynchronize": Section.TimeSynchronize(targets, true, 0, TimeSyncDeliveryMode.BroadcastWithCustomTime, 0, 0, 0, "ntp.test", CustomTime); break;
                case "TimeSynchronizeNtp": Section.TimeSynchronize(targets, true, 8300, TimeSyncDeliveryMode.SyncWithNtp, 8216, 3000, 124, "ntp.test", null); break;
            }
        }
#pragma warning restore 618

        /// <summary>
        /// The local addresses a sync signal goes out from, found the way the section finds them.
        /// </summary>
        private static IEnumerable<IPAddress> LocalIPv4()
        {
            // Keeps interfaces that are up and not loopback, then takes their IPv4 unicast
            // addresses in interface order.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(x => x.GetIPProperties().UnicastAddresses)
                .Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(x => x.Address);
        }

        /// <summary>
        /// A depth-first, pre-order search. A null SubItems counts as empty, and null is returned
        /// when no item has the name.
        /// </summary>
        private static ConfigurationItem Find(ConfigurationItem item, string name)
        {
            if (item.Name == name)
            {
                return item;
            }
            return (item.SubItems ?? new List<ConfigurationItem>()).Select(x => Find(x, name)).FirstOrDefault(x => x != null);
        }

        /// <summary>
        /// A listener on 127.0.0.1 playing the device's configuration port; returns the port.
        /// </summary>
        private int ConfigurationPort()
        {
            // The listener is kept so Dispose can stop it. Listen and PortOf come from the base
            // class.
            var listener = Listen();
            _listeners.Add(listener);
            return PortOf(listener);
        }

        /// <summary>
        /// Polls every 20 ms for up to 5 s. It returns false on timeout, so callers can assert on
        /// the result.
        /// </summary>
        private static bool WaitUntil(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(5);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        public override void Dispose()
        {
            // Stopping the listeners frees their ports. The scanner's device lists and its failure
            // are static, so they are reset for the next test.
            _listeners.ForEach(x => x.Stop());
            LORRIVEXNetworkScanner.PresentDevices.Clear();
            LORRIVEXNetworkScanner.OtherInterfaceDevices.Clear();
            LORRIVEXNetworkScanner.ScanFailure = null;
            // A later test's listener may get the same port: each starts from the shipped device.
            NTGConfigurator.ConfigurationXml.Clear();
            NTGConfigurator.ReceivedCommands.Clear();
            base.Dispose();
            // An async scan may still hold the scanner: wait until it is free for the next test.
            WaitUntil(() => Record.Exception(() => Section.ScanDevices(1000, "0.0.0.0", false)) == null);
        }
    }
}

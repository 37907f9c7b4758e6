/*
 * Checks that the engine's funline commands section forwards each call to the terminal behind a
 * managed device. It also checks that the section reads that terminal's state back and refuses
 * devices or terminal types it cannot serve. Devices are made by Add, which registers one adapter
 * per test instance on first use and adds the device to the engine. Started and the connection
 * tests point a device at a loopback TcpListener, and Dispose stops every listener taken from
 * Listening. Most tests call a command by name through Send, which supplies fixed arguments. They
 * then compare the text lines the terminal records in ReceivedCommands, so the argument values in
 * Send and the expected strings must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.AccessEngine.Locker;
using LORRIVEX.Comms.Data;
using LORRIVEX.Comms.DeviceConfiguration.Configurators;
using LORRIVEX.Comms.Devices.FunLine;
using LORRIVEX.Comms.Devices.FunLine.Bookings;
using LORRIVEX.Comms.Devices.FunLine.Control;
using LORRIVEX.Comms.Devices.FunLine.Identification;
using LORRIVEX.Comms.Devices.FunLine.Results;
using Xunit;

namespace LORRIVEX.Comms.AccessEngine.Tests
{
    /// <summary>
    /// Each xUnit test gets a fresh instance, so _listeners and _adapter start empty per test while
    /// Engine comes from the EngineTest base.
    /// </summary>
    public class FunlineTests : EngineTest
    {
        /// <summary>
        /// Fixed timestamp passed to every date argument; expected strings show it as
        /// 2024-05-06T07:08:09, so changing it means editing those strings too.
        /// </summary>
        private static readonly DateTime When = new DateTime(2024, 5, 6, 7, 8, 9);
        /// <summary>
        /// Every listener opened by Listening lands here so Dispose can stop it and release its
        /// port, including the fixed ports 8208 and 23.
        /// </summary>
        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        /// <summary>
        /// Filled lazily by Add; the test that bypasses Add assigns it itself so later calls still
        /// find an adapter.
        /// </summary>
        private IAccessEngineAdapter _adapter;

        /// <summary>
        /// The cast reaches FunlineCommandsSection members directly and throws InvalidCastException
        /// if the engine exposes another implementation.
        /// </summary>
        private FunlineCommandsSection Commands
        {
            get { return (FunlineCommandsSection)Engine.FunlineCommandsSection; }
        }

        /// <summary>
        /// The base is disposed first, then every listener is stopped, even those a test already
        /// stopped, such as the one in the failed-start test.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _listeners.ForEach(x => x.Stop());
        }

        /// <summary>
        /// Port 0 lets the operating system pick a free port, which PortOf reads back; Start throws
        /// a SocketException if a fixed port such as 8208 or 23 is already taken.
        /// </summary>
        private TcpListener Listening(int port = 0)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _listeners.Add(listener);
            return listener;
        }

        /// <summary>Creates and adds a funline device; its endpoint is 127.0.0.1:port.</summary>
        private DeviceInformation Add(ManagedDeviceType type, int port = 1, byte address = 0xFF)
        {
            // Registers the adapter only on the first Add of a test, so every device of that test
            // shares one adapter.
            _adapter = _adapter ?? RegisterAdapter();
            var device = (DeviceInformation)Engine.CreateFunlineDevice(type, "owner", "127.0.0.1", port, address);
            // Each device gets a new GUID string as its third argument, so several devices added
            // in one test never share that value; the add must report success or the test stops
            // here.
            Assert.True(Engine.AddManagedDevice(IdOf(_adapter), device, Guid.NewGuid().ToString()));
            return device;
        }

        /// <summary>Adds a device whose endpoint is a listener, and starts it.</summary>
        private DeviceInformation Started(ManagedDeviceType type)
        {
            // The device's endpoint is the listener's own port, so Start has a listening peer; the
            // connection is not accepted here, and tests needing the peer accept it themselves.
            var device = Add(type, PortOf(Listening()));
            // Started devices must report a successful Start; with nothing listening it returns
            // false, as the failed-start test shows.
            Assert.True(Commands.Start(device));
            return device;
        }

        private Terminal TerminalOf(IDeviceInformation device)
        {
            // Returns the terminal object the engine built for the device; tests read and preset
            // its recorded commands, bookings and answers through it.
            return Engine.GetFunlineTerminal(device);
        }

        /// <summary>Sends one command by name, with fixed arguments, as a caller would.</summary>
        private object Send(string command, DeviceInformation device)
        {
            // The card bytes 1 and 2 appear in expected strings as 01-02, the text "hi" and flag
            // true as hi True.
            var card = new byte[] { 1, 2 };
            var groups = new UserGroupAccess();
            var grant = GrantStatus.GrantAccess(true, false);
            var permissions = new List<CardPermission>() { new CardPermission() };
            var c = Commands;
            switch (command)
            {
                case "Start": return c.Start(device);
                // StartReconnecting and Stop return nothing, so null is returned to keep one
                // result type for every case.
                case "StartReconnecting": c.StartReconnecting(device); return null;
                case "Stop": c.Stop(device); return null;
#pragma warning disable CS0612
                case "TestConnection": return c.TestConnection(device);
#pragma warning restore CS0612
                case "SetAddress": return c.SetAddress(device, 5);
                case "Reset": return c.Reset(device);
                case "GetBookings": return c.GetBookings(device, 1);
                case "GetCentralBooking": return c.GetCentralBooking(device);
                case "GetPermissions": c.GetPermissions(device, 1); return null;
                case "AppendPermissions": c.AppendPermissions(device, 1, permissions); return null;
                case "ClearAllPermissions": c.ClearAllPermissions(device, 1); return null;
                case "ExecuteDirectAccessControl": c.ExecuteDirectAccessControl(device); return null;
                case "BeginSendInfo": c.BeginSendInfo(card, "hi", true, device); return null;
                case "BeginSendInfoExtended": c.BeginSendInfoExtended(card, "hi", true, groups, When, grant, true, device); return null;
                case "BeginSendInfoExtendedWithAccountNumber": c.BeginSendInfoExtendedWithAccountNumber(card, "hi", true, groups, When, grant, "acc", device); return null;
                case "BeginSendCenterStatus": c.BeginSendCenterStatus(card, "hi", true, (CenterStatus)2, device); return null;
                case "BeginSendCenterStatusExtended": c.BeginSendCenterStatusExtended(card, "hi", true, groups, When, grant, (CenterStatus)2, device); return null;
                case "BeginSendCenterStatusExtendedWithAccountNumber": c.BeginSendCenterStatusExtendedWithAccountNumber(card, "hi", true, groups, When, grant, (CenterStatus)2, "acc", device); return null;
                case "BeginSendCenterInfoExtended": c.BeginSendCenterInfoExtended(card, "hi", true, groups, When, grant, true, device); return null;
                case "BeginSendCenterInfoExtendedWithAccountNumber": c.BeginSendCenterInfoExtendedWithAccountNumber(card, "hi", true, groups, When, grant, "acc", device); return null;
                case "BeginCashValueQuery": c.BeginCashValueQuery(device); return null;
                case "BeginLimitCollect": c.BeginLimitCollect(7, device); return null;
                case "BeginSetLCDMessage": c.BeginSetLCDMessage(card, device); return null;
                // Two seconds, recorded by the terminal as 00:00:02.
                case "BeginBuzzerControl": c.BeginBuzzerControl(TimeSpan.FromSeconds(2), device); return null;
                case "BeginSetTime": c.BeginSetTime(When, 3, 4, 5, device); return null;
                case "BeginSetTimeWithLockMode": c.BeginSetTimeWithLockMode(When, 3, 4, 5, (LockMode)2, device); return null;
                case "BeginCustomDialog": c.BeginCustomDialog(card, true, 9, device); return null;
                case "SendSynchronize": return c.SendSynchronize(device);
                case "SendListGetEntry": return c.SendListGetEntry(device, (LORRIVEXVendoListType)1, 2);
                case "SendPriceListAddEntry": return c.SendPriceListAddEntry(device, 1, 2, 300);
                case "SendPriceListDeleteEntry": return c.SendPriceListDeleteEntry(device, 1, 2, 300);
                case "SendBlackListAddEntry": return c.SendBlackListAddEntry(device, 77);
                case "SendBlackListDeleteEntry": return c.SendBlackListDeleteEntry(device, 77);
                case "SendDeleteCompleteList": return c.SendDeleteCompleteList(device, (LORRIVEXVendoListType)1);
                case "SendGetListStatus": return c.SendGetListStatus(device, (LORRIVEXVendoListType)1);
                case "SendGetEventStatus": return c.SendGetEventStatus(device);
                case "SendGetFirstEvent": return c.SendGetFirstEvent(device);
                case "SendDeleteFirstEvent": return c.SendDeleteFirstEvent(device);
                case "SendGetStatus": return c.SendGetStatus(device);
                case "SendControl": return c.SendControl(device, true);
                case "SendGetReaderData": return c.SendGetReaderData(device, (LORRIVEXVendoGetReaderDataType)1);
                case "SendPutReaderData": return c.SendPutReaderData(device, When);
                // One outer element whose inner array is null; the expected strings show the outer
                // length as [1].
                case "BeginPrepareIteration": c.BeginPrepareIteration((LORRIVEXVending6100.ReaderDisplayResult)1, new PriceStructure[1][], device); return null;
                case "BeginAbortVend": c.BeginAbortVend((LORRIVEXVending6100.AbortReason)1, device); return null;
                case "BeginRevalueAmountVend": c.BeginRevalueAmountVend((LORRIVEXVending6100.TypeOfRevalue)1, 2, 300, device); return null;
                case "BeginMifareUnknownSectorErrorVend": c.BeginMifareUnknownSectorErrorVend((LORRIVEXVending6100.AbortReason)1, (LORRIVEXVending6100.MifareSectors)2, card, device); return null;
                case "BeginSetReaderMode": c.BeginSetReaderMode((LORRIVEXVending6100Galdaza.ReaderDisplayResult)1, device); return null;
                case "BeginGoChargingTime": c.BeginGoChargingTime(device); return null;
                case "LorrivexVending6100GetJournal": c.LorrivexVending6100GetJournal(device, 4); return null;
                case "ExecuteDirectVending6100Control": c.ExecuteDirectVending6100Control(device, 123456, 1.5m, 30, "t"); return null;
                case "LorrivexVending6100SetPriceList": c.LorrivexVending6100SetPriceList(device, 4, (LORRIVEXVending6100PriceSource)1, 2, new LORRIVEXVending6100PriceListEntry[1]); return null;
                case "LorrivexVending6100ResetMDB": c.LorrivexVending6100ResetMDB(device, (LORRIVEXVending6100ResetMode)1); return null;
                // An unknown name throws ArgumentOutOfRangeException with the name as its message,
                // so a mistyped command fails the test.
                default: throw new ArgumentOutOfRangeException("command", command);
            }
        }

        /// <summary>
        /// Adds an unstarted device on the default port, sends one command and requires exactly one
        /// recorded line. StartsWith lets the expected text be a prefix, so "BeginSendInfoExtended
        /// 01-02 hi True" matches a line that goes on with groups, date and grant.
        /// </summary>
        private void AssertForwarded(ManagedDeviceType type, string command, string expected)
        {
            var device = Add(type);
            Send(command, device);
            // Assert.Single fails on zero or several recorded commands, so a command forwarded
            // twice is caught too.
            Assert.StartsWith(expected, Assert.Single(TerminalOf(device).ReceivedCommands));
        }

        [Fact]
        public void AVendoStartsWithoutDeviceAddressingTestsItsConnectionAndStops()
        {
            var listener = Listening();
            var device = Add(ManagedDeviceType.LORRIVEXVendo, PortOf(listener));
            // Set to true first so the later assert shows that starting a Vendo clears it.
            device.FunlinePropertiesSection.UseDeviceAddress = true;

            Assert.True(Commands.Start(device));
            // Accepting the pending connection gives Start's socket a real peer; the using block
            // closes it after Stop.
            using (var peer = listener.AcceptTcpClient())
            {
                Assert.False(device.FunlinePropertiesSection.UseDeviceAddress);
                Assert.True(device.WasDeviceStarted);
                // TestConnection returns its result as object, so it is unboxed to bool.
                Assert.True((bool)Send("TestConnection", device));

                // Stop clears both the started flag and the connection flag read below.
                Commands.Stop(device);
                Assert.False(device.WasDeviceStarted);
                Assert.False(device.FunlinePropertiesSection.IsConnected);
            }
        }

        // A failed Start is no error and leaves the flag; StartReconnecting marks the device started anyway.
        [Fact]
        public void StartAgainstNoListenerReturnsFalseWhileStartReconnectingMarksTheDeviceStarted()
        {
            // Opening and stopping a listener yields a port with nothing listening, so Start's
            // connection attempt is refused.
            var closed = Listening();
            var device = Add(ManagedDeviceType.LORRIVEXVendo, PortOf(closed));
            // Stopped before setting the flag; this listener stays in _listeners, and Dispose
            // stops it a second time.
            closed.Stop();
            device.FunlinePropertiesSection.UseDeviceAddress = true;

            // A refused connection makes Start return false rather than throw, and the started
            // flag stays false.
            Assert.False(Commands.Start(device));
            Assert.False(device.WasDeviceStarted);

            // Set again so the assert below shows that StartReconnecting itself clears the flag,
            // whatever the failed Start did to it.
            device.FunlinePropertiesSection.UseDeviceAddress = true;
            Commands.StartReconnecting(device);
            Assert.True(device.WasDeviceStarted);
            // Started yet still unconnected, since the port has no listener.
            Assert.False(device.FunlinePropertiesSection.IsConnected);
            Assert.False(device.FunlinePropertiesSection.UseDeviceAddress);
        }

        [Fact]
        public void AddressDateIdentificationAndBaptismReachTheTerminal()
        {
            var device = Started(ManagedDeviceType.LORRIVEXAccess);
            var terminal = TerminalOf(device);
            // The terminal's identification and baptism data are preset so the getters can be
            // checked to return exactly these objects.
            var identification = new TerminalIdentification();
            terminal.Identification = identification;
            terminal.BaptismData = new[] { "b1" };

            Assert.True(Commands.SetAddress(device, 5));
            // The numeric serial overload records serial, address and password in order: 1234 6
            // pw.
            Assert.True(Commands.SetAddressWithSerialNumber(device, 1234u, 6, "pw"));
            // The byte-array overload records both arrays in hyphenated hex: 01-02 and 03.
            Assert.True(Commands.SetAddressWithSerialNumber(device, new byte[] { 1, 2 }, 7, new byte[] { 3 }));
            Assert.True(Commands.SetDateAndTime(device, When));
            // Same checks the identical reference, not an equal copy.
            Assert.Same(identification, Commands.GetIdentification(device));
            Assert.Equal(new[] { "b1" }, Commands.GetBaptismData(device));
            Assert.True(Commands.ClearBaptismData(device));
            Assert.True(Commands.StartBaptism(device));

            // The section's address follows the last successful set, 7 from the byte-array
            // overload, not 5 or 6.
            Assert.Equal(7, device.FunlinePropertiesSection.Address);
            // Getters are recorded as commands too, and lines keep call order, so reordering the
            // calls above breaks this list.
            Assert.Equal(new[] { "SetAddress 5", "SetAddressWithSerialNumber 1234 6 pw", "SetAddressWithSerialNumber 01-02 7 03",
                "SetDateAndTime 2024-05-06T07:08:09", "GetIdentification", "GetBaptismData", "ClearBaptismData", "StartBaptism" },
                terminal.ReceivedCommands);
        }

        // Plain reset goes to the terminal; with the configuration port, the NTG configurator on 8208.
        [Fact]
        public void ResetGoesToTheTerminalOrThroughTheConfiguratorOnPort8208()
        {
            // A Cash device is used for the configurator path; its terminal is started on its own
            // listener.
            var device = Started(ManagedDeviceType.LORRIVEXCash);
            Listening(8208);

            // With the configuration-port flag, the reset goes through NTGConfigurator instead of
            // the terminal.
            Assert.True(Commands.Reset(device, true));
            // NTGConfigurator.ReceivedCommands is static and shared, so the test locks on
            // ConfigurationXml while reading it and checks only the last entry.
            lock (NTGConfigurator.ConfigurationXml)
            {
                Assert.Equal("ResetDevice 127.0.0.1:8208", NTGConfigurator.ReceivedCommands.Last());
            }
            // The configurator path leaves the terminal untouched.
            Assert.Empty(TerminalOf(device).ReceivedCommands);

            // Without the flag, Reset is forwarded to the terminal as the single line Reset.
            Assert.True(Commands.Reset(device));
            Assert.Equal(new[] { "Reset" }, TerminalOf(device).ReceivedCommands);
        }

        // A LORRIVEXTime is restarted over telnet on port 23 of its RemoteLocation; the peer checks each line.
        [Fact]
        public void ResetWithTheConfigurationPortRestartsATimeTerminalOverTelnet()
        {
            // The device keeps its default endpoint on port 1; the telnet restart targets port 23
            // of the same RemoteLocation.
            var device = Add(ManagedDeviceType.LORRIVEXTime);
            // Binding port 23 can need elevated rights on some systems, in which case the test
            // fails here.
            var listener = Listening(23);

            // Reset returns before the telnet exchange is checked; the listener then accepts the
            // pending connection.
            Assert.True(Commands.Reset(device, true));

            var accept = listener.AcceptTcpClientAsync();
            // The five-second bound turns a missing connection into a failure instead of a hang.
            Assert.True(accept.Wait(5000));
            using (var peer = accept.Result)
            {
                // The receive timeout makes ReadLine fail rather than block forever if the device
                // stops answering.
                peer.ReceiveTimeout = 5000;
                var stream = peer.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                var lines = new List<string>();
                // Seven prompts are written one at a time, and after each exactly one reply line
                // is read, so a reply added or removed shifts every later comparison.
                foreach (var prompt in new[] { "login: ", "Password: ", ">", ">", ">", ">", "To restart the terminal press y\r\n" })
                {
                    var bytes = Encoding.ASCII.GetBytes(prompt);
                    stream.Write(bytes, 0, bytes.Length);
                    lines.Add(reader.ReadLine());
                }

                // The first reply is the login name.
                Assert.Equal("service", lines[0]);
                // The password reply is only required to be non-empty; its value is not asserted.
                Assert.False(string.IsNullOrEmpty(lines[1]));
                // After the login and password replies, the five remaining lines must be the
                // directory changes, the restart command and the confirming y, in this order.
                Assert.Equal(new[] { "cd FlashFX", "cd Program Files", "cd tools", "restart.exe", "y" }, lines.Skip(2));
            }
            // The telnet path leaves the terminal's command list empty.
            Assert.Empty(TerminalOf(device).ReceivedCommands);
        }

        [Fact]
        public void BookingsAndCentralBookingsAreTakenOffTheTerminal()
        {
            var device = Started(ManagedDeviceType.LORRIVEXCentral);
            var terminal = TerminalOf(device);
            // Four distinct entries let each fetch be traced by reference: entries 0 to 3.
            var entries = Enumerable.Range(0, 4).Select(x => new BookingEntryLORRIVEXCentral()).ToArray();

            // No bookings are available before any are queued.
            Assert.False(Commands.AreBookingsAvailable(device));
            terminal.Bookings.AddRange(entries);
            Assert.True(Commands.AreBookingsAvailable(device));

            // GetBooking yields entries[0], and GetBookingRepeat yields that same entry again
            // instead of advancing.
            Assert.Same(entries[0], Commands.GetBooking(device));
            Assert.Same(entries[0], Commands.GetBookingRepeat(device));
            // The next fresh fetch moves on: GetBookings with a limit of 1 returns only
            // entries[1].
            Assert.Equal(new BookingEntry[] { entries[1] }, Commands.GetBookings(device, 1));
            // The central fetch and its repeat behave alike, both giving entries[2].
            Assert.Same(entries[2], Commands.GetCentralBooking(device));
            Assert.Same(entries[2], Commands.GetCentralBookingRepeat(device));
            // Clearing drops the leftover entries[3], so nothing is available afterwards.
            Assert.True(Commands.ClearBookings(device));
            Assert.False(Commands.AreBookingsAvailable(device));
            // An empty queue gives null, not an exception.
            Assert.Null(Commands.GetCentralBooking(device));
        }

        // A maxCount below 1 means no limit; three idle polls end it.
        [Fact]
        public void GetBookingsWithoutALimitTakesAllAndEndsAfterThreeIdlePolls()
        {
            // No Start is needed because the bookings are read from the terminal object directly.
            var device = Add(ManagedDeviceType.LORRIVEXAccess);
            var terminal = TerminalOf(device);
            terminal.Bookings.AddRange(new[] { new BookingEntry(), new BookingEntry() });

            // Run on a task with a five-second wait so a loop that never ends fails the test
            // instead of hanging it.
            var get = Task.Run(() => Commands.GetBookings(device, 0));
            Assert.True(get.Wait(5000));
            Assert.Equal(2, get.Result.Length);
            // A limit of 0 becomes int.MaxValue, 2147483647, for the first request; after two
            // entries arrive, the remaining count is 2147483647 - 2 = 2147483645, which the next
            // two requests repeat.
            Assert.Equal(new[] { "GetBookings 2147483647", "GetBookings 2147483645", "GetBookings 2147483645" }, terminal.ReceivedCommands);
        }

        [Fact]
        public void PropertiesSettingsReachTheTerminalAndReadBack()
        {
            // Created with address 0x12, then overwritten with 9 through the section below.
            var access = Add(ManagedDeviceType.LORRIVEXAccess, 1, 0x12);
            var properties = access.FunlinePropertiesSection;
            var terminal = TerminalOf(access);
            properties.TextEncoding = Encoding.UTF8;
            properties.Address = 9;
            properties.AutoReconnect = true;
            properties.AutoReconnectInterval = 11;
            properties.AutoReconnectInactivityInterval = 12;
            properties.OnlineMode = false;
            properties.IsSlave = true;
            properties.ResponseTimeout = 13;
            // Set on the terminal; the section reports only its message, the string "lost".
            terminal.LastException = new Exception("lost");

            Assert.Equal(Encoding.UTF8, terminal.DataEncoding);
            // Boxed values compare by type as well as value, so the address is cast to int and the
            // intervals are written as 11u and 12u to match the terminal's types.
            Assert.Equal(new object[] { 9, true, 11u, 12u, false, true, 13 }, new object[] { (int)terminal.Address, terminal.AutoReconnect,
                terminal.AutoReconnectInterval, terminal.AutoReconnectInactivityInterval, terminal.OnlineMode, terminal.IsSlave, terminal.ResponseTimeout });
            // Read back through the section: TerminalType follows the device type, RemoteLocation
            // is the creation host, and BookingsAvailable is false with no queued bookings.
            Assert.Equal(new object[] { Encoding.UTF8, 9, true, 11u, 12u, false, true, 13, FunLineHelper.TerminalTypes.Access, "127.0.0.1", "lost", false },
                new object[] { properties.TextEncoding, (int)properties.Address, properties.AutoReconnect, properties.AutoReconnectInterval,
                    properties.AutoReconnectInactivityInterval, properties.OnlineMode, properties.IsSlave, properties.ResponseTimeout,
                    properties.TerminalType, properties.RemoteLocation, properties.LastException, properties.BookingsAvailable });

            var time = Add(ManagedDeviceType.LORRIVEXTime);
            time.FunlinePropertiesSection.SendingPrice = true;
            // SendingPrice exists only on LORRIVEXTime terminals, so the terminal is cast to read
            // it.
            Assert.True(((LORRIVEXTime)TerminalOf(time)).SendingPrice);

            var vendo = Add(ManagedDeviceType.LORRIVEXVendo);
            vendo.FunlinePropertiesSection.UseDeviceAddress = true;
            vendo.FunlinePropertiesSection.UseMifareEmulation = true;
            // Both Vendo-only flags must reach the terminal and read back through the section.
            Assert.True(((LORRIVEXVendo)TerminalOf(vendo)).UseDeviceAddress && ((LORRIVEXVendo)TerminalOf(vendo)).UseMifareEmulation);
            Assert.True(vendo.FunlinePropertiesSection.UseDeviceAddress && vendo.FunlinePropertiesSection.UseMifareEmulation);

            var vending = Add(ManagedDeviceType.LORRIVEXVending6100);
            ((LORRIVEXVending6100)TerminalOf(vending)).VendingTerminalDisabled = true;
            Assert.True(vending.FunlinePropertiesSection.IsLorrivexVending6100TerminalDisabled);
        }

        // Without a terminal every property reads its default and writes are dropped; the lookup is
        // repeated, so the section works once the device is added.
        [Fact]
        public void PropertiesWithoutATerminalReadDefaultsUntilTheDeviceIsAdded()
        {
            // Registered by hand because this test creates the device without Add.
            _adapter = RegisterAdapter();
            // Created but not yet added, so the engine has no terminal for it.
            var device = Engine.CreateFunlineDevice(ManagedDeviceType.LORRIVEXVending6100, "owner", "127.0.0.1", 1, 0x12);
            var properties = device.FunlinePropertiesSection;
            // With no terminal the write is dropped, and the read below gives the default 0, not
            // 9.
            properties.Address = 9;

            Assert.Equal(0, properties.Address);

            // Adding the device creates its terminal; the same section object now finds it on its
            // next lookup.
            Assert.True(Engine.AddManagedDevice(IdOf(_adapter), device, "v1"));
            // Reads the 0x12 given at creation, confirming that the earlier write of 9 was not
            // kept.
            Assert.Equal(0x12, properties.Address);
            // On a 6100 the flag reads false, not null, once the terminal exists.
            Assert.False(properties.IsLorrivexVending6100TerminalDisabled);
        }

        // Settings of one terminal type read their default on another and drop writes.
        [Fact]
        public void TypeBoundPropertiesReadDefaultsOnOtherTerminalTypes()
        {
            var device = Add(ManagedDeviceType.LORRIVEXCash);
            var properties = device.FunlinePropertiesSection;
            // The terminal's current encoding is captured before the write attempt.
            var encoding = TerminalOf(device).DataEncoding;
            properties.TextEncoding = Encoding.UTF32;
            properties.SendingPrice = true;
            properties.UseDeviceAddress = true;
            properties.UseMifareEmulation = true;

            // Same shows the UTF-32 write was dropped and the original encoding object remains.
            Assert.Same(encoding, properties.TextEncoding);
            Assert.False(properties.SendingPrice || properties.UseDeviceAddress || properties.UseMifareEmulation);
            // The 6100-only flag reads null on other terminal types.
            Assert.Null(properties.IsLorrivexVending6100TerminalDisabled);
        }

        // Info and centre status commands, and direct access control
        [Theory]
        [InlineData(ManagedDeviceType.LORRIVEXAccess, "BeginSendInfo")]
        [InlineData(ManagedDeviceType.LORRIVEXAccess, "BeginSendInfoExtended")]
        [InlineData(ManagedDeviceType.LORRIVEXAccess, "BeginSendInfoExtendedWithAccountNumber")]
        [InlineData(ManagedDeviceType.LORRIVEXAccess, "BeginSendCenterStatus", "BeginSendCenterStatus 01-02 hi True 2")]
        [InlineData(ManagedDeviceType.LORRIVEXAccess, "BeginSendCenterStatusExtended")]
        [InlineData(ManagedDeviceType.LORRIVEXAccess, "BeginSendCenterStatusExtendedWithAccountNumber")]
        [InlineData(ManagedDeviceType.LORRIVEXCentral, "BeginSendCenterStatus", "BeginSendCenterStatus 01-02 hi True 2")]
        [InlineData(ManagedDeviceType.LORRIVEXCentral, "BeginSendCenterStatusExtended")]
        [InlineData(ManagedDeviceType.LORRIVEXCentral, "BeginSendCenterInfoExtended")]
        [InlineData(ManagedDeviceType.LORRIVEXCentral, "BeginSendCenterInfoExtendedWithAccountNumber")]
        [InlineData(ManagedDeviceType.LORRIVEXAccess, "ExecuteDirectAccessControl", "ExecuteDirectAccessControl")]
        [InlineData(ManagedDeviceType.LORRIVEXCentral, "ExecuteDirectAccessControl", "ExecuteDirectAccessControl")]
        [InlineData(ManagedDeviceType.LORRIVEXReturn, "ExecuteDirectAccessControl", "ExecuteDirectReturnControl")]
        public void InfoAndCentreStatusCommandsReachTheirTerminal(ManagedDeviceType type, string command, string expected = null)
        {
            // Without an explicit expectation the prefix is the command name plus the shared card,
            // text and flag, for example "BeginSendInfo 01-02 hi True". On a Return terminal
            // ExecuteDirectAccessControl is recorded as ExecuteDirectReturnControl.
            AssertForwarded(type, command, expected ?? command + " 01-02 hi True");
        }

        [Fact]
        public void LockerPermissionCommandsReachTheCentralTerminal()
        {
            // Locker permission commands need a Central terminal; on an Access terminal they are
            // refused, as the last theory shows.
            var device = Add(ManagedDeviceType.LORRIVEXCentral);
            var p = new[] { new CardPermission(), new CardPermission(), new CardPermission() };

            // The bracketed number is the list's length: two permissions here, one in each of the
            // next two calls.
            Commands.AppendPermissions(device, 1, new List<CardPermission>() { p[0], p[1] });
            Commands.ClearUIDPermissions(device, 1, new List<CardPermission>() { p[0] });
            Commands.OverWriteLockersPermissions(device, 1, new List<CardPermission>() { p[2] });
            Commands.GetPermissions(device, 1);
            Commands.ClearAllPermissions(device, 1);

            Assert.Equal(new[] { "AppendPermissions 1 [2]", "ClearUIDPermissions 1 [1]", "OverWriteLockersPermissions 1 [1]",
                "GetPermissions 1", "ClearAllPermissions 1" }, TerminalOf(device).ReceivedCommands);
        }

        // Cash, LCD, buzzer, time and custom dialog commands
        [Theory]
        [InlineData(ManagedDeviceType.LORRIVEXCash, "BeginCashValueQuery", "BeginCashValueQuery")]
        [InlineData(ManagedDeviceType.LORRIVEXCash, "BeginLimitCollect", "BeginLimitCollect 7")]
        [InlineData(ManagedDeviceType.LORRIVEXInfo, "BeginSetLCDMessage", "BeginSetLCDMessage 01-02")]
        [InlineData(ManagedDeviceType.LORRIVEXReturn, "BeginBuzzerControl", "BeginBuzzerControl 00:00:02")]
        [InlineData(ManagedDeviceType.LORRIVEXTime, "BeginSetTime", "BeginSetTime 2024-05-06T07:08:09 3 4 5")]
        [InlineData(ManagedDeviceType.LORRIVEXTime, "BeginSetTimeWithLockMode", "BeginSetTimeWithLockMode 2024-05-06T07:08:09 3 4 5 2")]
        [InlineData(ManagedDeviceType.LORRIVEXVendo, "BeginCustomDialog", "BeginCustomDialog 01-02 True 9")]
        public void CashDisplayBuzzerTimeAndDialogCommandsReachTheirTerminal(ManagedDeviceType type, string command, string expected)
        {
            // Each case pairs the only terminal type accepting the command with its recorded
            // prefix, for example BeginLimitCollect 7 for the amount 7.
            AssertForwarded(type, command, expected);
        }

        // Each Vendo command reaches the terminal and returns the terminal's answer
        [Theory]
        [InlineData("SendSynchronize", "SendSynchronize")]
        [InlineData("SendListGetEntry", "SendListGetEntry 1 2")]
        [InlineData("SendPriceListAddEntry", "SendPriceListAddEntry 1 2 300")]
        [InlineData("SendPriceListDeleteEntry", "SendPriceListDeleteEntry 1 2 300")]
        [InlineData("SendBlackListAddEntry", "SendBlackListAddEntry 77")]
        [InlineData("SendBlackListDeleteEntry", "SendBlackListDeleteEntry 77")]
        [InlineData("SendDeleteCompleteList", "SendDeleteCompleteList 1")]
        [InlineData("SendGetListStatus", "SendGetListStatus 1")]
        [InlineData("SendGetEventStatus", "SendGetEventStatus")]
        [InlineData("SendGetFirstEvent", "SendGetFirstEvent")]
        [InlineData("SendDeleteFirstEvent", "SendDeleteFirstEvent")]
        [InlineData("SendGetStatus", "SendGetStatus")]
        [InlineData("SendControl", "SendControl True")]
        [InlineData("SendGetReaderData", "SendGetReaderData 1")]
        [InlineData("SendPutReaderData", "SendPutReaderData 2024-05-06T07:08:09")]
        public void VendoCommandsReturnTheTerminalsAnswer(string command, string expected)
        {
            var device = Add(ManagedDeviceType.LORRIVEXVendo);
            var terminal = (LORRIVEXVendo)TerminalOf(device);
            // Each answer is assigned to the terminal and collected at once, so the result of any
            // Send can be looked up in one array.
            var answers = new object[] { terminal.SynchronizeAnswer = new SynchronizeLORRIVEXVendoResult(), terminal.ListAnswer = new ListLORRIVEXVendoResult(),
                terminal.EventAnswer = new EventLORRIVEXVendoResult(), terminal.StatusAnswer = new GetStatusLORRIVEXVendoResult(),
                terminal.ControlAnswer = new ControlLORRIVEXVendoResult(), terminal.ReaderDataAnswer = new GetReaderDataLORRIVEXVendoResult(),
                terminal.PutReaderDataAnswer = new PutReaderDataLORRIVEXVendoResult() };

            // The returned object must be one of the preset answers, whichever field the command
            // uses.
            Assert.Contains(Send(command, device), answers);
            // Exactly one line is recorded per Vendo command.
            Assert.Equal(new[] { expected }, terminal.ReceivedCommands);
        }

        // The vend cycle on a Vending 6100 and a Galdaza, and the 6100's administration
        [Theory]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100, "BeginPrepareIteration", "BeginPrepareIteration 1 [1]")]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100Galdaza, "BeginPrepareIteration", "BeginPrepareIteration 1 [1]")]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100, "BeginAbortVend", "BeginAbortVend 1")]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100Galdaza, "BeginAbortVend", "BeginAbortVend 1")]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100, "BeginRevalueAmountVend", "BeginRevalueAmountVend 1 2 300")]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100Galdaza, "BeginRevalueAmountVend", "BeginRevalueAmountVend 1 2 300")]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100, "BeginMifareUnknownSectorErrorVend", "BeginMifareUnknownSectorErrorVend 1 2 01-02")]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100Galdaza, "BeginMifareUnknownSectorErrorVend", "BeginMifareUnknownSectorErrorVend 1 2 01-02")]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100Galdaza, "BeginSetReaderMode", "BeginSetReaderMode 1")]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100Galdaza, "BeginGoChargingTime", "BeginGoChargingTime")]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100, "LorrivexVending6100GetJournal", "GetJournal 4")]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100, "ExecuteDirectVending6100Control", "ExecuteDirectAccessControl 123456 1.5 30 t")]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100, "LorrivexVending6100SetPriceList", "SetPriceList 4 1 2 [1]")]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100, "LorrivexVending6100ResetMDB", "ResetMDB 1")]
        public void VendingCommandsReachTheirTerminal(ManagedDeviceType type, string command, string expected)
        {
            // Some 6100 commands are recorded under other names: LorrivexVending6100GetJournal as
            // GetJournal 4, and ExecuteDirectVending6100Control as ExecuteDirectAccessControl with
            // its four arguments.
            AssertForwarded(type, command, expected);
        }

        // An unmanaged device is rejected, the error recorded and rethrown; the 6100 commands ignore it.
        [Theory]
        [InlineData("Start", typeof(ArgumentException))]
        [InlineData("StartReconnecting", typeof(ArgumentException))]
        [InlineData("Stop", typeof(ArgumentException))]
        [InlineData("SetAddress", typeof(ArgumentException))]
        [InlineData("Reset", typeof(ArgumentException))]
        [InlineData("GetBookings", typeof(ArgumentException))]
        [InlineData("GetCentralBooking", typeof(ArgumentException))]
        [InlineData("ExecuteDirectAccessControl", typeof(ArgumentException))]
        [InlineData("SendGetStatus", typeof(ArgumentException))]
        [InlineData("BeginSendInfo", typeof(Exception))]
        [InlineData("BeginBuzzerControl", typeof(Exception))]
        [InlineData("BeginSendCenterInfoExtended", typeof(Exception))]
        [InlineData("BeginAbortVend", typeof(Exception))]
        [InlineData("LorrivexVending6100ResetMDB", null)]
        public void AnUnmanagedDeviceIsRejectedRecordedAndRethrown(string command, Type expected)
        {
            // A managed 6100 is added first so the adapter exists and the engine has at least one
            // managed device.
            Add(ManagedDeviceType.LORRIVEXVending6100);
            // Created with the same endpoint but never added, so the engine does not manage it.
            var unmanaged = (DeviceInformation)Engine.CreateFunlineDevice(ManagedDeviceType.LORRIVEXVending6100, "owner", "127.0.0.1", 1);
            // Cleared so the assert below sees only this command's effect.
            Engine.LastCommandException = null;

            // Record.Exception returns the thrown exception, or null when the call completes.
            var thrown = Record.Exception(() => Send(command, unmanaged));

            // The exact type is compared, so typeof(Exception) matches only the base type; a null
            // expectation means the call must not throw.
            Assert.Equal(expected, thrown?.GetType());
            // Whatever was thrown must be the very object recorded; when nothing was thrown,
            // nothing may be recorded.
            Assert.Same(thrown, Engine.LastCommandException);
        }

        // A command meant for another terminal type is refused; only the 6100 commands leave it unrecorded.
        [Theory]
        [InlineData(ManagedDeviceType.LORRIVEXCash, "ExecuteDirectAccessControl", typeof(ArgumentOutOfRangeException))]
        [InlineData(ManagedDeviceType.LORRIVEXAccess, "AppendPermissions", typeof(ArgumentOutOfRangeException))]
        [InlineData(ManagedDeviceType.LORRIVEXAccess, "ClearAllPermissions", typeof(ArgumentOutOfRangeException))]
        [InlineData(ManagedDeviceType.LORRIVEXAccess, "GetPermissions", typeof(ArgumentOutOfRangeException))]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100, "SendSynchronize", typeof(ArgumentOutOfRangeException))]
        [InlineData(ManagedDeviceType.LORRIVEXCentral, "BeginSendInfo", typeof(Exception))]
        [InlineData(ManagedDeviceType.LORRIVEXCentral, "BeginSendCenterStatusExtendedWithAccountNumber", typeof(Exception))]
        [InlineData(ManagedDeviceType.LORRIVEXCash, "BeginSendCenterStatus", typeof(Exception))]
        [InlineData(ManagedDeviceType.LORRIVEXAccess, "BeginBuzzerControl", typeof(Exception))]
        [InlineData(ManagedDeviceType.LORRIVEXAccess, "BeginSetTimeWithLockMode", typeof(Exception))]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100, "BeginSetReaderMode", typeof(Exception))]
        [InlineData(ManagedDeviceType.LORRIVEXVendo, "BeginPrepareIteration", typeof(Exception))]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100Galdaza, "LorrivexVending6100GetJournal", null)]
        [InlineData(ManagedDeviceType.LORRIVEXVending6100Galdaza, "ExecuteDirectVending6100Control", null)]
        public void ACommandForAnotherTerminalTypeIsRefused(ManagedDeviceType type, string command, Type recorded)
        {
            var device = Add(type);
            // Cleared so only this command's outcome is recorded.
            Engine.LastCommandException = null;

            var thrown = Record.Exception(() => Send(command, device));

            // A null recorded value still expects a plain Exception to be thrown, as for the two
            // 6100 commands sent to a Galdaza.
            Assert.Equal(recorded ?? typeof(Exception), thrown?.GetType());
            // When recorded is null, the thrown exception must stay unrecorded; otherwise the
            // recorded one must be the thrown object.
            Assert.Same(recorded == null ? null : thrown, Engine.LastCommandException);
            // A refused command never reaches the terminal.
            Assert.Empty(TerminalOf(device).ReceivedCommands);
        }
    }
}

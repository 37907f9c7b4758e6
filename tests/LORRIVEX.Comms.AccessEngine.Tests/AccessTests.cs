/*
 * Tests of how the access engine handles GATSTX70 access devices. Each test builds a device
 * descriptor through Engine.CreateAccessDevice and usually adds it under an adapter from
 * RegisterAdapter. Commands then go through the engine's AccessCommandsSection, and the test
 * checks the lines the GATSTX70 terminal recorded in ReceivedCommands. Traffic in the other
 * direction is driven by calling the terminal's callbacks directly. Adapters are NSubstitute
 * substitutes: Returns sets what the owner's AccessEventSection answers, and Received counts what
 * each adapter was sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Data;
using LORRIVEX.Comms.Devices.Access;
using LORRIVEX.Comms.Devices.Access.EventArguments;
using LORRIVEX.Comms.Devices.Access.Results;
using NSubstitute;
using Xunit;

namespace LORRIVEX.Comms.AccessEngine.Tests
{
    public class AccessTests : EngineTest
    {
        /// <summary>
        /// The cast exposes the concrete section's command methods; if the engine held another
        /// section type, every test using this would fail with InvalidCastException.
        /// </summary>
        private AccessCommandsSection Commands
        {
            get { return (AccessCommandsSection)Engine.AccessCommandsSection; }
        }

        /// <summary>
        /// The descriptor gets terminal address 7 and FIU identification on, as the first test's
        /// definition check shows. A fresh GUID name keeps each added device distinct, and the add
        /// must succeed before any test goes on.
        /// </summary>
        private DeviceInformation AddGatstx70(IAccessEngineAdapter owner, int port = 8226)
        {
            var device = (DeviceInformation)Engine.CreateAccessDevice(ManagedDeviceType.GATSTX70, "owner", "127.0.0.1", port, 7, true);
            Assert.True(Engine.AddManagedDevice(IdOf(owner), device, Guid.NewGuid().ToString()));
            return device;
        }

        /// <summary>
        /// The cast gives access to the GATSTX70 terminal's recorded commands and to its callbacks,
        /// which the tests call as if the terminal raised them.
        /// </summary>
        private GATSTX70 TerminalOf(IDeviceInformation device)
        {
            return (GATSTX70)Engine.GetAccessTerminal(device);
        }

        [Fact]
        public void AddedGatstx70CarriesTheDescriptorAndStartsStopsAgainstItsEndpoint()
        {
            var adapter = RegisterAdapter();
            var listener = Listen();
            try
            {
                // "localhost" is resolved when the descriptor is created, so the extension holds
                // IPAddress.Loopback rather than the name.
                var device = Engine.CreateAccessDevice(ManagedDeviceType.GATSTX70, "owner", "localhost", PortOf(listener), 7, true);
                Assert.Equal(IPAddress.Loopback, device.AccessDeviceExtension.IpAddress);
                Assert.True(Engine.AddManagedDevice(IdOf(adapter), device, "stx-1"));

                var definition = TerminalOf(device).TerminalDefinition;
                // The name "stx-1" passed to AddManagedDevice ends up as both TerminalName and
                // TerminalIdentification. The other values come straight from CreateAccessDevice:
                // port, address 7 as a byte, and FIU identification true.
                Assert.Equal(new object[] { IPAddress.Loopback, PortOf(listener), (byte)7, true, "stx-1", "stx-1" },
                    new object[] { definition.TerminalIPAddress, definition.TerminalPort, definition.TerminalAddress,
                        definition.UseFIUIdentification, definition.TerminalName, definition.TerminalIdentification });

                Assert.True(Commands.Start(device));
                // Accepting a client within 5000 ms proves that Start really opened a TCP
                // connection to the listener's endpoint.
                Assert.True(listener.AcceptTcpClientAsync().Wait(5000));
                Assert.True(device.WasDeviceStarted);
                Commands.GetDeviceInformation(device);
                Assert.True(Commands.Stop(device));

                Assert.False(device.WasDeviceStarted);
                Assert.False(TerminalOf(device).IsConnected);
                // Only GetDeviceInformation appears in the log; Start and Stop change the
                // connection but leave no line in ReceivedCommands.
                Assert.Equal(new[] { "GetDeviceInformation" }, TerminalOf(device).ReceivedCommands);
            }
            finally
            {
                // Stopping the listener in finally frees the port even when an assert above fails.
                listener.Stop();
            }
        }

        [Fact]
        public void CreateAccessDeviceGivesNullWhenTheHostCannotResolve()
        {
            // A name over 255 characters fails before any lookup, so nothing leaves the machine.
            Assert.Null(Engine.CreateAccessDevice(ManagedDeviceType.GATSTX70, "owner", new string('a', 300)));
            // The engine swallows the failure, returns null and keeps the exception in
            // LastAccessEngineException.
            Assert.IsType<ArgumentOutOfRangeException>(Engine.LastAccessEngineException);
        }

        [Fact]
        public void FailedStartLeavesTheDeviceNotStarted()
        {
            // The listener is opened only to get a free port and is stopped at once, so nothing
            // listens there when Start tries to connect.
            var listener = Listen();
            int port = PortOf(listener);
            listener.Stop();
            var device = AddGatstx70(RegisterAdapter(), port);

            Assert.False(Commands.Start(device));

            Assert.False(device.WasDeviceStarted);
            // A failed Start leaves its exception on the device's properties section rather than
            // throwing.
            Assert.NotNull(device.AccessPropertiesSection.LastException);
        }

        [Fact]
        public void TerminalCommandsReachTheTerminal()
        {
            var device = AddGatstx70(RegisterAdapter());

            Commands.SendCardInformation(new byte[] { 1, 2 }, "hello", true, false, true, device);
            Commands.SendCardInformation(new byte[] { 3 }, "no", false, true, false, device);
            Commands.Upgrade(device);
            Commands.ModeChanged(TerminalOperationModes.Standalone, device);
            Commands.TemperatureRequest(device);
            Commands.TerminalInformationRequest(device);

            // The byte array is written with dashes, for example { 1, 2 } as 01-02. The third and
            // fourth bools form GrantStatus and the fifth follows it, so (true, false, true) gives
            // "GrantStatus(True,False) True".
            Assert.Equal(new[]
            {
                "BeginSendTerminalEventInfo 01-02 hello GrantStatus(True,False) True",
                "BeginSendTerminalEventInfo 03 no GrantStatus(False,True) False",
                "BeginUpgrade",
                "BeginModeChanged Standalone",
                "BeginTemperatureRequest",
                "BeginTerminalInformationRequest",
            }, TerminalOf(device).ReceivedCommands);
        }

        [Fact]
        public void NullDeviceTargetsTheAccessTerminalThere()
        {
            var device = AddGatstx70(RegisterAdapter());

            // Only one device is added here, and a null device still sends Upgrade to that
            // device's terminal.
            Commands.Upgrade(null);

            Assert.Equal(new[] { "BeginUpgrade" }, TerminalOf(device).ReceivedCommands);
        }

        [Fact]
        public void FingerprintCommandsReachTheTerminalAndReturnItsAnswer()
        {
            var device = AddGatstx70(RegisterAdapter());

            // The expected states are this terminal's own answers; FingerprintDeletePerson
            // answering Failed shows the result is passed through rather than fixed to Success.
            Assert.Equal(FingerprintUpdateResultState.Success, Commands.FingerprintUpdate(device, "p1", "t1", "t2", "t3", "t4"));
            Assert.Equal(FingerprintDeletePersonResultState.Failed, Commands.FingerprintDeletePerson(device, "p2"));
            Assert.Equal(FingerprintDatabaseClearResultState.Success, Commands.ClearOrInitializeFingerprintDatabase(device));

            Assert.Equal(new[] { "FingerprintUpdate p1 t1 t2 t3 t4", "FingerprintDeletePerson p2", "ClearOrInitializeFingerprintDatabase" },
                TerminalOf(device).ReceivedCommands);
        }

        /// <summary>
        /// Maps each command name to a call with fixed arguments so one theory can run every
        /// command. The keys must match the InlineData strings exactly, or the lookup throws
        /// KeyNotFoundException before the command is even called.
        /// </summary>
        private static readonly Dictionary<string, Action<AccessCommandsSection, DeviceInformation>> AllCommands =
            new Dictionary<string, Action<AccessCommandsSection, DeviceInformation>>
            {
                { "Start", (c, d) => c.Start(d) },
                { "Stop", (c, d) => c.Stop(d) },
                { "GetDeviceInformation", (c, d) => c.GetDeviceInformation(d) },
                { "ClearOrInitializeFingerprintDatabase", (c, d) => c.ClearOrInitializeFingerprintDatabase(d) },
                { "FingerprintUpdate", (c, d) => c.FingerprintUpdate(d, "p", "1", "2", "3", "4") },
                { "FingerprintDeletePerson", (c, d) => c.FingerprintDeletePerson(d, "p") },
                { "SendCardInformation", (c, d) => c.SendCardInformation(new byte[] { 1 }, "m", true, false, false, d) },
                { "Upgrade", (c, d) => c.Upgrade(d) },
                { "ModeChanged", (c, d) => c.ModeChanged(TerminalOperationModes.IO, d) },
                { "TemperatureRequest", (c, d) => c.TemperatureRequest(d) },
                { "TerminalInformationRequest", (c, d) => c.TerminalInformationRequest(d) },
            };

        [Theory]
        [InlineData("Start")]
        [InlineData("Stop")]
        [InlineData("GetDeviceInformation")]
        [InlineData("ClearOrInitializeFingerprintDatabase")]
        [InlineData("FingerprintUpdate")]
        [InlineData("FingerprintDeletePerson")]
        [InlineData("SendCardInformation")]
        [InlineData("Upgrade")]
        [InlineData("ModeChanged")]
        [InlineData("TemperatureRequest")]
        [InlineData("TerminalInformationRequest")]
        public void CommandForAnUnmanagedDeviceIsRecordedAndRethrown(string command)
        {
            // The device is created but never added, so no command can reach a terminal for it.
            var unmanaged = (DeviceInformation)Engine.CreateAccessDevice(ManagedDeviceType.GATSTX70, "owner", "127.0.0.1");

            var thrown = Record.Exception(() => AllCommands[command](Commands, unmanaged));

            Assert.NotNull(thrown);
            // Assert.Same proves the engine rethrows the very exception it stored in
            // LastCommandException, not a wrapper or a copy.
            Assert.Same(thrown, Engine.LastCommandException);
        }

        [Fact]
        public void PropertiesSectionSettingsReachTheTerminalAndReadBack()
        {
            var device = AddGatstx70(RegisterAdapter());
            var properties = device.AccessPropertiesSection;
            var terminal = TerminalOf(device);

            properties.AutoReconnect = true;
            properties.AutoReconnectIntervall = 11;
            properties.ConnectionTestIntervall = 12;
            properties.ResponseTimeout = 13;

            // The values are set as ints but the terminal holds them as uint. Boxed values are
            // compared, so 11 must be written 11u; an int 11 would not equal a uint 11 here.
            Assert.Equal(new object[] { true, 11u, 12u, 13u }, new object[] { terminal.AutoReconnect, terminal.AutoReconnectIntervall, terminal.ConnectionTestIntervall, terminal.ResponseTimeout });
            Assert.Equal(new object[] { true, 11u, 12u, 13u }, new object[] { properties.AutoReconnect, properties.AutoReconnectIntervall, properties.ConnectionTestIntervall, properties.ResponseTimeout });
            // Assert.Same shows the section hands out the terminal's own objects, not copies.
            Assert.Same(terminal.TerminalDefinition, properties.TerminalDefinition);
            Assert.Same(terminal.DataEncoding, properties.DataEncoding);
        }

        [Fact]
        public void PropertiesSectionOfAnUnaddedDeviceReadsDefaultsAndRefusesSettings()
        {
            var properties = Engine.CreateAccessDevice(ManagedDeviceType.GATSTX70, "owner", "127.0.0.1").AccessPropertiesSection;

            Assert.False(properties.IsConnected);
            Assert.Null(properties.TerminalDefinition);
            // Assert.Throws matches the exact type, so the setter must throw a plain Exception; a
            // derived type would fail the test.
            Assert.Throws<Exception>(() => properties.ResponseTimeout = 1);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TerminalRequestsAreAnsweredByTheOwnerAndOthersOnlyNotified(bool notifyAll)
        {
            var owner = RegisterAdapter();
            var other = RegisterAdapter();
            var device = AddGatstx70(owner);
            device.SendNotificationsToAllAdapters = notifyAll;
            var terminal = TerminalOf(device);
            var events = owner.AccessEventSection;
            var verify = new VerifyInfoGATSTX70Result();
            var fingerprint = new FingerprintRequestGATSTX70Result();
            var enrollment = new FingerprintEnrollmentGATSTX70Result();
            var bookingRequest = new BookingRequestGATSTX70Result();
            var booking = new BookingGATSTX70Result();
            var balances = new BalancesRequestGATSTX70Result();
            // Only the owner's event section is told what to return; the others get no setup, so
            // any answer to the terminal can only come from the owner.
            events.GATSTX70VerifyInfoRequest(device, Arg.Any<VerifyInfoGATSTX70EventArgs>()).Returns(verify);
            events.GATSTX70FingerprintRequestRequest(device, Arg.Any<FingerprintRequestGATSTX70EventArgs>()).Returns(fingerprint);
            events.GATSTX70FingerprintEnrollmentRequest(device, Arg.Any<FingerprintEnrollmentGATSTX70EventArgs>()).Returns(enrollment);
            events.GATSTX70BookingRequestRequest(device, Arg.Any<BookingRequestGATSTX70EventArgs>()).Returns(bookingRequest);
            events.GATSTX70BookingRequest(device, Arg.Any<BookingGATSTX70EventArgs>()).Returns(booking);
            events.GATSTX70BalancesRequestRequest(device, Arg.Any<BalancesRequestGATSTX70EventArgs>()).Returns(balances);

            // Each callback must hand the terminal the very result object the owner returned.
            Assert.Same(verify, terminal.VerifyInfo(terminal, new VerifyInfoGATSTX70EventArgs()));
            Assert.Same(fingerprint, terminal.FingerprintRequest(terminal, new FingerprintRequestGATSTX70EventArgs()));
            Assert.Same(enrollment, terminal.FingerprintEnrollment(terminal, new FingerprintEnrollmentGATSTX70EventArgs()));
            Assert.Same(bookingRequest, terminal.BookingRequest(terminal, new BookingRequestGATSTX70EventArgs()));
            Assert.Same(booking, terminal.Booking(terminal, new BookingGATSTX70EventArgs()));
            Assert.Same(balances, terminal.BalancesRequest(terminal, new BalancesRequestGATSTX70EventArgs()));

            // With notifyAll set, each of the six request types sends one notification to the
            // other adapter (6 calls); without it, that adapter gets none.
            int expected = notifyAll ? 1 : 0;
            var others = other.AccessEventSection;
            others.Received(expected).GATSTX70VerifyInfoNotification(device, Arg.Any<VerifyInfoGATSTX70EventArgs>());
            others.Received(expected).GATSTX70FingerprintRequestNotification(device, Arg.Any<FingerprintRequestGATSTX70EventArgs>());
            others.Received(expected).GATSTX70FingerprintEnrollmentNotification(device, Arg.Any<FingerprintEnrollmentGATSTX70EventArgs>());
            others.Received(expected).GATSTX70BookingRequestNotification(device, Arg.Any<BookingRequestGATSTX70EventArgs>());
            others.Received(expected).GATSTX70BookingNotification(device, Arg.Any<BookingGATSTX70EventArgs>());
            others.Received(expected).GATSTX70BalancesRequestNotification(device, Arg.Any<BalancesRequestGATSTX70EventArgs>());
            Assert.Equal(6 * expected, others.ReceivedCalls().Count());
            // The owner gets exactly the six Request calls and no Notification calls on top of
            // them, whatever notifyAll is.
            Assert.Equal(6, events.ReceivedCalls().Count());
        }

        [Fact]
        public void FailingAnsweringAdapterGivesTheTerminalNullAndIsRecorded()
        {
            var owner = RegisterAdapter();
            var device = AddGatstx70(owner);
            var failure = new InvalidOperationException("adapter failed");
            // The substitute throws when the engine asks the owner to answer this booking request.
            owner.AccessEventSection.GATSTX70BookingRequestRequest(device, Arg.Any<BookingRequestGATSTX70EventArgs>()).Returns(x => { throw failure; });
            var terminal = TerminalOf(device);

            // The failure does not reach the terminal: it gets null, and the exception is kept in
            // LastEventException.
            Assert.Null(terminal.BookingRequest(terminal, new BookingRequestGATSTX70EventArgs()));
            Assert.Same(failure, Engine.LastEventException);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TerminalNotificationsReachTheOwnerAndOthersOnlyWhenAllAreNotified(bool notifyAll)
        {
            var owner = RegisterAdapter();
            var other = RegisterAdapter();
            var device = AddGatstx70(owner);
            device.SendNotificationsToAllAdapters = notifyAll;
            var terminal = TerminalOf(device);

            // The name and address given with the connection callbacks are not forwarded; the
            // notifications checked below carry only the device.
            terminal.TerminalConnectionLost(terminal, "n", "127.0.0.1");
            terminal.TerminalConnectionReopened(terminal, "n", "127.0.0.1");
            terminal.DeviceInformationReceived(terminal, "version 2");
            terminal.ConnectionClosed(terminal);
            terminal.CommunicationDebug(terminal, true, "frame");

            foreach (var adapter in new[] { owner, other })
            {
                // The owner is notified in both cases; the other adapter only when notifyAll is
                // true, so expected is 1 for it with true and 0 with false.
                int expected = adapter == owner || notifyAll ? 1 : 0;
                adapter.AccessEventSection.Received(expected).TerminalConnectionLostNotification(device);
                adapter.AccessEventSection.Received(expected).TerminalConnectionReopenedNotification(device);
                adapter.AccessEventSection.Received(expected).DeviceInformationReceivedNotification(device, "version 2");
                // ConnectionClosed and CommunicationDebug go to the adapter itself rather than to
                // its AccessEventSection.
                adapter.Received(expected).ConnectionClosed(device);
                adapter.Received(expected).CommunicationDebug(device, true, "frame");
            }
        }
    }
}

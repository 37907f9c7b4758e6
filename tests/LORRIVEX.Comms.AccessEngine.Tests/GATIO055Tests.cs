/*
 * Checks the engine's GATIO055 command section against a device whose endpoint is a loopback
 * listener made for each test. AddController adds a device under a newly registered substitute
 * adapter. The tests then drive it through StartDevice, SetRelayState, GetRelayStates and
 * StopDevice, checking the return values and the command log of the controller the engine keeps
 * for that device. A device that is created but never added stands for an unknown device: the
 * section is expected to answer false or null for it rather than throw.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Devices.GATIO055;
using Xunit;

namespace LORRIVEX.Comms.AccessEngine.Tests
{
    public class GATIO055Tests : EngineTest
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own listener on a
        /// free port.
        /// </summary>
        private readonly TcpListener _listener = Listen();

        private IGATIO055CommandsSection Commands
        {
            get { return Engine.GATIO055CommandsSection; }
        }

        /// <summary>
        /// A port of 0 means the shared listener; any other value lets a test point the device at a
        /// port where nothing listens.
        /// </summary>
        private IDeviceInformation AddController(int port = 0)
        {
            var device = Engine.CreateGATIO055Device(ManagedDeviceType.ExternalIO_055, "owner", "127.0.0.1",
                (uint)(port == 0 ? PortOf(_listener) : port));
            Assert.True(Engine.AddManagedDevice(IdOf(RegisterAdapter()), device, Guid.NewGuid().ToString()));
            return device;
        }

        private GATIO055Controller ControllerOf(IDeviceInformation device)
        {
            return Engine.GetGATIO055Controller(device);
        }

        public override void Dispose()
        {
            // The engine's devices and adapters are torn down before the listener they connect to
            // goes away.
            base.Dispose();
            _listener.Stop();
        }

        [Fact]
        public void StartSetRelaysReadTheirStatesAndStop()
        {
            var device = AddController();
            var controller = ControllerOf(device);

            Assert.True(Commands.StartDevice(device));
            Assert.True(Commands.SetRelayState(device, 2, true, 5));
            Assert.True(Commands.SetRelayState(device, 3, false, 7));
            var states = Commands.GetRelayStates(device);

            // Each relay's number, state and pulse come back as set, for example relay 3 as "3
            // False 7".
            Assert.Equal(new[] { "2 True 5", "3 False 7" }, states.Select(x => x.RelayNumber + " " + x.IsActive + " " + x.PulseInSeconds));
            Assert.Equal(new[] { "setRelayOn 2 5", "setRelayOff 3 7", "GetRelayStates" }, controller.ReceivedCommands);
            Assert.True(device.WasDeviceStarted);
            Assert.True(Commands.StopDevice(device));
        }

        [Fact]
        public void StartWithTheReconnectLoopConnectsButReturnsFalse()
        {
            var device = AddController();

            // With the reconnect flag set, StartDevice is expected to return false even though the
            // device still ends up started and usable.
            Assert.False(Commands.StartDevice(device, true));

            var controller = ControllerOf(device);
            // The relay command succeeding, the started flag and the controller's loop flag are
            // checked together in one assertion.
            Assert.Equal(new[] { true, true, true }, new[] { Commands.SetRelayState(device, 1, true, 0), device.WasDeviceStarted, controller.ReconnectLoopStarted });
        }

        [Fact]
        public void StartDeviceReturnsFalseOnAnyError()
        {
            // Starting and then stopping a listener yields a port with nothing behind it, so the
            // connection attempt is refused.
            var closed = Listen();
            int closedPort = PortOf(closed);
            closed.Stop();
            var unreachable = AddController(closedPort);
            var unknown = Engine.CreateGATIO055Device(ManagedDeviceType.ExternalIO_055, "owner", "127.0.0.1", (uint)PortOf(_listener));

            Assert.False(Commands.StartDevice(unreachable));
            Assert.False(Commands.StartDevice(unknown));
            Assert.False(unreachable.WasDeviceStarted);
        }

        [Fact]
        public void AnUnknownDeviceHasNoRelaysAndCannotBeStopped()
        {
            AddController();
            var unknown = Engine.CreateGATIO055Device(ManagedDeviceType.ExternalIO_055, "owner", "127.0.0.1", (uint)PortOf(_listener));

            // An unknown device gives null, not an empty list.
            Assert.Null(Commands.GetRelayStates(unknown));
            Assert.False(Commands.SetRelayState(unknown, 1, true, 0));
            Assert.False(Commands.SetRelayState(unknown, 1, false, 0));
            Assert.False(Commands.StopDevice(unknown));
        }
    }
}

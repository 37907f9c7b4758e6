using System;
using System.Linq;
using LORRIVEX.Comms.AccessEngine.Data;
using Xunit;

namespace LORRIVEX.Comms.AccessEngine.Tests
{
    public class FunlineTests : EngineTest
    {
        private FunlineCommandsSection Commands
        {
            get { return (FunlineCommandsSection)Engine.FunlineCommandsSection; }
        }

        [Fact]
        public void StartConnectsTheTerminalToItsEndpointAndRemoveForgetsIt()
        {
            var adapter = RegisterAdapter();
            var listener = Listen();
            try
            {
                var device = Engine.CreateFunlineDevice(ManagedDeviceType.LORRIVEXAccess, "owner", "127.0.0.1", PortOf(listener));
                Assert.True(Engine.AddManagedDevice(IdOf(adapter), device, "door-1"));

                Assert.True(Commands.Start(device));

                Assert.True(listener.AcceptTcpClientAsync().Wait(5000));
                Assert.True(device.WasDeviceStarted);
                Assert.True(Engine.RemoveManagedDevice(device));
                Assert.DoesNotContain(device, Engine.ManagedDevices);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}

using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using LORRIVEX.Comms.AccessEngine.Data;
using NSubstitute;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LORRIVEX.Comms.AccessEngine.Tests
{
    /// <summary>
    /// Base of every test class: AccessEngine.Instance is one per process, so each test removes the
    /// devices and adapters it added.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected AccessEngine Engine
        {
            get { return AccessEngine.Instance; }
        }

        /// <summary>
        /// Registers a substitute adapter the way a caller registers its own, and returns it.
        /// </summary>
        protected IAccessEngineAdapter RegisterAdapter()
        {
            IAccessEngineAdapter adapter = Substitute.For<IAccessEngineAdapter>();
            adapter.Initialize(Arg.Any<Guid>(), Arg.Any<IAccessEngine>()).Returns(new AdapterResult { Success = true });
            adapter.SupportsInterfaceVersion(Arg.Any<Version>()).Returns(true);
            // NSubstitute makes a section's substitute on its first read: read each one here, so a
            // scan thread and the test cannot each make their own.
            _ = adapter.FunlineEventSection;
            _ = adapter.AccessEventSection;
            _ = adapter.CardReaderEventSection;
            _ = adapter.NetWriterEventSection;
            _ = adapter.ConfigurationEventsSection;
            Engine.InitializeAdapter(ref adapter);
            return adapter;
        }

        protected Guid IdOf(IAccessEngineAdapter adapter)
        {
            return Engine.Adapters.Single(x => x.Value == adapter).Key;
        }

        /// <summary>
        /// A listener on a free loopback port, playing the device's endpoint.
        /// </summary>
        protected static TcpListener Listen()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        protected static int PortOf(TcpListener listener)
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public virtual void Dispose()
        {
            Engine.TerminateAll(true, null);
            Engine.Adapters.Clear();
        }
    }
}

/*
 * Tests the access engine's adapter registry, device registry and owner-scoped device control
 * through the shared Engine of the EngineTest base. Adapters are either NSubstitute substitutes
 * built by NewAdapter and registered with InitializeAdapter, or come from RegisterAdapter;
 * FolderAdapter and its failing subclass are loaded from a copied assembly. Devices are added
 * under an adapter's id through AddFunline. Tests that need a live connection point the terminal
 * at a local listener from Listen and stop that listener in a finally block. Engine errors that
 * are recorded rather than thrown are read back from LastAccessEngineException. MobileTests
 * removes its mobile devices in its own Dispose before the base teardown runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Devices.CardReader;
using LORRIVEX.Comms.Devices.FunLine;
using LORRIVEX.Comms.Devices.NetWriter;
using NSubstitute;
using Xunit;

namespace LORRIVEX.Comms.AccessEngine.Tests
{
    /// <summary>
    /// Found by InitializeAdapters in a copy of this assembly: reports through GeneralConfiguration
    /// the id it was initialised with and whether Start ran (its statics belong to the copy).
    /// </summary>
    public class FolderAdapter : IAccessEngineAdapter
    {
        /// <summary>
        /// Id handed to Initialize, reported back by GeneralConfiguration so the test can compare
        /// it with the registry key the adapter ends up under.
        /// </summary>
        private Guid _id;
        /// <summary>
        /// Set by Start; it adds the " started" suffix to GeneralConfiguration, which shows that
        /// the engine called Start after registering the adapter.
        /// </summary>
        private bool _started;

        /// <summary>
        /// Success is true only when the engine passed in is the object AccessEngine.Instance
        /// returns. A failed Initialize keeps an adapter out of the registry, so finding this
        /// adapter registered also shows which engine InitializeAdapters handed over.
        /// </summary>
        public AdapterResult Initialize(Guid adapterId, IAccessEngine accessEngine)
        {
            _id = adapterId;
            return new AdapterResult { Success = accessEngine == AccessEngine.Instance };
        }

        /// <summary>
        /// Accepts every version, so InitializeAdapters never refuses this adapter on the version
        /// check.
        /// </summary>
        public bool SupportsInterfaceVersion(Version version) { return true; }
        public void Start() { _started = true; }
        public bool AllowsGeneralConfiguration { get { return true; } }
        public bool AllowsTerminalConfiguration { get { return false; } }
        /// <summary>
        /// For example, id 1b2c…, once Start has run, reads "1b2c… started"; before Start it is the
        /// bare id.
        /// </summary>
        public string GeneralConfiguration { get { return _id + (_started ? " started" : ""); } }
        public string TerminalConfiguration { get { return null; } }
        public Dictionary<string, string> TerminalPrototypes { get { return null; } }
        /// <summary>
        /// The update methods and the event sections below are inert: the folder test reads only
        /// Initialize, Start and GeneralConfiguration.
        /// </summary>
        public AdapterResult UpdateGeneralConfiguration(string settings) { return null; }
        public AdapterResult UpdateTerminalConfiguration(string settings) { return null; }
        public void ConnectionClosed(IDeviceInformation device) { }
        public void CommunicationDebug(IDeviceInformation device, bool incoming, string data) { }
        public void DataReceivedVending6100Notification(object sender, LORRIVEX.Comms.Devices.FunLine.EventArguments.DataReceivedVending6100EventArguments eventArguments) { }
        public IFunlineEventSection FunlineEventSection { get { return null; } }
        public IAccessEventSection AccessEventSection { get { return null; } }
        public ICardReaderEventSection CardReaderEventSection { get { return null; } }
        public INetWriterEventSection NetWriterEventSection { get { return null; } }
        public IConfigurationEventsSection ConfigurationEventsSection { get { return null; } }
    }

    /// <summary>Found by InitializeAdapters too; its Initialize fails, so it must be skipped.</summary>
    public class FailingFolderAdapter : FolderAdapter, IAccessEngineAdapter
    {
        /// <summary>
        /// Because the class lists IAccessEngineAdapter again, this explicit method replaces the
        /// inherited Initialize for calls made through the interface. Success is always false here,
        /// and the base method is never reached, so _id stays empty.
        /// </summary>
        AdapterResult IAccessEngineAdapter.Initialize(Guid adapterId, IAccessEngine accessEngine)
        {
            return new AdapterResult { Success = false };
        }
    }

    /// <summary>
    /// Each test relies on the base class for Engine, RegisterAdapter, IdOf, Listen and PortOf, and
    /// for tidying the engine between tests.
    /// </summary>
    public class EngineTests : EngineTest
    {
        /// <summary>
        /// Cast to the concrete commands section, because only that type exposes Start(device),
        /// which the owner tests use to mark a device as started through the engine.
        /// </summary>
        private FunlineCommandsSection Funline
        {
            get { return (FunlineCommandsSection)Engine.FunlineCommandsSection; }
        }

        /// <summary>
        /// The substitute also implements IDisposable, so Stop's disposal of adapters can be
        /// checked. initOk and versionOk set what Initialize and SupportsInterfaceVersion return
        /// for any arguments.
        /// </summary>
        private static IAccessEngineAdapter NewAdapter(bool initOk = true, bool versionOk = true)
        {
            var adapter = Substitute.For<IAccessEngineAdapter, IDisposable>();
            adapter.Initialize(Arg.Any<Guid>(), Arg.Any<IAccessEngine>()).Returns(new AdapterResult { Success = initOk });
            adapter.SupportsInterfaceVersion(Arg.Any<Version>()).Returns(versionOk);
            return adapter;
        }

        /// <summary>
        /// Without a listener the device points at loopback port 1, which is enough for tests that
        /// never connect. With a listener it points at that listener's port, so Start can really
        /// connect. The add is asserted here, so callers can assume the device is registered.
        /// </summary>
        private IDeviceInformation AddFunline(IAccessEngineAdapter adapter, ManagedDeviceType type, string owner, string id, TcpListener listener = null)
        {
            var device = Engine.CreateFunlineDevice(type, owner, "127.0.0.1", listener == null ? 1 : PortOf(listener));
            Assert.True(Engine.AddManagedDevice(IdOf(adapter), device, id));
            return device;
        }

        [Fact]
        public void InitializeAdapterInitialisesChecksTheVersionRegistersAndStartsOnce()
        {
            // The same adapter instance is initialised twice; the Received(1) checks below prove
            // that the second call does nothing more.
            var adapter = NewAdapter();

            Engine.InitializeAdapter(ref adapter);
            Engine.InitializeAdapter(ref adapter);

            // The id Initialize received must be the one the registry reports for this adapter.
            // The version it was checked against is the version of the interface assembly.
            var id = IdOf(adapter);
            adapter.Received(1).Initialize(id, Engine);
            adapter.Received(1).SupportsInterfaceVersion(typeof(IAccessEngineAdapter).Assembly.GetName().Version);
            adapter.Received(1).Start();
        }

        /// <summary>
        /// A false Initialize surfaces as TypeInitializationException, and an unsupported version
        /// as ArgumentException. In both cases the adapter is neither registered nor started.
        /// </summary>
        [Theory]
        [InlineData(false, true, typeof(TypeInitializationException))]
        [InlineData(true, false, typeof(ArgumentException))]
        public void InitializeAdapterRefusesAFailedInitializeOrAnUnsupportedVersion(bool initOk, bool versionOk, Type expected)
        {
            var adapter = NewAdapter(initOk, versionOk);

            // Record.Exception captures the exception so the registry and Start checks below still
            // run. IsType demands that exact type, not a subclass.
            Assert.IsType(expected, Record.Exception(() => Engine.InitializeAdapter(ref adapter)));

            Assert.DoesNotContain(adapter, Engine.Adapters.Values);
            adapter.DidNotReceive().Start();
        }

        [Fact]
        public void InitializeAdapterRefusesNull()
        {
            IAccessEngineAdapter adapter = null;
            Assert.Throws<ArgumentNullException>(() => Engine.InitializeAdapter(ref adapter));
        }

        [Fact]
        public void InitializeAdaptersClearsTheRegistryAndStartsTheAdaptersFoundInTheFolderBesideTheEngine()
        {
            // An adapter registered beforehand shows that InitializeAdapters first clears what was
            // registered.
            var old = RegisterAdapter();
            // A fresh folder name for each run avoids clashing with earlier runs. The name alone
            // is passed, because the engine looks for it beside its own assembly.
            string name = "adapters-" + Guid.NewGuid().ToString("N");
            string folder = Path.Combine(Path.GetDirectoryName(typeof(AccessEngine).Assembly.Location), name);
            // The sub folder holds the broken file, so the recorded BadImageFormatException shows
            // that subfolders are searched as well.
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            try
            {
                // A copy of this test assembly supplies FolderAdapter and FailingFolderAdapter.
                // The test types in it are not adapters.
                File.Copy(typeof(FolderAdapter).Assembly.Location, Path.Combine(folder, "adapters.dll"));
                File.WriteAllText(Path.Combine(folder, "sub", "broken.dll"), "not an assembly");
                // Cleared so the assertion at the end sees only what this load recorded.
                Engine.LastAccessEngineException = null;

                Engine.InitializeAdapters(name);

                Assert.DoesNotContain(old, Engine.Adapters.Values);
                // Matched by FullName, because a type loaded from the copy is not the same Type
                // object as the one compiled into this running assembly.
                var loaded = Engine.Adapters.Where(x => x.Value.GetType().FullName == typeof(FolderAdapter).FullName).ToList();
                Assert.Single(loaded);
                // NotSame proves the adapter came from the copied file and not from the assembly
                // already loaded.
                Assert.NotSame(typeof(FolderAdapter), loaded[0].Value.GetType());
                // The registry key equals the id Initialize stored, and the " started" suffix
                // shows Start ran.
                Assert.Equal(loaded[0].Key + " started", loaded[0].Value.GeneralConfiguration);
                Assert.DoesNotContain(Engine.Adapters.Values, x => x.GetType().Name == nameof(FailingFolderAdapter));
                // The unreadable file is recorded rather than thrown, and loading carries on past
                // it.
                Assert.IsType<BadImageFormatException>(Engine.LastAccessEngineException);
            }
            finally
            {
                // Recursive delete in finally removes the copy and the broken file even when an
                // assertion fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ConfigurationPassesThroughAnAdapterThatAllowsIt()
        {
            // Both Allows flags are true, so every getter and update below should reach the
            // adapter's own values.
            var adapter = NewAdapter();
            var prototypes = new Dictionary<string, string> { { "door", "<terminal/>" } };
            adapter.AllowsGeneralConfiguration.Returns(true);
            adapter.AllowsTerminalConfiguration.Returns(true);
            adapter.GeneralConfiguration.Returns("general");
            adapter.TerminalConfiguration.Returns("terminal");
            adapter.TerminalPrototypes.Returns(prototypes);
            adapter.UpdateGeneralConfiguration("g2").Returns(new AdapterResult { Success = true });
            adapter.UpdateTerminalConfiguration("t2").Returns(new AdapterResult { Success = true });

            Assert.Equal("general", Engine.GetGeneralConfiguration(adapter));
            Assert.Equal("terminal", Engine.GetTerminalConfiguration(adapter));
            // Same: the prototype dictionary is handed back by reference, not rebuilt.
            Assert.Same(prototypes, Engine.GetTerminalConfigurationPrototypes(adapter));
            Assert.True(Engine.UpdateGeneralConfiguration(adapter, "g2"));
            Assert.True(Engine.UpdateTerminalConfiguration(adapter, "t2"));
        }

        [Fact]
        public void ConfigurationIsNotPassedToAnAdapterThatDoesNotAllowIt()
        {
            // The Allows flags keep the substitute's default of false, so the engine must ignore
            // the values set up below.
            var adapter = NewAdapter();
            adapter.GeneralConfiguration.Returns("general");
            adapter.TerminalConfiguration.Returns("terminal");
            adapter.TerminalPrototypes.Returns(new Dictionary<string, string> { { "door", "<terminal/>" } });
            adapter.UpdateGeneralConfiguration(Arg.Any<string>()).Returns(new AdapterResult { Success = true });
            adapter.UpdateTerminalConfiguration(Arg.Any<string>()).Returns(new AdapterResult { Success = true });

            // Refused getters give empty strings and an empty prototype collection. Refused
            // updates return false and never call the adapter.
            Assert.Equal("", Engine.GetGeneralConfiguration(adapter));
            Assert.Equal("", Engine.GetTerminalConfiguration(adapter));
            Assert.Empty(Engine.GetTerminalConfigurationPrototypes(adapter));
            Assert.False(Engine.UpdateGeneralConfiguration(adapter, "g2"));
            Assert.False(Engine.UpdateTerminalConfiguration(adapter, "t2"));
            adapter.DidNotReceive().UpdateGeneralConfiguration(Arg.Any<string>());
            adapter.DidNotReceive().UpdateTerminalConfiguration(Arg.Any<string>());
        }

        [Fact]
        public void AddedDeviceIsFoundByIdAndTerminalAndRemovingStopsAndForgetsIt()
        {
            var adapter = RegisterAdapter();
            var listener = Listen();
            try
            {
                var device = AddFunline(adapter, ManagedDeviceType.LORRIVEXAccess, "owner", "door-1", listener);
                // Start connects to the listener. The terminal is read afterwards so its
                // IsConnected can be checked once the device is removed.
                Assert.True(Funline.Start(device));
                var terminal = Engine.GetFunlineTerminal(device);

                Assert.Equal(IdOf(adapter), device.CreatedByAdapter);
                Assert.Contains(device, Engine.ManagedDevices);
                Assert.Same(device, Engine.GetDeviceInformationByUniqueId("door-1"));
                Assert.Same(device, Engine.GetDeviceFromTerminal(terminal));

                // Removal also stops the terminal and drops every lookup: by id, by terminal and
                // in ManagedDevices.
                Assert.True(Engine.RemoveManagedDevice(device));

                Assert.False(terminal.IsConnected);
                Assert.DoesNotContain(device, Engine.ManagedDevices);
                Assert.Null(Engine.GetDeviceInformationByUniqueId("door-1"));
                Assert.Null(Engine.GetDeviceFromTerminal(terminal));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void AGATIO055DescriptorGetsItsOwnControllerThatMapsBackToIt()
        {
            var adapter = RegisterAdapter();
            // Port 1 is enough: the test only checks that the controller is created and mapped,
            // not that it connects.
            var device = Engine.CreateGATIO055Device(ManagedDeviceType.ExternalIO_055, "owner", "127.0.0.1", 1);

            Assert.True(Engine.AddManagedDevice(IdOf(adapter), device, "dev-1"));

            var controller = Engine.GetGATIO055Controller(device);
            Assert.NotNull(controller);
            // The controller counts as a terminal for GetDeviceFromTerminal, just as a funline
            // terminal does.
            Assert.Same(device, Engine.GetDeviceFromTerminal(controller));
            Assert.Same(device, Engine.GetDeviceInformationByUniqueId("dev-1"));
        }

        [Fact]
        public void AddManagedDeviceRefusesAnEmptyIdAnUnknownAdapterAndADuplicate()
        {
            var adapter = RegisterAdapter();
            var device = Engine.CreateFunlineDevice(ManagedDeviceType.LORRIVEXAccess, "owner", "127.0.0.1");

            // An empty id is refused without throwing; the error is recorded with ParamName
            // "device". CreatedByAdapter staying Guid.Empty shows the device was not stamped
            // before the check.
            Assert.False(Engine.AddManagedDevice(IdOf(adapter), device, ""));
            Assert.Equal("device", Assert.IsType<ArgumentOutOfRangeException>(Engine.LastAccessEngineException).ParamName);
            Assert.Equal(Guid.Empty, device.CreatedByAdapter);

            // An id no adapter was registered under is refused with ParamName "adapterId", and the
            // device is not added.
            Assert.False(Engine.AddManagedDevice(Guid.NewGuid(), device, "door-1"));
            Assert.Equal("adapterId", Assert.IsType<ArgumentOutOfRangeException>(Engine.LastAccessEngineException).ParamName);
            Assert.DoesNotContain(device, Engine.ManagedDevices);

            Assert.True(Engine.AddManagedDevice(IdOf(adapter), device, "door-1"));
            // Adding the same device and id again fails with ArgumentException on "device", and
            // the device stays listed once.
            Assert.False(Engine.AddManagedDevice(IdOf(adapter), device, "door-1"));
            Assert.Equal("device", Assert.IsType<ArgumentException>(Engine.LastAccessEngineException).ParamName);
            Assert.Single(Engine.ManagedDevices, device);
        }

        [Fact]
        public void StopAndRestartOwnedDevicesTouchOnlyTheStartedDevicesOfThatOwner()
        {
            var adapter = RegisterAdapter();
            var listener = Listen();
            try
            {
                // The owners differ only in case: "Alpha", "beta" and "alpha". The third device is
                // started directly on its terminal, not through Funline.Start.
                var alpha = AddFunline(adapter, ManagedDeviceType.LORRIVEXAccess, "Alpha", "a", listener);
                var beta = AddFunline(adapter, ManagedDeviceType.LORRIVEXAccess, "beta", "b", listener);
                var alphaNotStarted = AddFunline(adapter, ManagedDeviceType.LORRIVEXAccess, "alpha", "c", listener);
                Funline.Start(alpha);
                Funline.Start(beta);
                var notStarted = Engine.GetFunlineTerminal(alphaNotStarted);
                notStarted.Start();

                // "ALPHA" stops Alpha, so owners match ignoring case. The alpha device started
                // directly stays connected: only devices started through the commands section are
                // stopped.
                Engine.StopOwnedDevices("ALPHA");

                Assert.False(Engine.GetFunlineTerminal(alpha).IsConnected);
                Assert.True(Engine.GetFunlineTerminal(beta).IsConnected);
                Assert.True(notStarted.IsConnected);

                // Stopping it first means that, if restart left it running, the check below would
                // fail.
                notStarted.Stop();
                Engine.RestartOwnedDevices("alpha");

                Assert.True(Engine.GetFunlineTerminal(alpha).IsConnected);
                Assert.False(notStarted.IsConnected);

                // A null owner stops the started devices of every owner.
                Engine.StopOwnedDevices(null);

                Assert.False(Engine.GetFunlineTerminal(alpha).IsConnected);
                Assert.False(Engine.GetFunlineTerminal(beta).IsConnected);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void TerminateAllStopsTheOwnersDevicesAndWithRemovalForgetsThem()
        {
            var adapter = RegisterAdapter();
            var listener = Listen();
            try
            {
                var alpha = AddFunline(adapter, ManagedDeviceType.LORRIVEXAccess, "Alpha", "a", listener);
                var beta = AddFunline(adapter, ManagedDeviceType.LORRIVEXAccess, "beta", "b", listener);
                // Alpha is started directly on its terminal, yet TerminateAll still disconnects
                // it. Unlike StopOwnedDevices, TerminateAll does not depend on how the device was
                // started.
                Engine.GetFunlineTerminal(alpha).Start();
                Funline.Start(beta);

                Engine.TerminateAll(false, "alpha");

                Assert.False(Engine.GetFunlineTerminal(alpha).IsConnected);
                Assert.True(Engine.GetFunlineTerminal(beta).IsConnected);
                Assert.Contains(alpha, Engine.ManagedDevices);

                // With removal, "BETA" matches "beta" ignoring case and drops only beta from the
                // registry; alpha stays listed.
                Engine.TerminateAll(true, "BETA");

                Assert.Contains(alpha, Engine.ManagedDevices);
                Assert.DoesNotContain(beta, Engine.ManagedDevices);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void DisposeRemovesEveryDeviceOnlyTheFirstTime()
        {
            var adapter = RegisterAdapter();
            var first = AddFunline(adapter, ManagedDeviceType.LORRIVEXAccess, "owner", "a");

            // The first Dispose empties the registry. The second, after a new add, leaves that
            // device in place, so only the first call removes devices.
            Engine.Dispose();

            Assert.DoesNotContain(first, Engine.ManagedDevices);
            var second = AddFunline(adapter, ManagedDeviceType.LORRIVEXAccess, "owner", "b");
            Engine.Dispose();
            Assert.Contains(second, Engine.ManagedDevices);
        }

        [Fact]
        public void StopDisposesEachDisposableAdapterEvenAfterOneFails()
        {
            var failing = NewAdapter();
            ((IDisposable)failing).When(x => x.Dispose()).Do(x => { throw new InvalidOperationException(); });
            var other = NewAdapter();
            Engine.InitializeAdapter(ref failing);
            Engine.InitializeAdapter(ref other);

            // Each adapter is disposed exactly once despite the exception, and Stop leaves both
            // registered.
            Engine.Stop();

            ((IDisposable)failing).Received(1).Dispose();
            ((IDisposable)other).Received(1).Dispose();
            Assert.Contains(failing, Engine.Adapters.Values);
            Assert.Contains(other, Engine.Adapters.Values);
        }

        [Fact]
        public void OpenedModeOfALORRIVEXAccessIsSetByTheClientAndReadFromTheDevice()
        {
            var device = AddFunline(RegisterAdapter(), ManagedDeviceType.LORRIVEXAccess, "owner", "door-1");
            var terminal = (LORRIVEXAccess)Engine.GetFunlineTerminal(device);
            // The value read from the device differs from the one the client sets, so the three
            // readings below can be told apart.
            terminal.OpenedModeReadFromDevice = OpenedMode.Access_24Hour;

            Engine.SetOpenedMode(device, OpenedMode.Access);

            // SetOpenedMode writes the terminal's OpenedMode and records it as the client's mode.
            // GetOpenedMode, however, reports what was read from the device.
            Assert.Equal(OpenedMode.Access, terminal.OpenedMode);
            Assert.Equal(OpenedMode.Access, Engine.GetOpenedModeSetByClient(device));
            Assert.Equal(OpenedMode.Access_24Hour, Engine.GetOpenedMode(device));
        }

        [Fact]
        public void OpenedModeIsRefusedForAnUnknownDeviceOrOneThatIsNotALORRIVEXAccess()
        {
            var adapter = RegisterAdapter();
            // The cash device is registered but is not a LORRIVEXAccess, and the unknown device is
            // never added; both must be refused.
            var cash = AddFunline(adapter, ManagedDeviceType.LORRIVEXCash, "owner", "till-1");
            var unknown = Engine.CreateFunlineDevice(ManagedDeviceType.LORRIVEXAccess, "owner", "127.0.0.1");

            foreach (var device in new[] { cash, unknown })
            {
                // A plain Exception with this exact message. Nothing is recorded for the client,
                // and GetOpenedMode gives the enum default.
                var ex = Assert.Throws<Exception>(() => Engine.SetOpenedMode(device, OpenedMode.Access));
                Assert.Equal("OpenedMode can be set only to LORRIVEXAccess funline terminal", ex.Message);
                Assert.Null(Engine.GetOpenedModeSetByClient(device));
                Assert.Equal(default(OpenedMode), Engine.GetOpenedMode(device));
            }
        }
    }

    public class MobileTests : EngineTest
    {
        /// <summary>
        /// Runs before the base teardown so no mobile device survives into the next test.
        /// </summary>
        public override void Dispose()
        {
            // TerminateAll leaves mobile devices, so remove them here.
            foreach (var device in Engine.ManagedDevices.Where(x => x.DeviceType == ManagedDeviceType.Mobile).ToList())
            {
                // Copying with ToList above means the loop does not enumerate ManagedDevices while
                // removing from it.
                Engine.RemoveManagedDevice(device);
            }

            base.Dispose();
        }

        [Fact]
        public void MobileDeviceIsAddedFoundByIdIgnoringCaseAndRemoved()
        {
            var adapter = RegisterAdapter();
            var device = Engine.CreateMobileDevice("owner");

            // Added as "Phone-1" but found as "PHONE-1": mobile lookup ignores case, while
            // DeviceId keeps the case given at add time.
            Assert.True(Engine.AddManagedDevice(IdOf(adapter), device, "Phone-1"));
            var terminal = Engine.GetMobileTerminal("PHONE-1");

            Assert.Equal("Phone-1", terminal.DeviceId);
            Assert.Same(device, Engine.GetDeviceFromTerminal(terminal));
            Assert.Same(device, Engine.GetDeviceInformationByUniqueId("Phone-1"));

            // After removal the lookup, now in lower case, finds nothing.
            Assert.True(Engine.RemoveManagedDevice(device));

            Assert.Null(Engine.GetMobileTerminal("phone-1"));
            Assert.DoesNotContain(device, Engine.ManagedDevices);
        }
    }
}

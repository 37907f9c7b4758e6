/*
 * Registers a console-only adapter with the engine singleton, builds a funline descriptor for the
 * host and port given on the command line, and adds it under the adapter's Id. It then starts the
 * device through the funline commands section and sets its clock only if the start succeeded.
 * Finally it prints every managed device, removes this one and stops the engine. Id is assigned
 * only inside Initialize, so it is read after InitializeAdapter.
 */
using System;
using System.Collections.Generic;
using LORRIVEX.Comms.AccessEngine;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Devices.FunLine.EventArguments;

namespace LORRIVEX.Comms.AccessEngine.Example
{
    /// <summary>
    /// A caller's adapter: the engine hands it an id and itself when it is registered, and routes
    /// the events of the devices it adds to it. This one only writes what it receives.
    /// </summary>
    internal class ConsoleAdapter : IAccessEngineAdapter
    {
        public Guid Id { get; private set; }

        /// <summary>
        /// Keeps the given id for later output, ignores the engine reference and always reports
        /// success.
        /// </summary>
        public AdapterResult Initialize(Guid adapterId, IAccessEngine accessEngine)
        {
            Id = adapterId;
            return new AdapterResult { Success = true };
        }

        public bool SupportsInterfaceVersion(Version version)
        {
            return true;
        }

        public void Start()
        {
            Console.WriteLine("adapter started with id " + Id);
        }

        public bool AllowsGeneralConfiguration { get { return false; } }

        public bool AllowsTerminalConfiguration { get { return false; } }

        public string GeneralConfiguration { get { return string.Empty; } }

        public string TerminalConfiguration { get { return string.Empty; } }

        /// <summary>
        /// A new empty dictionary is built on each read, so changes a caller makes to it are not
        /// kept.
        /// </summary>
        public Dictionary<string, string> TerminalPrototypes { get { return new Dictionary<string, string>(); } }

        /// <summary>
        /// A default AdapterResult has Success false, so both configuration updates report failure.
        /// </summary>
        public AdapterResult UpdateGeneralConfiguration(string settings) { return new AdapterResult(); }

        public AdapterResult UpdateTerminalConfiguration(string settings) { return new AdapterResult(); }

        public void ConnectionClosed(IDeviceInformation device)
        {
            Console.WriteLine("connection closed: " + device.UniqueId);
        }

        public void CommunicationDebug(IDeviceInformation device, bool incoming, string data)
        {
            Console.WriteLine(device.UniqueId + (incoming ? " <- " : " -> ") + data);
        }

        public void DataReceivedVending6100Notification(object sender, DataReceivedVending6100EventArguments eventArguments) { }

        /// <summary>
        /// Every event section is null, so this adapter provides no handlers for funline, access,
        /// card writer, net writer or scan events.
        /// </summary>
        public IFunlineEventSection FunlineEventSection { get { return null; } }

        public IAccessEventSection AccessEventSection { get { return null; } }

        public ICardReaderEventSection CardReaderEventSection { get { return null; } }

        public INetWriterEventSection NetWriterEventSection { get { return null; } }

        public IConfigurationEventsSection ConfigurationEventsSection { get { return null; } }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : "127.0.0.1";
            int port = args.Length > 1 ? int.Parse(args[1]) : 8000;
            AccessEngine engine = AccessEngine.Instance;

            var consoleAdapter = new ConsoleAdapter();
            // A ref argument must match the parameter type exactly, hence this interface-typed
            // copy. If the engine replaces it, consoleAdapter still names the original object,
            // whose Id is read below.
            IAccessEngineAdapter adapter = consoleAdapter;
            engine.InitializeAdapter(ref adapter);

            IDeviceInformation device = engine.CreateFunlineDevice(ManagedDeviceType.LORRIVEXAccess, "example", host, port);
            engine.AddManagedDevice(consoleAdapter.Id, device, "entrance");

            var commands = (FunlineCommandsSection)engine.FunlineCommandsSection;
            bool started = commands.Start(device);
            Console.WriteLine("started: " + started);
            if (started)
            {
                Console.WriteLine("set date and time: " + commands.SetDateAndTime(device, DateTime.Now));
            }

            foreach (IDeviceInformation managed in engine.ManagedDevices)
            {
                Console.WriteLine("managed device: " + managed.UniqueId + " " + managed.DeviceType + " started: " + managed.WasDeviceStarted);
            }

            engine.RemoveManagedDevice(device);
            engine.Stop();
            // Exit code 0 means the device started, 1 that it did not.
            return started ? 0 : 1;
        }
    }
}

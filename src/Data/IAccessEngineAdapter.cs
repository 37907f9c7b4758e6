using System;
using System.Collections.Generic;
using LORRIVEX.Comms.Devices.FunLine.EventArguments;

namespace LORRIVEX.Comms.AccessEngine.Data
{
    /// <summary>
    /// What an adapter answers to Initialize and to configuration updates.
    /// </summary>
    public class AdapterResult
    {
        public bool Success { get; set; }
    }

    /// <summary>
    /// A client of the engine. The engine initialises it with the Guid it is registered under,
    /// checks the interface version, starts it, and then routes the events of the devices it
    /// created (or of every device, see IDeviceInformation) to its sections.
    /// </summary>
    public interface IAccessEngineAdapter
    {
        AdapterResult Initialize(Guid adapterId, IAccessEngine accessEngine);

        bool SupportsInterfaceVersion(Version version);

        void Start();

        bool AllowsGeneralConfiguration { get; }

        bool AllowsTerminalConfiguration { get; }

        string GeneralConfiguration { get; }

        string TerminalConfiguration { get; }

        Dictionary<string, string> TerminalPrototypes { get; }

        AdapterResult UpdateGeneralConfiguration(string settings);

        AdapterResult UpdateTerminalConfiguration(string settings);

        void ConnectionClosed(IDeviceInformation device);

        void CommunicationDebug(IDeviceInformation device, bool incoming, string data);

        void DataReceivedVending6100Notification(object sender, DataReceivedVending6100EventArguments eventArguments);

        IFunlineEventSection FunlineEventSection { get; }

        IAccessEventSection AccessEventSection { get; }

        ICardReaderEventSection CardReaderEventSection { get; }

        INetWriterEventSection NetWriterEventSection { get; }

        IConfigurationEventsSection ConfigurationEventsSection { get; }
    }
}

using System.Net;

namespace LORRIVEX.Comms.AccessEngine.Data
{
    /// <summary>
    /// Endpoint and bus settings of a funline terminal.
    /// </summary>
    public interface IDeviceInformationFunline
    {
        string RemoteLocation { get; }

        int TcpPort { get; }

        byte Address { get; }

        bool IsOnline { get; }
    }

    /// <summary>
    /// Endpoint of an access terminal; the address is resolved when the descriptor is built.
    /// </summary>
    public interface IDeviceInformationAccess
    {
        IPAddress IpAddress { get; }

        int TcpPort { get; }

        byte Address { get; }

        bool UseFIUIdentification { get; }
    }

    /// <summary>
    /// Connection and key settings of a card writer.
    /// </summary>
    public interface IDeviceInformationCardReader
    {
        bool AutoScan { get; }

        byte ComPort { get; }

        string SerialNumber { get; }

        string MasterKey { get; }

        byte LockerSegmentBlock { get; }
    }

    /// <summary>
    /// Endpoint of a net writer.
    /// </summary>
    public interface IDeviceInformationNetWriter
    {
        string RemoteLocation { get; }

        uint RemotePort { get; }
    }

    /// <summary>
    /// Endpoint of a GATIO055 I/O controller.
    /// </summary>
    public interface IDeviceInformationGATIO055
    {
        string RemoteLocation { get; }

        uint RemotePort { get; }
    }

    /// <summary>
    /// A mobile device carries no settings.
    /// </summary>
    public interface IDeviceInformationMobile
    {
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using LORRIVEX.Comms.Devices.Access;
using LORRIVEX.Comms.Devices.FunLine;
using LORRIVEX.Comms.Devices.NetWriter;

namespace LORRIVEX.Comms.AccessEngine.Data
{
    /// <summary>
    /// Settings and state of a funline terminal, read from and written to the managed terminal.
    /// </summary>
    public interface IFunlinePropertiesSection
    {
        Encoding TextEncoding { get; set; }

        string LastException { get; }

        bool OnlineMode { get; set; }

        bool IsConnected { get; }

        uint AutoReconnectInterval { get; set; }

        uint AutoReconnectInactivityInterval { get; set; }

        bool AutoReconnect { get; set; }

        bool BookingsAvailable { get; }

        bool IsSlave { get; set; }

        byte Address { get; set; }

        FunLineHelper.TerminalTypes TerminalType { get; }

        int ResponseTimeout { get; set; }

        FunLineHelper.TerminalModes TerminalMode { get; set; }

        string RemoteLocation { get; }

        bool SendingPrice { get; set; }

        bool UseDeviceAddress { get; set; }

        bool UseMifareEmulation { get; set; }

        bool? IsLorrivexVending6100TerminalDisabled { get; }
    }

    /// <summary>
    /// Settings and state of an access terminal.
    /// </summary>
    public interface IAccessPropertiesSection
    {
        Encoding DataEncoding { get; }

        bool AutoReconnect { get; set; }

        uint AutoReconnectIntervall { get; set; }

        uint ConnectionTestIntervall { get; set; }

        string LastException { get; }

        bool IsConnected { get; }

        uint ResponseTimeout { get; set; }

        TerminalDefinition TerminalDefinition { get; }

        KeyValuePair<string, DateTime> LastReceivedOnlineBooking { get; set; }

        string LastFailedOfflineBooking { get; set; }
    }

    /// <summary>
    /// Card writers have no settings here.
    /// </summary>
    public interface ICardReaderPropertiesSection
    {
    }

    /// <summary>
    /// Connection settings of a net writer, and the daylight punch settings sent to it again
    /// when its connection recovers in time attendance mode.
    /// </summary>
    public interface INetWriterPropertiesSection
    {
        string AuthenticationPassword { get; set; }

        uint ReadWriteTimeout { get; set; }

        NetWriterPunchType PunchType { get; set; }

        string Password { get; set; }

        string Logo { get; set; }

        byte LogoColumn { get; set; }

        byte LogoRow { get; set; }

        bool DisableOSDPass { get; set; }

        bool DisableAutoOSD { get; set; }

        bool DisableInActivity { get; set; }

        byte OSDHourFormat { get; set; }

        string OSDText { get; set; }

        byte OSDColumn { get; set; }

        byte OSDRow { get; set; }

        string SecondOSDText { get; set; }

        byte SecondOSDColumn { get; set; }

        byte SecondOSDRow { get; set; }

        string PunchinOSDText { get; set; }

        string PunchoutOSDText { get; set; }

        ushort TOFrameTimeout { get; set; }

        ushort OfflineTimeout { get; set; }

        ushort IdleTimeout { get; set; }

        bool EnableSync { get; set; }
    }

    /// <summary>
    /// Connection settings of a GATIO055 controller.
    /// </summary>
    public interface IGATIO055PropertiesSection
    {
        string AuthenticationPassword { get; set; }

        uint ReadWriteTimeout { get; set; }
    }
}

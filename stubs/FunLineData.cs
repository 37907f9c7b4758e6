// Stand-in for the data types of the outside funline terminal library (LORRIVEX.Comms.Devices.FunLine:
// helper enums, bookings, identification, command results and control data); it is not that
// library. Plain data: what a test playing the terminal hands back through the terminal stand-ins.

namespace LORRIVEX.Comms.Devices.FunLine
{
    public enum OpenedMode
    {
        Off,
        Access,
        Access_24Hour
    }

    public static class FunLineHelper
    {
        public enum TerminalTypes
        {
            Access,
            Cash,
            Central,
            Info,
            Return,
            Time,
            Vending6100,
            Vending6100Galdaza,
            Vendo
        }

        public enum TerminalModes
        {
            Master
        }
    }

    public static class Centre
    {
        public enum CentreStatus
        {
        }
    }
}

namespace LORRIVEX.Comms.Devices.FunLine.Bookings
{
    public class BookingEntry
    {
    }

    public class BookingEntryLORRIVEXCentral : BookingEntry
    {
    }
}

namespace LORRIVEX.Comms.Devices.FunLine.Identification
{
    public class TerminalIdentification
    {
    }
}

namespace LORRIVEX.Comms.Devices.FunLine.Control
{
    public enum LORRIVEXVendoListType
    {
    }

    public enum LORRIVEXVendoGetReaderDataType
    {
    }

    public enum LORRIVEXVending6100PriceSource
    {
    }

    public enum LORRIVEXVending6100ResetMode
    {
    }

    public class LORRIVEXVending6100PriceListEntry
    {
    }
}

namespace LORRIVEX.Comms.Devices.FunLine.Results
{
    public class SynchronizeLORRIVEXVendoResult
    {
    }

    public class ListLORRIVEXVendoResult
    {
    }

    public class EventLORRIVEXVendoResult
    {
    }

    public class GetStatusLORRIVEXVendoResult
    {
    }

    public class ControlLORRIVEXVendoResult
    {
    }

    public class GetReaderDataLORRIVEXVendoResult
    {
    }

    public class PutReaderDataLORRIVEXVendoResult
    {
    }
}

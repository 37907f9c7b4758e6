// Stand-in for the event arguments and results of the outside funline terminal library
// (LORRIVEX.Comms.Devices.FunLine); it is not that library. Plain data: what a terminal (or a
// test playing one) reports, and what an adapter answers back to it.
using System;

namespace LORRIVEX.Comms.Devices.FunLine
{
    public enum OpenedModeChange
    {
        None,
        Off,
        On,
        Access_24Hour
    }
}

namespace LORRIVEX.Comms.Devices.FunLine.EventArguments
{
    public class DirectAccessControlEventArguments
    {
        public bool IsValidAccess { get; set; }
    }

    public class ButtonPressedEventArguments
    {
    }

    public class AlarmFiredEventArguments
    {
    }

    public class DataReceivedVending6100EventArguments
    {
    }

    public class CardIdentificationLORRIVEXAccessEventArguments
    {
        public string CardNumber { get; set; }
    }

    public class CardIdentificationLORRIVEXCashEventArguments
    {
        public string CardNumber { get; set; }
    }

    public class CardIdentificationLORRIVEXCentralEventArguments
    {
        public string CardNumber { get; set; }
    }

    public class CardIdentificationLORRIVEXInfoEventArguments
    {
        public string CardNumber { get; set; }
    }

    public class CardIdentificationLORRIVEXReturnEventArguments
    {
        public string CardNumber { get; set; }
    }

    public class CardIdentificationLORRIVEXTimeEventArguments
    {
        public string CardNumber { get; set; }
    }

    public class CardIdentificationLORRIVEXVendoEventArguments
    {
        public string CardNumber { get; set; }
    }

    public class CardIdentificationLORRIVEXVending6100EventArguments
    {
        public string CardNumber { get; set; }
    }

    public class CardIdentificationLORRIVEXVending6100GaldazaEventArguments
    {
        public string CardNumber { get; set; }
    }

    public class ActionStartedLORRIVEXAccessEventArguments
    {
    }

    public class ActionStartedLORRIVEXCentralEventArguments
    {
        public int EventType { get; set; }

        public int InvolvedLockNumber { get; set; }
    }

    public class ActionStartedLORRIVEXReturnEventArguments
    {
    }

    public class ActionStartedLORRIVEXTimeEventArguments
    {
    }

    public class ActionStartedLORRIVEXVending6100GaldazaEventArguments
    {
    }

    public class CashCollectedEventArguments
    {
        public decimal CashValue { get; set; }

        public string CardNumber { get; set; }
    }

    public class CashInsertedEventArguments
    {
        public decimal CashValue { get; set; }

        public string CardNumber { get; set; }
    }

    public class ReaderStatusLORRIVEXVendoEventArguments
    {
        public int ReaderStatus { get; set; }
    }

    public class ReaderInfoLORRIVEXVendoEventArguments
    {
        public int InformationType { get; set; }
    }

    public class GetInfoLORRIVEXVendoEventArguments
    {
        public ushort Choice { get; set; }

        public int Price { get; set; }
    }

    public class EventInfoLORRIVEXVendoEventArguments
    {
        public int ActionID { get; set; }
    }

    public class EventInfoExtendedLORRIVEXVendoEventArguments
    {
        public DateTime DateTime { get; set; }

        public int EventType { get; set; }

        public string CardNumber { get; set; }
    }

    public class ProductVendingLORRIVEXVending6100EventArguments
    {
        public string CardUID { get; set; }

        public int ProductId { get; set; }
    }

    public class EndOfVendLORRIVEXVending6100EventArguments
    {
        public string CardUID { get; set; }

        public int ProductId { get; set; }
    }

    public class RevalueLORRIVEXVending6100EventArguments
    {
        public string CardUID { get; set; }

        public decimal RevalueAmount { get; set; }
    }

    public class CashSaleLORRIVEXVending6100EventArguments
    {
        public decimal Price { get; set; }

        public int ProductId { get; set; }
    }
}

namespace LORRIVEX.Comms.Devices.FunLine.Results
{
    public enum LORRIVEXVendoResultState
    {
    }

    public class CardIdentificationResult
    {
        public bool IsAuthorized { get; set; }

        public int StatusCode { get; set; }
    }

    public class CardIdentificationLORRIVEXAccessResult : CardIdentificationResult
    {
        public OpenedModeChange OpenedModeChange { get; set; }
    }

    public class CardIdentificationLORRIVEXCashResult : CardIdentificationResult
    {
    }

    public class CardIdentificationLORRIVEXCentralResult : CardIdentificationResult
    {
    }

    public class CardIdentificationLORRIVEXInfoResult : CardIdentificationResult
    {
        public string Texts { get; set; }
    }

    public class CardIdentificationLORRIVEXReturnResult : CardIdentificationResult
    {
    }

    public class CardIdentificationLORRIVEXTimeResult : CardIdentificationResult
    {
    }

    public class CardIdentificationLORRIVEXVendoResult : CardIdentificationResult
    {
    }

    public class CardIdentificationLORRIVEXVending6100Result : CardIdentificationResult
    {
    }

    public class CardIdentificationLORRIVEXVending6100GaldazaResult : CardIdentificationResult
    {
    }

    public class ButtonPressedLORRIVEXAccessResult
    {
        public bool IsAuthorized { get; set; }
    }

    public class ButtonPressedLORRIVEXCentralResult
    {
        public bool IsAuthorized { get; set; }
    }

    public class DirectAccessControlLORRIVEXCentralResult
    {
        public int NumberLockers { get; set; }
    }

    public class CashInsertedResult
    {
        public bool IsAuthorized { get; set; }

        public int StatusCode { get; set; }
    }

    public class CashInsertedGeneralResult : CashInsertedResult
    {
        public decimal NewBalance { get; set; }
    }

    public class ReaderStatusLORRIVEXVendoResult
    {
        public LORRIVEXVendoResultState ResultState { get; set; }
    }

    public class ReaderInfoLORRIVEXVendoResult
    {
        public LORRIVEXVendoResultState ResultState { get; set; }
    }

    public class GetInfoLORRIVEXVendoResult
    {
        public LORRIVEXVendoResultState ResultState { get; set; }

        public int Price { get; set; }
    }

    public class EventInfoLORRIVEXVendoResult
    {
        public LORRIVEXVendoResultState ResultState { get; set; }
    }

    public class EventInfoExtendedLORRIVEXVendoResult
    {
        public LORRIVEXVendoResultState ResultState { get; set; }
    }

    public class ProductVendingLORRIVEXVending6100Result
    {
        public bool ProductAllowed { get; set; }
    }

    public class EndOfVendLORRIVEXVending6100Result
    {
        public int StatusCode { get; set; }
    }

    public class RevalueLORRIVEXVending6100Result
    {
        public int StatusCode { get; set; }
    }
}

// Stand-in for the events of the outside funline terminal library (LORRIVEX.Comms.Devices.FunLine);
// it is not that library. Each event is a public field of its delegate type: the engine binds it
// with += / -=, and a test playing the terminal raises it by invoking the field.
using System;
using LORRIVEX.Comms.Devices.FunLine.EventArguments;
using LORRIVEX.Comms.Devices.FunLine.Results;

namespace LORRIVEX.Comms.Devices.FunLine
{
    public delegate void ActionCancelledHandler(object sender);
    public delegate void CommunicationDebugHandler(object sender, bool incoming, string data);
    public delegate void ConnectionClosedHandler(object sender);
    public delegate void ConnectionLostHandler(object sender);
    public delegate void ConnectionRecoveredHandler(object sender);

    public delegate void DirectAccessControlHandler(object sender, DirectAccessControlEventArguments eventArguments);

    public delegate void ActionStartedLORRIVEXAccessHandler(object sender, ActionStartedLORRIVEXAccessEventArguments eventArguments);
    public delegate ButtonPressedLORRIVEXAccessResult ButtonPressedLORRIVEXAccessHandler(object sender, ButtonPressedEventArguments eventArguments);
    public delegate CardIdentificationLORRIVEXAccessResult CardIdentificationLORRIVEXAccessHandler(object sender, CardIdentificationLORRIVEXAccessEventArguments eventArguments);

    public delegate CardIdentificationLORRIVEXCashResult CardIdentificationLORRIVEXCashHandler(object sender, CardIdentificationLORRIVEXCashEventArguments eventArguments);
    public delegate void CashCollectedHandler(object sender, CashCollectedEventArguments eventArguments);
    public delegate CashInsertedGeneralResult CashInsertedHandler(object sender, CashInsertedEventArguments eventArguments);

    public delegate void ActionStartedLORRIVEXCentralHandler(object sender, ActionStartedLORRIVEXCentralEventArguments eventArguments);
    public delegate ButtonPressedLORRIVEXCentralResult ButtonPressedLORRIVEXCentralHandler(object sender, ButtonPressedEventArguments eventArguments);
    public delegate CardIdentificationLORRIVEXCentralResult CardIdentificationLORRIVEXCentralHandler(object sender, CardIdentificationLORRIVEXCentralEventArguments eventArguments);
    public delegate DirectAccessControlLORRIVEXCentralResult DirectAccessControlLORRIVEXCentralHandler(object sender, DirectAccessControlEventArguments eventArguments);

    public delegate CardIdentificationLORRIVEXInfoResult CardIdentificationLORRIVEXInfoHandler(object sender, CardIdentificationLORRIVEXInfoEventArguments eventArguments);

    public delegate void ActionStartedLORRIVEXReturnHandler(object sender, ActionStartedLORRIVEXReturnEventArguments eventArguments);
    public delegate void AlarmFiredHandler(object sender, AlarmFiredEventArguments eventArguments);
    public delegate CardIdentificationLORRIVEXReturnResult CardIdentificationLORRIVEXReturnHandler(object sender, CardIdentificationLORRIVEXReturnEventArguments eventArguments);

    public delegate void ActionStartedLORRIVEXTimeHandler(object sender, ActionStartedLORRIVEXTimeEventArguments eventArguments);
    public delegate CardIdentificationLORRIVEXTimeResult CardIdentificationLORRIVEXTimeHandler(object sender, CardIdentificationLORRIVEXTimeEventArguments eventArguments);

    public delegate void ActionStartedLORRIVEXVending6100GaldazaHandler(object sender, ActionStartedLORRIVEXVending6100GaldazaEventArguments eventArguments);
    public delegate CardIdentificationLORRIVEXVending6100GaldazaResult CardIdentificationLORRIVEXVending6100GaldazaHandler(object sender, CardIdentificationLORRIVEXVending6100GaldazaEventArguments eventArguments);

    public delegate CardIdentificationLORRIVEXVendoResult CardIdentificationLORRIVEXVendoHandler(object sender, CardIdentificationLORRIVEXVendoEventArguments eventArguments);
    public delegate EventInfoExtendedLORRIVEXVendoResult EventInfoExtendedLORRIVEXVendoHandler(object sender, EventInfoExtendedLORRIVEXVendoEventArguments eventArguments);
    public delegate EventInfoLORRIVEXVendoResult EventInfoLORRIVEXVendoHandler(object sender, EventInfoLORRIVEXVendoEventArguments eventArguments);
    public delegate GetInfoLORRIVEXVendoResult GetInfoLORRIVEXVendoHandler(object sender, GetInfoLORRIVEXVendoEventArguments eventArguments);
    public delegate ReaderInfoLORRIVEXVendoResult ReaderInfoLORRIVEXVendoHandler(object sender, ReaderInfoLORRIVEXVendoEventArguments eventArguments);
    public delegate ReaderStatusLORRIVEXVendoResult ReaderStatusLORRIVEXVendoHandler(object sender, ReaderStatusLORRIVEXVendoEventArguments eventArguments);

    public delegate CardIdentificationLORRIVEXVending6100Result CardIdentificationLORRIVEXVending6100Handler(object sender, CardIdentificationLORRIVEXVending6100EventArguments eventArguments);
    public delegate ProductVendingLORRIVEXVending6100Result ProductVendingLORRIVEXVending6100Handler(object sender, ProductVendingLORRIVEXVending6100EventArguments eventArguments);
    public delegate EndOfVendLORRIVEXVending6100Result EndOfVendLORRIVEXVending6100Handler(object sender, EndOfVendLORRIVEXVending6100EventArguments eventArguments);
    public delegate RevalueLORRIVEXVending6100Result RevalueLORRIVEXVending6100Handler(object sender, RevalueLORRIVEXVending6100EventArguments eventArguments);
    public delegate void CashSaleLORRIVEXVending6100Handler(object sender, CashSaleLORRIVEXVending6100EventArguments eventArguments);
    public delegate void DataReceivedVending6100Handler(object sender, DataReceivedVending6100EventArguments eventArguments);

    public partial class Terminal
    {
        public ActionCancelledHandler ActionCancelled;
        public CommunicationDebugHandler CommunicationDebug;
        public ConnectionClosedHandler ConnectionClosed;
        public ConnectionLostHandler ConnectionLost;
        public ConnectionRecoveredHandler ConnectionRecovered;
        public EventHandler BookingsAvailableNotification;
    }

    public partial class LORRIVEXAccess
    {
        public ActionStartedLORRIVEXAccessHandler ActionStarted;
        public ButtonPressedLORRIVEXAccessHandler ButtonPressed;
        public CardIdentificationLORRIVEXAccessHandler CardIdentificationRequested;
        public DirectAccessControlHandler DirectAccessControlExecuted;
    }

    public partial class LORRIVEXCash
    {
        public CardIdentificationLORRIVEXCashHandler CardIdentificationRequested;
        public CashCollectedHandler CashCollected;
        public CashInsertedHandler CashInserted;
    }

    public partial class LORRIVEXCentral
    {
        public ActionStartedLORRIVEXCentralHandler ActionStarted;
        public ButtonPressedLORRIVEXCentralHandler ButtonPressed;
        public CardIdentificationLORRIVEXCentralHandler CardIdentificationRequested;
        public DirectAccessControlLORRIVEXCentralHandler DirectAccessControlExecuted;
    }

    public partial class LORRIVEXInfo
    {
        public CardIdentificationLORRIVEXInfoHandler CardIdentificationRequested;
    }

    public partial class LORRIVEXReturn
    {
        public ActionStartedLORRIVEXReturnHandler ActionStarted;
        public AlarmFiredHandler AlarmFired;
        public CardIdentificationLORRIVEXReturnHandler CardIdentificationRequested;
    }

    public partial class LORRIVEXTime
    {
        public ActionStartedLORRIVEXTimeHandler ActionStarted;
        public CardIdentificationLORRIVEXTimeHandler CardIdentificationRequested;
    }

    public partial class LORRIVEXVending6100Galdaza
    {
        public ActionStartedLORRIVEXVending6100GaldazaHandler ActionStarted;
        public CardIdentificationLORRIVEXVending6100GaldazaHandler CardIdentificationRequested;
    }

    public partial class LORRIVEXVendo
    {
        public CardIdentificationLORRIVEXVendoHandler CardIdentificationRequested;
        public EventInfoExtendedLORRIVEXVendoHandler EventInfoExtendedRequested;
        public EventInfoLORRIVEXVendoHandler EventInfoRequested;
        public GetInfoLORRIVEXVendoHandler GetInfoRequested;
        public ReaderInfoLORRIVEXVendoHandler ReaderInfoRequested;
        public ReaderStatusLORRIVEXVendoHandler ReaderStatusRequested;
    }

    public partial class LORRIVEXVending6100
    {
        public CardIdentificationLORRIVEXVending6100Handler CardIdentificationRequested;
        public ProductVendingLORRIVEXVending6100Handler ProductVending;
        public EndOfVendLORRIVEXVending6100Handler EndOfVend;
        public RevalueLORRIVEXVending6100Handler Revalue;
        public CashSaleLORRIVEXVending6100Handler CashSale;
        public DirectAccessControlHandler DirectAccessControlExecuted;
        public DataReceivedVending6100Handler DataReceived;
    }
}

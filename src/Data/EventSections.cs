/*
 * Declares the event contracts an adapter implements to receive terminal, access, card writer, net
 * writer and network scan events, each call carrying the IDeviceInformation of the device
 * concerned. Most event kinds come as a pair: a Request method whose result type carries the
 * answer, and a void Notification with the same arguments. Some kinds have only one side. Because
 * these are interfaces, an adapter that supplies a section must implement every member, even for
 * terminal kinds it never manages.
 */
using System.Collections.Generic;
using LORRIVEX.Comms.Devices.Access.EventArguments;
using LORRIVEX.Comms.Devices.Access.Results;
using LORRIVEX.Comms.Devices.FunLine.EventArguments;
using LORRIVEX.Comms.Devices.FunLine.Results;
using LORRIVEX.Comms.Devices.NetWriter;
using CardReaderCardDetectedEventArgs = LORRIVEX.Comms.Devices.CardReadersHelper.CardDetectedEventArgs;
using NetWriterCardDetectedEventArgs = LORRIVEX.Comms.Devices.G7.Helpers.LorrivexWriter_Helpers.CardDetectedEventArgs;

namespace LORRIVEX.Comms.AccessEngine.Data
{
    /// <summary>
    /// Funline terminal events, implemented by an adapter. A ...Request is asked of the owning
    /// adapter only, and what it returns goes back to the terminal as the event's answer (null
    /// when it has none). A ...Notification tells an adapter about an event it does not answer.
    /// </summary>
    public interface IFunlineEventSection
    {
        /// <summary>
        /// Direct access control pairs a LORRIVEXCentral-named request with a notification that
        /// carries no terminal name; both take DirectAccessControlEventArguments.
        /// </summary>
        DirectAccessControlLORRIVEXCentralResult LORRIVEXCentralDirectAccessControlExecutedRequest(IDeviceInformation device, DirectAccessControlEventArguments eventArguments);

        void DirectAccessControlExecutedNotification(IDeviceInformation device, DirectAccessControlEventArguments eventArguments);

        CardIdentificationLORRIVEXCentralResult LORRIVEXCentralCardIdentificationRequest(IDeviceInformation device, CardIdentificationLORRIVEXCentralEventArguments eventArguments);

        void LORRIVEXCentralCardIdentificationNotification(IDeviceInformation device, CardIdentificationLORRIVEXCentralEventArguments eventArguments);

        /// <summary>
        /// ButtonPressedEventArguments is shared with the LORRIVEXAccess button events, while each
        /// terminal returns its own result type.
        /// </summary>
        ButtonPressedLORRIVEXCentralResult LORRIVEXCentralButtonPressedRequest(IDeviceInformation device, ButtonPressedEventArguments eventArguments);

        void LORRIVEXCentralButtonPressedNotification(IDeviceInformation device, ButtonPressedEventArguments eventArguments);

        void LORRIVEXCentralActionStartedNotification(IDeviceInformation device, ActionStartedLORRIVEXCentralEventArguments eventArguments);

        ReaderStatusLORRIVEXVendoResult LORRIVEXVendoReaderStatusRequest(IDeviceInformation device, ReaderStatusLORRIVEXVendoEventArguments eventArguments);

        void LORRIVEXVendoReaderStatusNotification(IDeviceInformation device, ReaderStatusLORRIVEXVendoEventArguments eventArguments);

        ReaderInfoLORRIVEXVendoResult LORRIVEXVendoReaderInfoRequest(IDeviceInformation device, ReaderInfoLORRIVEXVendoEventArguments eventArguments);

        void LORRIVEXVendoReaderInfoNotification(IDeviceInformation device, ReaderInfoLORRIVEXVendoEventArguments eventArguments);

        /// <summary>
        /// GetInfo has a request but no matching notification.
        /// </summary>
        GetInfoLORRIVEXVendoResult LORRIVEXVendoGetInfoRequest(IDeviceInformation device, GetInfoLORRIVEXVendoEventArguments eventArguments);

        /// <summary>
        /// EventInfo and EventInfoExtended are separate events with their own argument and result
        /// types, each with a request and a notification.
        /// </summary>
        EventInfoLORRIVEXVendoResult LORRIVEXVendoEventInfoRequest(IDeviceInformation device, EventInfoLORRIVEXVendoEventArguments eventArguments);

        void LORRIVEXVendoEventInfoNotification(IDeviceInformation device, EventInfoLORRIVEXVendoEventArguments eventArguments);

        EventInfoExtendedLORRIVEXVendoResult LORRIVEXVendoEventInfoExtendedRequest(IDeviceInformation device, EventInfoExtendedLORRIVEXVendoEventArguments eventArguments);

        void LORRIVEXVendoEventInfoExtendedNotification(IDeviceInformation device, EventInfoExtendedLORRIVEXVendoEventArguments eventArguments);

        /// <summary>
        /// Card identification has its own argument and result type for each terminal kind, so an
        /// implementer writes one handler pair per kind even when the logic is shared.
        /// </summary>
        CardIdentificationLORRIVEXVendoResult LORRIVEXVendoCardIdentificationRequest(IDeviceInformation device, CardIdentificationLORRIVEXVendoEventArguments eventArguments);

        void LORRIVEXVendoCardIdentificationNotification(IDeviceInformation device, CardIdentificationLORRIVEXVendoEventArguments eventArguments);

        CardIdentificationLORRIVEXTimeResult LORRIVEXTimeCardIdentificationRequest(IDeviceInformation device, CardIdentificationLORRIVEXTimeEventArguments eventArguments);

        void LORRIVEXTimeCardIdentificationNotification(IDeviceInformation device, CardIdentificationLORRIVEXTimeEventArguments eventArguments);

        /// <summary>
        /// ActionStarted events are notification-only for every terminal kind here, each with its
        /// own argument type.
        /// </summary>
        void LORRIVEXTimeActionStartedNotification(IDeviceInformation device, ActionStartedLORRIVEXTimeEventArguments eventArguments);

        CardIdentificationLORRIVEXVending6100GaldazaResult LORRIVEXVending6100GaldazaCardIdentificationRequest(IDeviceInformation device, CardIdentificationLORRIVEXVending6100GaldazaEventArguments eventArguments);

        void LORRIVEXVending6100GaldazaCardIdentificationNotification(IDeviceInformation device, CardIdentificationLORRIVEXVending6100GaldazaEventArguments eventArguments);

        void LORRIVEXVending6100GaldazaActionStartedNotification(IDeviceInformation device, ActionStartedLORRIVEXVending6100GaldazaEventArguments eventArguments);

        CardIdentificationLORRIVEXReturnResult LORRIVEXReturnCardIdentificationRequest(IDeviceInformation device, CardIdentificationLORRIVEXReturnEventArguments eventArguments);

        void LORRIVEXReturnCardIdentificationNotification(IDeviceInformation device, CardIdentificationLORRIVEXReturnEventArguments eventArguments);

        /// <summary>
        /// An alarm from a LORRIVEXReturn terminal is only notified and has no request form.
        /// </summary>
        void LORRIVEXReturnAlarmFiredNotification(IDeviceInformation device, AlarmFiredEventArguments eventArguments);

        void LORRIVEXReturnActionStartedNotification(IDeviceInformation device, ActionStartedLORRIVEXReturnEventArguments eventArguments);

        CardIdentificationLORRIVEXInfoResult LORRIVEXInfoCardIdentificationRequest(IDeviceInformation device, CardIdentificationLORRIVEXInfoEventArguments eventArguments);

        void LORRIVEXInfoCardIdentificationNotification(IDeviceInformation device, CardIdentificationLORRIVEXInfoEventArguments eventArguments);

        CardIdentificationLORRIVEXCashResult LORRIVEXCashCardIdentificationRequest(IDeviceInformation device, CardIdentificationLORRIVEXCashEventArguments eventArguments);

        void LORRIVEXCashCardIdentificationNotification(IDeviceInformation device, CardIdentificationLORRIVEXCashEventArguments eventArguments);

        CardIdentificationLORRIVEXAccessResult LORRIVEXAccessCardIdentificationRequest(IDeviceInformation device, CardIdentificationLORRIVEXAccessEventArguments eventArguments);

        void LORRIVEXAccessCardIdentificationNotification(IDeviceInformation device, CardIdentificationLORRIVEXAccessEventArguments eventArguments);

        ButtonPressedLORRIVEXAccessResult LORRIVEXAccessButtonPressedRequest(IDeviceInformation device, ButtonPressedEventArguments eventArguments);

        void LORRIVEXAccessButtonPressedNotification(IDeviceInformation device, ButtonPressedEventArguments eventArguments);

        void LORRIVEXAccessActionStartedNotification(IDeviceInformation device, ActionStartedLORRIVEXAccessEventArguments eventArguments);

        /// <summary>
        /// Cash insertion returns the shared CashInsertedGeneralResult rather than a
        /// LORRIVEXCash-specific type; cash collection is notification-only.
        /// </summary>
        CashInsertedGeneralResult LORRIVEXCashCashInsertRequest(IDeviceInformation device, CashInsertedEventArguments eventArguments);

        void LORRIVEXCashCashInsertNotification(IDeviceInformation device, CashInsertedEventArguments eventArguments);

        void LORRIVEXCashCashCollectedNotification(IDeviceInformation device, CashCollectedEventArguments eventArguments);

        CardIdentificationLORRIVEXVending6100Result LORRIVEXVending6100CardIdentificationRequest(IDeviceInformation device, CardIdentificationLORRIVEXVending6100EventArguments eventArguments);

        void LORRIVEXVending6100CardIdentificationNotification(IDeviceInformation device, CardIdentificationLORRIVEXVending6100EventArguments eventArguments);

        /// <summary>
        /// ProductVending, EndOfVend and Revalue have a request and no notification form.
        /// </summary>
        ProductVendingLORRIVEXVending6100Result LORRIVEXVending6100ProductVendingRequest(IDeviceInformation device, ProductVendingLORRIVEXVending6100EventArguments eventArguments);

        EndOfVendLORRIVEXVending6100Result LORRIVEXVending6100EndOfVendRequest(IDeviceInformation device, EndOfVendLORRIVEXVending6100EventArguments eventArguments);

        RevalueLORRIVEXVending6100Result LORRIVEXVending6100RevalueRequest(IDeviceInformation device, RevalueLORRIVEXVending6100EventArguments eventArguments);

        void LORRIVEXVending6100CashSaleNotification(IDeviceInformation device, CashSaleLORRIVEXVending6100EventArguments eventArguments);

        /// <summary>
        /// Vending6100 data arrives here with the device descriptor; IAccessEngineAdapter also
        /// declares a DataReceivedVending6100Notification that takes an object sender instead.
        /// </summary>
        void LORRIVEXVending6100DataReceivedNotification(IDeviceInformation device, DataReceivedVending6100EventArguments eventArguments);

        /// <summary>
        /// The last four events carry only the device and no argument object.
        /// </summary>
        void ActionCancelledNotification(IDeviceInformation device);

        void ConnectionLost(IDeviceInformation device);

        /// <summary>
        /// BookingsAvailable has no request form and returns nothing to the terminal.
        /// </summary>
        void BookingsAvailable(IDeviceInformation device);

        void ConnectionRecovered(IDeviceInformation device);
    }

    /// <summary>
    /// Access terminal (GATSTX70) events, implemented by an adapter, with the same Request and
    /// Notification roles as in IFunlineEventSection.
    /// </summary>
    public interface IAccessEventSection
    {
        /// <summary>
        /// GATSTX70 events pair a request with a notification for verify info, fingerprint request,
        /// fingerprint enrollment, booking request, booking and balances request.
        /// </summary>
        VerifyInfoGATSTX70Result GATSTX70VerifyInfoRequest(IDeviceInformation device, VerifyInfoGATSTX70EventArgs args);

        void GATSTX70VerifyInfoNotification(IDeviceInformation device, VerifyInfoGATSTX70EventArgs args);

        FingerprintRequestGATSTX70Result GATSTX70FingerprintRequestRequest(IDeviceInformation device, FingerprintRequestGATSTX70EventArgs args);

        void GATSTX70FingerprintRequestNotification(IDeviceInformation device, FingerprintRequestGATSTX70EventArgs args);

        FingerprintEnrollmentGATSTX70Result GATSTX70FingerprintEnrollmentRequest(IDeviceInformation device, FingerprintEnrollmentGATSTX70EventArgs args);

        void GATSTX70FingerprintEnrollmentNotification(IDeviceInformation device, FingerprintEnrollmentGATSTX70EventArgs args);

        /// <summary>
        /// BookingRequestRequest and BookingRequest are distinct events: the first uses the
        /// BookingRequestGATSTX70 types, the second the BookingGATSTX70 types.
        /// </summary>
        BookingRequestGATSTX70Result GATSTX70BookingRequestRequest(IDeviceInformation device, BookingRequestGATSTX70EventArgs args);

        void GATSTX70BookingRequestNotification(IDeviceInformation device, BookingRequestGATSTX70EventArgs args);

        BookingGATSTX70Result GATSTX70BookingRequest(IDeviceInformation device, BookingGATSTX70EventArgs args);

        void GATSTX70BookingNotification(IDeviceInformation device, BookingGATSTX70EventArgs args);

        BalancesRequestGATSTX70Result GATSTX70BalancesRequestRequest(IDeviceInformation device, BalancesRequestGATSTX70EventArgs args);

        void GATSTX70BalancesRequestNotification(IDeviceInformation device, BalancesRequestGATSTX70EventArgs args);

        /// <summary>
        /// Connection changes are named TerminalConnection...Notification here, whereas the funline
        /// section uses ConnectionLost and ConnectionRecovered.
        /// </summary>
        void TerminalConnectionReopenedNotification(IDeviceInformation device);

        void TerminalConnectionLostNotification(IDeviceInformation device);

        /// <summary>
        /// Device information is delivered as a plain string rather than a typed argument.
        /// </summary>
        void DeviceInformationReceivedNotification(IDeviceInformation device, string data);
    }

    /// <summary>
    /// Card writer events, implemented by an adapter. The four-argument CardDetectedNotification
    /// reports a card seen by a net writer.
    /// </summary>
    public interface ICardReaderEventSection
    {
        /// <summary>
        /// An implementer must provide both CardDetectedNotification overloads; they differ in
        /// parameter list, and this one takes the card writer alias of the event args.
        /// </summary>
        void CardDetectedNotification(IDeviceInformation device, CardReaderCardDetectedEventArgs eventArgs);

        /// <summary>
        /// Here the device comes last, after the card serial number, the card type string and the
        /// CardSectorsNetWriter sector data.
        /// </summary>
        void CardDetectedNotification(string serialNumber, string cardType, CardSectorsNetWriter cardSectors, IDeviceInformation device);

        void CardLostNotification(IDeviceInformation device);

        void ConnectionLostNotification(IDeviceInformation device);

        /// <summary>
        /// The card writer reports a recovered connection, while the net writer section below names
        /// its counterpart ConnectionReopenedNotification.
        /// </summary>
        void ConnectionRecoveredNotification(IDeviceInformation device);
    }

    /// <summary>
    /// Net writer events, implemented by an adapter.
    /// </summary>
    public interface INetWriterEventSection
    {
        /// <summary>
        /// Takes the net writer alias of CardDetectedEventArgs, not the card writer one used above.
        /// </summary>
        void CardDetectedNotification(IDeviceInformation device, NetWriterCardDetectedEventArgs eventArgs);

        void CardLostNotification(IDeviceInformation device);

        void ConnectionLostNotification(IDeviceInformation device);

        void ConnectionReopenedNotification(IDeviceInformation device);
    }

    /// <summary>
    /// Network scan results, implemented by an adapter.
    /// </summary>
    public interface IConfigurationEventsSection
    {
        /// <summary>
        /// DeviceScanner.DeviceConfiguration is written fully qualified since no using covers its
        /// namespace; results arrive as a whole list here or one at a time below.
        /// </summary>
        void DevicesFoundNotification(List<LORRIVEX.Comms.DeviceScanner.DeviceConfiguration> devices);

        /// <summary>
        /// Single-device results use the same DeviceConfiguration type as the list form.
        /// </summary>
        void SingleDeviceFoundNotification(LORRIVEX.Comms.DeviceScanner.DeviceConfiguration device);
    }
}

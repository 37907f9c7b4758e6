/*
 * Routes events raised by a terminal to the registered adapters and, for request-style events,
 * hands one adapter's answer back to the caller. Each handler first maps the sender to its device
 * record through AccessEngine.Instance.GetDeviceFromTerminal, then walks
 * AccessEngine.Instance.Adapters in enumeration order. Request handlers let at most one eligible
 * adapter answer and journal that answer, while the other adapters can receive a notification of
 * the same event; connection and debug handlers only notify. An exception from any adapter is
 * logged and stored in AccessEngine.Instance.LastEventException, and the loop moves on to the next
 * adapter.
 */
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Devices.Access.EventArguments;
using LORRIVEX.Comms.Devices.Access.Results;
using LORRIVEX.Logging;
using System;

namespace LORRIVEX.Comms.AccessEngine
{
    public partial class AccessEngineAccessExtension
    {
        #region Events

        /// <summary>
        /// Sets the pattern the other five request handlers repeat: the first eligible adapter in
        /// enumeration order answers and its result is returned. The other adapters are notified
        /// only when the device has SendNotificationsToAllAdapters set. For example, with adapters
        /// A (key k1) then B (key k2), a device created by k2, and notify-all set, A gets the
        /// notification first, then B answers and B's result is returned.
        /// </summary>
        internal VerifyInfoGATSTX70Result GATSTX70_VerifyInfo(object sender, VerifyInfoGATSTX70EventArgs args)
        {
            // Stays null when Adapters is empty, when no adapter is eligible, or when the eligible
            // adapter throws; callers therefore get null for "not answered".
            VerifyInfoGATSTX70Result result = null;
            // Makes sure only one adapter's answer is used even when several adapters pass the
            // eligibility check, which happens when CreatedByAdapter is Guid.Empty.
            bool receivedResult = false;
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (var adapter in AccessEngine.Instance.Adapters)
            {
                try
                {
                    // An adapter is eligible when it created the device or when the device has no
                    // creator (Guid.Empty). With an empty creator, the first adapter in
                    // enumeration order answers and any later ones fall through to the
                    // notification branch.
                    if (!receivedResult && (deviceInformation.CreatedByAdapter == adapter.Key || deviceInformation.CreatedByAdapter == Guid.Empty))
                    {
                        result = adapter.Value.AccessEventSection.GATSTX70VerifyInfoRequest(deviceInformation, args);
                        // Set only after the request call returns, so if that call throws, a later
                        // adapter can still answer when the creator is Guid.Empty. With a specific
                        // creator no other adapter matches, and the method returns null.
                        receivedResult = true;

                        // A null result is still counted as received; it is only reported in the
                        // journal as unanswered and is not retried with another adapter.
                        string resultInfo = result != null ? result.ID + ", Info1 " + (result.Info1 ?? "-") : "the request was not answered by the client";
                        ApplicationLogger.LogJournal("journal",
                            string.Format("Verify info requested by device Id {0} / VerifyId {1} / Error {2} / Result {3}",
                            deviceInformation.UniqueId, args.ID, args.Error, resultInfo));
                    }
                    else
                    {
                        // Without notify-all, adapters that are not asked to answer hear nothing
                        // about this event.
                        if (deviceInformation.SendNotificationsToAllAdapters)
                        {
                            adapter.Value.AccessEventSection.GATSTX70VerifyInfoNotification(deviceInformation, args);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catching per adapter keeps one failing adapter from blocking the request or
                    // notifications for the adapters after it.
                    ApplicationLogger.LogError("", ex);
                    // Each failure overwrites the previous one, so only the most recent exception
                    // across all handlers is kept.
                    AccessEngine.Instance.LastEventException = ex;
                }
            }

            return result;
        }

        /// <summary>
        /// Same selection and notification rules as GATSTX70_VerifyInfo; the journal records the
        /// answer's State and PersonalID, with "-" for a missing PersonalID or ItemID.
        /// </summary>
        internal FingerprintRequestGATSTX70Result GATSTX70_FingerprintRequest(object sender, FingerprintRequestGATSTX70EventArgs args)
        {
            FingerprintRequestGATSTX70Result result = null;
            bool receivedResult = false;
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (var adapter in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if (!receivedResult && (deviceInformation.CreatedByAdapter == adapter.Key || deviceInformation.CreatedByAdapter == Guid.Empty))
                    {
                        result = adapter.Value.AccessEventSection.GATSTX70FingerprintRequestRequest(deviceInformation, args);
                        receivedResult = true;

                        // State is shown as-is; only the optional text fields get the "-"
                        // placeholder.
                        string resultInfo = result != null ? result.State + ", PersonalId " + (result.PersonalID ?? "-") : "the request was not answered by the client";

                        ApplicationLogger.LogJournal("journal",
                            string.Format("Fingerprint requested by device Id {0} / ItemId {1} / Result {2}",
                            deviceInformation.UniqueId, args.ItemID ?? "-", resultInfo));
                    }
                    else
                    {
                        if (deviceInformation.SendNotificationsToAllAdapters)
                        {
                            adapter.Value.AccessEventSection.GATSTX70FingerprintRequestNotification(deviceInformation, args);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("", ex);
                    AccessEngine.Instance.LastEventException = ex;
                }
            }

            return result;
        }

        /// <summary>
        /// Same selection and notification rules as GATSTX70_VerifyInfo, applied to fingerprint
        /// enrollment; the journal records ItemID, Threshold and the answer's State.
        /// </summary>
        internal FingerprintEnrollmentGATSTX70Result GATSTX70_FingerprintEnrollment(object sender, FingerprintEnrollmentGATSTX70EventArgs args)
        {
            FingerprintEnrollmentGATSTX70Result result = null;
            bool receivedResult = false;
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (var adapter in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if (!receivedResult && (deviceInformation.CreatedByAdapter == adapter.Key || deviceInformation.CreatedByAdapter == Guid.Empty))
                    {
                        result = adapter.Value.AccessEventSection.GATSTX70FingerprintEnrollmentRequest(deviceInformation, args);
                        receivedResult = true;

                        // Only State goes into the journal, so the enrollment payload of the
                        // result never reaches the log.
                        string resultInfo = result != null ? result.State + " (due to security reasons the templates are not shown here)" : "the request was not answered by the client";

                        ApplicationLogger.LogJournal("journal",
                            string.Format("Fingerprint enrollment triggered by device Id {0} / ItemId {1} / Threshold {2} / Result {3}",
                            deviceInformation.UniqueId, args.ItemID ?? "-", args.Threshold ?? "-", resultInfo));
                    }
                    else
                    {
                        if (deviceInformation.SendNotificationsToAllAdapters)
                        {
                            adapter.Value.AccessEventSection.GATSTX70FingerprintEnrollmentNotification(deviceInformation, args);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("", ex);
                    AccessEngine.Instance.LastEventException = ex;
                }
            }

            return result;
        }

        /// <summary>
        /// Same selection and notification rules as GATSTX70_VerifyInfo; the journal line records
        /// the event time, item, booking code and reason, plus the answer's State and ID.
        /// </summary>
        internal BookingRequestGATSTX70Result GATSTX70_BookingRequest(object sender, BookingRequestGATSTX70EventArgs args)
        {
            BookingRequestGATSTX70Result result = null;
            bool receivedResult = false;
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (var adapter in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if (!receivedResult && (deviceInformation.CreatedByAdapter == adapter.Key || deviceInformation.CreatedByAdapter == Guid.Empty))
                    {
                        result = adapter.Value.AccessEventSection.GATSTX70BookingRequestRequest(deviceInformation, args);
                        receivedResult = true;

                        string resultInfo = result != null ? result.State + ", Id " + (result.ID ?? "-") : "the request was not answered by the client";

                        ApplicationLogger.LogJournal("journal",
                            string.Format("Online booking reported by device Id {0} / Time {1} / ItemId {2} / BookingCode {3} / Reason {4} / Result {5}",
                            deviceInformation.UniqueId, args.DateTime, args.ItemID ?? "-", args.BookingCode ?? "-", args.ReasonCode ?? "-", resultInfo));
                    }
                    else
                    {
                        if (deviceInformation.SendNotificationsToAllAdapters)
                        {
                            adapter.Value.AccessEventSection.GATSTX70BookingRequestNotification(deviceInformation, args);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("", ex);
                    AccessEngine.Instance.LastEventException = ex;
                }
            }

            return result;
        }

        /// <summary>
        /// Same selection and notification rules as GATSTX70_VerifyInfo; it differs from
        /// GATSTX70_BookingRequest in logging CardNo instead of ItemID and reducing the answer to
        /// its Success flag.
        /// </summary>
        internal BookingGATSTX70Result GATSTX70_Booking(object sender, BookingGATSTX70EventArgs args)
        {
            BookingGATSTX70Result result = null;
            bool receivedResult = false;
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (var adapter in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if (!receivedResult && (deviceInformation.CreatedByAdapter == adapter.Key || deviceInformation.CreatedByAdapter == Guid.Empty))
                    {
                        result = adapter.Value.AccessEventSection.GATSTX70BookingRequest(deviceInformation, args);
                        receivedResult = true;

                        // Success is formatted with ToString, so the journal shows True or False.
                        string resultInfo = result != null ? result.Success.ToString() : "the request was not answered by the client";

                        ApplicationLogger.LogJournal("journal",
                            string.Format("Offline booking reported by device Id {0} / Time {1} / CardNo {2} / BookingCode {3} / Reason {4} / Result {5}",
                            deviceInformation.UniqueId, args.DateTime, args.CardNo ?? "-", args.BookingCode ?? "-", args.ReasonCode ?? "-", resultInfo));
                    }
                    else
                    {
                        if (deviceInformation.SendNotificationsToAllAdapters)
                        {
                            adapter.Value.AccessEventSection.GATSTX70BookingNotification(deviceInformation, args);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("", ex);
                    AccessEngine.Instance.LastEventException = ex;
                }
            }

            return result;
        }

        /// <summary>
        /// Same selection and notification rules as GATSTX70_VerifyInfo; the journal records the
        /// requested item and the answer's State and DisplayText.
        /// </summary>
        internal BalancesRequestGATSTX70Result GATSTX70_BalancesRequest(object sender, BalancesRequestGATSTX70EventArgs args)
        {
            BalancesRequestGATSTX70Result result = null;
            bool receivedResult = false;
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (var adapter in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if (!receivedResult && (deviceInformation.CreatedByAdapter == adapter.Key || deviceInformation.CreatedByAdapter == Guid.Empty))
                    {
                        result = adapter.Value.AccessEventSection.GATSTX70BalancesRequestRequest(deviceInformation, args);
                        receivedResult = true;

                        string resultInfo = result != null ? result.State + ", Texts " + (result.DisplayText ?? "-") : "the request was not answered by the client";

                        ApplicationLogger.LogJournal("journal",
                            string.Format("Balances requested by device Id {0} / ItemId {1} / Result {2}",
                            deviceInformation.UniqueId, args.ItemID ?? "-", resultInfo));
                    }
                    else
                    {
                        if (deviceInformation.SendNotificationsToAllAdapters)
                        {
                            adapter.Value.AccessEventSection.GATSTX70BalancesRequestNotification(deviceInformation, args);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("", ex);
                    AccessEngine.Instance.LastEventException = ex;
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike the request handlers, nothing is returned, and every eligible adapter is notified
        /// rather than just one. Eligible here means the notify-all flag is set, the adapter
        /// created the device, or the creator is Guid.Empty. terminalName and terminalIPAddress are
        /// not passed on, so adapters see only the device record.
        /// </summary>
        internal void TerminalConnectionReopened(object sender, string terminalName, string terminalIPAddress)
        {
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);
            // The debug line is written once, before any adapter is called, so it appears even
            // when Adapters is empty.
            ApplicationLogger.LogDebug("devicecommunication", string.Format("Connection reopened to device Id {0}", deviceInformation.UniqueId));

            foreach (var adapter in AccessEngine.Instance.Adapters)
            {
                // With notify-all set, every adapter passes; otherwise only the creating adapter
                // passes, or all of them when the creator is Guid.Empty.
                if (deviceInformation.SendNotificationsToAllAdapters || deviceInformation.CreatedByAdapter == adapter.Key || deviceInformation.CreatedByAdapter == Guid.Empty)
                {
                    // The try sits inside the eligibility check, so a throwing adapter is logged
                    // and the loop goes on with the next one.
                    try
                    {
                        adapter.Value.AccessEventSection.TerminalConnectionReopenedNotification(deviceInformation);
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("", ex);
                        AccessEngine.Instance.LastEventException = ex;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of TerminalConnectionReopened for a lost connection, with the same eligibility
        /// rule and per-adapter error handling.
        /// </summary>
        internal void TerminalConnectionLost(object sender, string terminalName, string terminalIPAddress)
        {
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);
            ApplicationLogger.LogDebug("devicecommunication", string.Format("Connection lost to device Id {0}", deviceInformation.UniqueId));

            foreach (var adapter in AccessEngine.Instance.Adapters)
            {
                if (deviceInformation.SendNotificationsToAllAdapters || deviceInformation.CreatedByAdapter == adapter.Key || deviceInformation.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        adapter.Value.AccessEventSection.TerminalConnectionLostNotification(deviceInformation);
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("", ex);
                        AccessEngine.Instance.LastEventException = ex;
                    }
                }
            }
        }

        /// <summary>
        /// Passes the raw data string to each eligible adapter unchanged and writes no log line of
        /// its own.
        /// </summary>
        internal void DeviceInformationReceived(object sender, string data)
        {
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (var adapter in AccessEngine.Instance.Adapters)
            {
                if (deviceInformation.SendNotificationsToAllAdapters || deviceInformation.CreatedByAdapter == adapter.Key || deviceInformation.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        adapter.Value.AccessEventSection.DeviceInformationReceivedNotification(deviceInformation, data);
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("", ex);
                        AccessEngine.Instance.LastEventException = ex;
                    }
                }
            }
        }

        /// <summary>
        /// Calls ConnectionClosed on the adapter itself rather than on its AccessEventSection,
        /// using the same eligibility rule as the other notifications.
        /// </summary>
        internal void ConnectionClosed(object sender)
        {
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);
            ApplicationLogger.LogDebug("devicecommunication", string.Format("Connection closed to device Id {0}", deviceInformation.UniqueId));

            foreach (var adapter in AccessEngine.Instance.Adapters)
            {
                if (deviceInformation.SendNotificationsToAllAdapters || deviceInformation.CreatedByAdapter == adapter.Key || deviceInformation.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        adapter.Value.ConnectionClosed(deviceInformation);
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("", ex);
                        AccessEngine.Instance.LastEventException = ex;
                    }
                }
            }
        }

        /// <summary>
        /// Every exchange is logged once with the device id and an [I] prefix for incoming or [O]
        /// for outgoing data, then forwarded to each eligible adapter with the direction flag
        /// unchanged.
        /// </summary>
        internal void CommunicationDebug(object sender, bool incoming, string data)
        {
            IDeviceInformation deviceInformation = AccessEngine.Instance.GetDeviceFromTerminal(sender);
            ApplicationLogger.LogDebug("devicecommunication", deviceInformation.UniqueId + ": " + (incoming ? "[I] " : "[O] ") + data);

            foreach (var adapter in AccessEngine.Instance.Adapters)
            {
                if (deviceInformation.SendNotificationsToAllAdapters || deviceInformation.CreatedByAdapter == adapter.Key || deviceInformation.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        adapter.Value.CommunicationDebug(deviceInformation, incoming, data);
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("", ex);
                        AccessEngine.Instance.LastEventException = ex;
                    }
                }
            }
        }

        #endregion
    }
}

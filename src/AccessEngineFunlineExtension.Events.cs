/*
 * Routes each event raised by a terminal to the registered access-engine adapters and, for request
 * events, passes one adapter's answer back to the caller. Each handler first resolves the sending
 * terminal to its device record through AccessEngine.Instance.GetDeviceFromTerminal. It then walks
 * AccessEngine.Instance.Adapters and compares each adapter key with the device's CreatedByAdapter;
 * Guid.Empty counts as a match for any adapter. Request handlers send the request to the first
 * matching adapter and return its answer, and most of them also notify the other adapters when
 * SendNotificationsToAllAdapters is set. Notification handlers call every adapter that passes the
 * same test. Every adapter call sits in its own try block, so a failure is logged and stored in
 * the shared AccessEngine.Instance.LastEventException while the loop goes on; most handlers also
 * write a journal line describing the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIVEX.Comms.Devices.FunLine;
using LORRIVEX.Comms.Devices.FunLine.EventArguments;
using LORRIVEX.Comms.Devices.FunLine.Results;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Logging;

namespace LORRIVEX.Comms.AccessEngine
{
    public partial class AccessEngineFunlineExtension
    {
        #region LORRIVEX.Central

        /// <summary>
        /// Stellt die entsprechende Anfrage an den LORRIVEX.Central-Client(s).
        /// </summary>
        internal DirectAccessControlLORRIVEXCentralResult LORRIVEXCentral_DirectAccessControlExecuted(object sender, DirectAccessControlEventArguments eventArguments)
        {
            // Stays null unless the matching adapter's request call returns normally. Null is also
            // the outcome when no adapter key matches CreatedByAdapter, and in that case no
            // journal line is written at all. When the matching call throws, the result likewise
            // stays null.
            DirectAccessControlLORRIVEXCentralResult result = null;
            // Limits the request to the first matching adapter. When CreatedByAdapter is
            // Guid.Empty every adapter matches, and without this flag each adapter would be asked
            // in turn, with the last answer overwriting the earlier ones.
            bool resultProcessed = false;

            // The terminal object that raised the event is mapped to its device record, and the
            // record is not null-checked here. It is first dereferenced inside the per-adapter
            // try, so a null record would make every iteration throw and be logged, and the method
            // would return null.
            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            // The order in which Adapters enumerates decides which adapter answers for a device
            // with no owner (Guid.Empty). It also decides whether a non-owner's notification
            // arrives before or after the owner is asked.
            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                // Each adapter is wrapped in its own try, so an exception from one adapter's
                // section, or from the journal write, does not stop the remaining adapters from
                // being visited.
                try
                {
                    // Example with adapters A then B. If CreatedByAdapter is B and
                    // SendNotificationsToAllAdapters is true, A receives the notification first
                    // and B the request. If CreatedByAdapter is Guid.Empty, A receives the request
                    // and B the notification. With the flag false, non-owners receive nothing.
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        result = kvPair.Value.FunlineEventSection.LORRIVEXCentralDirectAccessControlExecutedRequest(deviceInfo, eventArguments);
                        // Set only after the request call returns. If the call throws, the flag
                        // stays false, so for an unowned device the next adapter in the loop is
                        // asked instead.
                        resultProcessed = true;

                        string resultText;
                        // Only NumberLockers from the answer goes into the journal text; the
                        // answer object is returned unchanged.
                        if (result != null)
                            resultText = result.NumberLockers.ToString();
                        else
                            resultText = "the request was not answered by the client";

                        // One journal line per answered request. It records the device id, the
                        // IsValidAccess flag reported by the terminal and the answer text, or the
                        // unanswered text when the adapter returned null.
                        ApplicationLogger.LogJournal("journal", string.Format("DirectAccessControl executed by device Id {0} / IsValidAccess {1} / Result {2}", deviceInfo.UniqueId, eventArguments.IsValidAccess, resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.DirectAccessControlExecutedNotification(deviceInfo, eventArguments);
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown. The caller still receives whatever result had
                    // been assigned before the failure, for example an answer whose journal write
                    // then threw.
                    ApplicationLogger.LogError("", ex);
                    // LastEventException is shared by all handlers in this class and keeps only
                    // the most recent failure; each caught exception overwrites the one before it.
                    AccessEngine.Instance.LastEventException = ex;
                }
            }

            // Returns the owner's answer or null. Notification calls to other adapters never
            // change the returned value.
            return result;
        }
        /// <summary>
        /// Same owner-request pattern for a card presented at a Central terminal; the answer's
        /// IsAuthorized flag is what the journal summarises.
        /// </summary>
        internal CardIdentificationLORRIVEXCentralResult LORRIVEXCentral_CardIdentificationRequested(object sender, CardIdentificationLORRIVEXCentralEventArguments eventArguments)
        {
            CardIdentificationLORRIVEXCentralResult result = null;
            // As in every request handler here, this flag keeps an unowned device from being asked
            // more than once when several adapters are registered.
            bool resultProcessed = false;

            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    // The owner test runs inside the try, so a null device record is caught per
                    // adapter rather than thrown to the caller.
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        result = kvPair.Value.FunlineEventSection.LORRIVEXCentralCardIdentificationRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        // Only IsAuthorized is turned into text. Other fields of the answer are
                        // neither read nor modified before it is returned.
                        if (result != null)
                            resultText = (result.IsAuthorized) ? "authorized" : "not authorized";
                        else
                            resultText = "the request was not answered by the client";

                        // string.Format renders a null argument as empty text, so a missing
                        // CardNumber appears as an empty CardUID field rather than throwing.
                        ApplicationLogger.LogJournal("journal", string.Format("Card identification requested by device {0} / CardUID {1} / Result {2}", deviceInfo.UniqueId, eventArguments.CardNumber, resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXCentralCardIdentificationNotification(deviceInfo, eventArguments);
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
        /// Owner-request pattern for a button press on a Central terminal. The event arguments go
        /// to the adapter but are not written to the journal.
        /// </summary>
        internal ButtonPressedLORRIVEXCentralResult LORRIVEXCentral_ButtonPressed(object sender, ButtonPressedEventArguments eventArguments)
        {
            ButtonPressedLORRIVEXCentralResult result = null;
            bool resultProcessed = false;

            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        // The owner's answer is stored before resultProcessed is set. A throw here
                        // therefore leaves the result null and, for an unowned device, lets the
                        // next adapter be asked.
                        result = kvPair.Value.FunlineEventSection.LORRIVEXCentralButtonPressedRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        if (result != null)
                            resultText = (result.IsAuthorized) ? "authorized" : "not authorized";
                        else
                            resultText = "the request was not answered by the client";

                        // The journal line holds only the device id and the authorization text,
                        // because nothing from the button event is logged.
                        ApplicationLogger.LogJournal("journal", string.Format("Button pressed triggered by device Id {0} / Result {1}", deviceInfo.UniqueId, resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXCentralButtonPressedNotification(deviceInfo, eventArguments);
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
        /// Notification-only handler: nothing is returned, and every adapter that passes the filter
        /// is called, not just the first one.
        /// </summary>
        internal void LORRIVEXCentral_ActionStarted(object sender, ActionStartedLORRIVEXCentralEventArguments eventArguments)
        {
            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                // The filter is a union. The flag alone is enough, and CreatedByAdapter equal to
                // Guid.Empty lets every adapter through even when the flag is false. The test sits
                // outside the try, so only exceptions from the adapter call or the journal write
                // are caught.
                if (deviceInfo.SendNotificationsToAllAdapters || deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        // An adapter that throws here gets no journal line, while the adapters
                        // after it are still notified.
                        kvPair.Value.FunlineEventSection.LORRIVEXCentralActionStartedNotification(deviceInfo, eventArguments);

                        // Written once per notified adapter, so an unowned device with three
                        // adapters produces three identical journal lines. Each line records
                        // EventType and InvolvedLockNumber from the terminal.
                        ApplicationLogger.LogJournal("journal", string.Format("Action started by device Id {0} / EventType {1} / Locker {2}", deviceInfo.UniqueId, eventArguments.EventType, eventArguments.InvolvedLockNumber));
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("", ex);
                        AccessEngine.Instance.LastEventException = ex;
                    }
                }
            }
        }

        #endregion // LORRIVEX.Central

        #region LORRIVEX.Vendo

        /// <summary>
        /// Stellt die entsprechende Anfrage an den LORRIVEX.Vendo-Client(s).
        /// </summary>
        internal ReaderStatusLORRIVEXVendoResult LORRIVEXVendo_ReaderStatusRequested(object sender, ReaderStatusLORRIVEXVendoEventArguments eventArguments)
        {
            // Owner-request pattern for a reader status report from a Vendo terminal; the reported
            // ReaderStatus is logged next to the answer's ResultState.
            ReaderStatusLORRIVEXVendoResult result = null;
            bool resultProcessed = false;

            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    // Owner test as in the Central handlers: only the first adapter whose key
                    // equals CreatedByAdapter, or any adapter for an unowned device, receives the
                    // request.
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        result = kvPair.Value.FunlineEventSection.LORRIVEXVendoReaderStatusRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        // ResultState is logged through ToString. A null answer is logged with the
                        // unanswered text and returned as null.
                        if (result != null)
                            resultText = result.ResultState.ToString();
                        else
                            resultText = "the request was not answered by the client";

                        ApplicationLogger.LogJournal("journal", string.Format("Reader status requested by device Id {0} / ReaderStatus {1} / Result {2}", deviceInfo.UniqueId, eventArguments.ReaderStatus, resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXVendoReaderStatusNotification(deviceInfo, eventArguments);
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
        /// Owner-request pattern for a reader info query; the terminal's InformationType is logged
        /// with the answer's ResultState.
        /// </summary>
        internal ReaderInfoLORRIVEXVendoResult LORRIVEXVendo_ReaderInfoRequested(object sender, ReaderInfoLORRIVEXVendoEventArguments eventArguments)
        {
            ReaderInfoLORRIVEXVendoResult result = null;
            bool resultProcessed = false;

            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        // Only the owner's answer is returned. With the flag set, other adapters
                        // receive LORRIVEXVendoReaderInfoNotification, whose outcome is not
                        // collected.
                        result = kvPair.Value.FunlineEventSection.LORRIVEXVendoReaderInfoRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        if (result != null)
                            resultText = result.ResultState.ToString();
                        else
                            resultText = "the request was not answered by the client";

                        ApplicationLogger.LogJournal("journal", string.Format("Reader info requested by device Id {0} / Type {1} / Result {2}", deviceInfo.UniqueId, eventArguments.InformationType, resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXVendoReaderInfoNotification(deviceInfo, eventArguments);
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
        /// Owner-request pattern for an info query on a selection. The journal line combines Choice
        /// and Price from the terminal with ResultState and Price from the answer.
        /// </summary>
        internal GetInfoLORRIVEXVendoResult LORRIVEXVendo_GetInfoRequested(object sender, GetInfoLORRIVEXVendoEventArguments eventArguments)
        {
            GetInfoLORRIVEXVendoResult result = null;
            bool resultProcessed = false;

            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        result = kvPair.Value.FunlineEventSection.LORRIVEXVendoGetInfoRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        // The text is built by concatenation, which calls ToString on each part: a
                        // state S with price 150 gives "S, Price 150".
                        if (result != null)
                            resultText = result.ResultState + ", Price " + result.Price;
                        else
                            resultText = "the request was not answered by the client";

                        // The event Price and the answer Price are both logged, so a price changed
                        // by the adapter shows up as two different values on one line.
                        ApplicationLogger.LogJournal("journal", string.Format("Info requested by device Id {0} / Choice {1} / Price {2} / Result {3}", deviceInfo.UniqueId, eventArguments.Choice, eventArguments.Price, resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXVendoGetInfoRequest(deviceInfo, eventArguments);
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
        /// Owner-request pattern for an event info query; the terminal's ActionID is logged with
        /// the answer's ResultState.
        /// </summary>
        internal EventInfoLORRIVEXVendoResult LORRIVEXVendo_EventInfoRequested(object sender, EventInfoLORRIVEXVendoEventArguments eventArguments)
        {
            EventInfoLORRIVEXVendoResult result = null;
            bool resultProcessed = false;

            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        // The owner's answer is kept for the return value. When the flag is set,
                        // later adapters get only LORRIVEXVendoEventInfoNotification.
                        result = kvPair.Value.FunlineEventSection.LORRIVEXVendoEventInfoRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        if (result != null)
                            resultText = result.ResultState.ToString();
                        else
                            resultText = "the request was not answered by the client";

                        ApplicationLogger.LogJournal("journal", string.Format("Event info requested by device Id {0} / ActionId {1} / Result {2}", deviceInfo.UniqueId, eventArguments.ActionID, resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXVendoEventInfoNotification(deviceInfo, eventArguments);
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
        /// Owner-request pattern for an extended event record. The terminal's DateTime, EventType
        /// and CardNumber are logged, with "-" in place of a null card number.
        /// </summary>
        internal EventInfoExtendedLORRIVEXVendoResult LORRIVEXVendo_EventInfoExtendedRequested(object sender, EventInfoExtendedLORRIVEXVendoEventArguments eventArguments)
        {
            EventInfoExtendedLORRIVEXVendoResult result = null;
            bool resultProcessed = false;

            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        result = kvPair.Value.FunlineEventSection.LORRIVEXVendoEventInfoExtendedRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        if (result != null)
                            resultText = result.ResultState.ToString();
                        else
                            resultText = "the request was not answered by the client";

                        // DateTime is formatted by string.Format with the current culture, so the
                        // journal text for the same time can differ between machines.
                        ApplicationLogger.LogJournal("journal", string.Format("Extended event info requested by device Id {0} / Time {1} / Event {2} / Card {3} / Result {4}", deviceInfo.UniqueId, eventArguments.DateTime, eventArguments.EventType, eventArguments.CardNumber ?? "-", resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXVendoEventInfoExtendedNotification(deviceInfo, eventArguments);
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
        /// Card identification for a Vendo terminal, using the same owner rule and flag handling as
        /// the Central card handler.
        /// </summary>
        internal CardIdentificationLORRIVEXVendoResult LORRIVEXVendo_CardIdentificationRequested(object sender, CardIdentificationLORRIVEXVendoEventArguments eventArguments)
        {
            CardIdentificationLORRIVEXVendoResult result = null;
            bool resultProcessed = false;
            IDeviceInformation deviceInfo;

            deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    // For an owned device the owner key matches at most one pass of the loop,
                    // unless Adapters yields the same key twice. For an unowned device every pass
                    // matches until an answer has been recorded.
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        result = kvPair.Value.FunlineEventSection.LORRIVEXVendoCardIdentificationRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        if (result != null)
                            resultText = (result.IsAuthorized) ? "authorized" : "not authorized";
                        else
                            resultText = "the request was not answered by the client";

                        // A null CardNumber is logged as an empty UID, because string.Format turns
                        // null arguments into empty text.
                        ApplicationLogger.LogJournal("journal", string.Format("Card identification requested by device {0} / UID {1} / Result {2}", deviceInfo.UniqueId, eventArguments.CardNumber, resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXVendoCardIdentificationNotification(deviceInfo, eventArguments);
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("", ex);
                    AccessEngine.Instance.LastEventException = ex;
                }
            }

            return result;
        }

        #endregion // LORRIVEX.Vendo

        #region LORRIVEX.Time

        /// <summary>
        /// Stellt die entsprechende Anfrage an den LORRIVEX.Time-Client(s).
        /// </summary>
        internal CardIdentificationLORRIVEXTimeResult LORRIVEXTime_CardIdentificationRequested(object sender, CardIdentificationLORRIVEXTimeEventArguments eventArguments)
        {
            // Card identification for a Time terminal, with the same owner-request and
            // notification pattern.
            CardIdentificationLORRIVEXTimeResult result = null;
            bool resultProcessed = false;
            IDeviceInformation deviceInfo;

            deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        // The owner's answer, or null, becomes the return value. A throw leaves it
                        // null and is recorded in LastEventException.
                        result = kvPair.Value.FunlineEventSection.LORRIVEXTimeCardIdentificationRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        if (result != null)
                            resultText = (result.IsAuthorized) ? "authorized" : "not authorized";
                        else
                            resultText = "the request was not answered by the client";

                        // Logs authorized or not authorized, or the unanswered text, next to the
                        // device id and card UID.
                        ApplicationLogger.LogJournal("journal", string.Format("Card identification requested by device Id {0} / UID {1} / Result {2}", deviceInfo.UniqueId, eventArguments.CardNumber, resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXTimeCardIdentificationNotification(deviceInfo, eventArguments);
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
        /// Notification fan-out as in LORRIVEXCentral_ActionStarted, but the journal line carries
        /// only the device id and none of the event details.
        /// </summary>
        internal void LORRIVEXTime_ActionStarted(object sender, ActionStartedLORRIVEXTimeEventArguments eventArguments)
        {
            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                // With CreatedByAdapter set and the flag false, only adapters whose key equals the
                // owner are notified; otherwise every passing adapter is called.
                if (deviceInfo.SendNotificationsToAllAdapters || deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        // The event arguments are passed through unchanged; no result comes back
                        // from a notification.
                        kvPair.Value.FunlineEventSection.LORRIVEXTimeActionStartedNotification(deviceInfo, eventArguments);

                        ApplicationLogger.LogJournal("journal", string.Format("Action started by device Id {0}", deviceInfo.UniqueId));
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("", ex);
                        AccessEngine.Instance.LastEventException = ex;
                    }
                }
            }
        }

        #endregion // LORRIVEX.Time

        #region LORRIVEX.Vending

        /// <summary>
        /// This handles card identification from the Vending6100Galdaza terminal, using the same
        /// owner rule as the other requests.
        /// </summary>
        internal CardIdentificationLORRIVEXVending6100GaldazaResult LORRIVEXVending6100Galdaza_CardIdentificationRequested(object sender, CardIdentificationLORRIVEXVending6100GaldazaEventArguments eventArguments)
        {
            CardIdentificationLORRIVEXVending6100GaldazaResult result = null;
            bool resultProcessed = false;
            IDeviceInformation deviceInfo;


            // Unlike the Vending6100 handler further down, the journal text here is only
            // authorized or not authorized, and no status code is read from the answer.
            deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    // Adapters that are not asked receive
                    // LORRIVEXVending6100GaldazaCardIdentificationNotification only when the
                    // device has SendNotificationsToAllAdapters set.
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        result = kvPair.Value.FunlineEventSection.LORRIVEXVending6100GaldazaCardIdentificationRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        if (result != null)
                            resultText = (result.IsAuthorized) ? "authorized" : "not authorized";
                        else
                            resultText = "the request was not answered by the client";

                        ApplicationLogger.LogJournal("journal", string.Format("Card identification requested by device Id {0} / UID {1} / Result {2}", deviceInfo.UniqueId, eventArguments.CardNumber, resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXVending6100GaldazaCardIdentificationNotification(deviceInfo, eventArguments);
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("", ex);
                    AccessEngine.Instance.LastEventException = ex;
                }
            }

            // Returns the answer as the adapter produced it; nothing is adjusted after the loop.
            return result;
        }
        /// <summary>
        /// Action-started events for Vending6100Galdaza go to every matching adapter.
        /// </summary>
        internal void LORRIVEXVending6100Galdaza_ActionStarted(object sender, ActionStartedLORRIVEXVending6100GaldazaEventArguments eventArguments)
        {
            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                // Passing means the flag is set, the adapter owns the device, or the device has no
                // owner. With the flag false and an owner set, only adapters with the owner's key
                // are notified.
                if (deviceInfo.SendNotificationsToAllAdapters || deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        kvPair.Value.FunlineEventSection.LORRIVEXVending6100GaldazaActionStartedNotification(deviceInfo, eventArguments);

                        // One journal line per notified adapter, holding only the device id.
                        ApplicationLogger.LogJournal("journal", string.Format("Action started by device Id {0}", deviceInfo.UniqueId));
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("", ex);
                        AccessEngine.Instance.LastEventException = ex;
                    }
                }
            }
        }

        #endregion // LORRIVEX.Vending

        #region LORRIVEX.Return

        /// <summary>
        /// Owner-request pattern for card identification at a return terminal; the answer is
        /// returned unchanged.
        /// </summary>
        internal CardIdentificationLORRIVEXReturnResult LORRIVEXReturn_CardIdentificationRequested(object sender, CardIdentificationLORRIVEXReturnEventArguments eventArguments)
        {
            CardIdentificationLORRIVEXReturnResult result = null;
            bool resultProcessed = false;
            IDeviceInformation deviceInfo;

            deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        // Stored before resultProcessed is set, so a throwing adapter leaves the
                        // result null and, for an unowned device, passes the request on to the
                        // next adapter.
                        result = kvPair.Value.FunlineEventSection.LORRIVEXReturnCardIdentificationRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        if (result != null)
                            resultText = (result.IsAuthorized) ? "authorized" : "not authorized";
                        else
                            resultText = "the request was not answered by the client";

                        ApplicationLogger.LogJournal("journal", string.Format("Card identification requested by device Id {0} / UID {1} / Result {2}", deviceInfo.UniqueId, eventArguments.CardNumber, resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXReturnCardIdentificationNotification(deviceInfo, eventArguments);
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
        /// Alarm fan-out: the alarm details in the event arguments go to each passing adapter, but
        /// the journal line records only the device id.
        /// </summary>
        internal void LORRIVEXReturn_AlarmFired(object sender, AlarmFiredEventArguments eventArguments)
        {
            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                if (deviceInfo.SendNotificationsToAllAdapters || deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        // If this call throws, that adapter's journal line is skipped and the
                        // alarm still reaches the adapters after it.
                        kvPair.Value.FunlineEventSection.LORRIVEXReturnAlarmFiredNotification(deviceInfo, eventArguments);

                        ApplicationLogger.LogJournal("journal", string.Format("Alarm fired by device Id {0}", deviceInfo.UniqueId));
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
        /// Action-started fan-out for a return terminal, with the same filter and one journal line
        /// per notified adapter.
        /// </summary>
        internal void LORRIVEXReturn_ActionStarted(object sender, ActionStartedLORRIVEXReturnEventArguments eventArguments)
        {
            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                if (deviceInfo.SendNotificationsToAllAdapters || deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        kvPair.Value.FunlineEventSection.LORRIVEXReturnActionStartedNotification(deviceInfo, eventArguments);

                        ApplicationLogger.LogJournal("journal", string.Format("Action started by device Id {0}", deviceInfo.UniqueId));
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("", ex);
                        AccessEngine.Instance.LastEventException = ex;
                    }
                }
            }
        }

        #endregion // LORRIVEX.Return

        #region LORRIVEX.Info

        /// <summary>
        /// Owner-request pattern for card identification at an info terminal, followed by a
        /// normalisation of the answer's Texts after the loop.
        /// </summary>
        internal CardIdentificationLORRIVEXInfoResult LORRIVEXInfo_CardIdentificationRequested(object sender, CardIdentificationLORRIVEXInfoEventArguments eventArguments)
        {
            CardIdentificationLORRIVEXInfoResult result = null;
            bool resultProcessed = false;

            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        result = kvPair.Value.FunlineEventSection.LORRIVEXInfoCardIdentificationRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        if (result != null)
                            resultText = (result.IsAuthorized) ? "authorized" : "not authorized";
                        else
                            resultText = "the request was not answered by the client";

                        ApplicationLogger.LogJournal("journal", string.Format("Card identification requested by device {0} / UID {1} / Result {2}", deviceInfo.UniqueId, eventArguments.CardNumber ?? "-", resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXInfoCardIdentificationNotification(deviceInfo, eventArguments);
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("", ex);
                    AccessEngine.Instance.LastEventException = ex;
                }
            }

            // After the loop, non-empty Texts in the answer are made to end with a semicolon.
            // "A;B" becomes "A;B;", "A;B;" is left as it is, and null or empty text is left
            // untouched. The step runs on whatever answer was stored, even when its journal write
            // threw.
            if (result != null && !String.IsNullOrEmpty(result.Texts) && result.Texts.Last() != ';')
                result.Texts += ";";

            return result;
        }

        #endregion // LORRIVEX.Info

        #region LORRIVEX.Cash

        /// <summary>
        /// Owner-request pattern for card identification at a cash terminal; only the authorization
        /// flag is summarised in the journal.
        /// </summary>
        internal CardIdentificationLORRIVEXCashResult LORRIVEXCash_CardIdentificationRequested(object sender, CardIdentificationLORRIVEXCashEventArguments eventArguments)
        {
            CardIdentificationLORRIVEXCashResult result = null;
            bool resultProcessed = false;

            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        // Adapters that are not asked receive
                        // LORRIVEXCashCardIdentificationNotification only when the device's flag
                        // is set.
                        result = kvPair.Value.FunlineEventSection.LORRIVEXCashCardIdentificationRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        if (result != null)
                            resultText = (result.IsAuthorized) ? "authorized" : "not authorized";
                        else
                            resultText = "the request was not answered by the client";

                        ApplicationLogger.LogJournal("journal", string.Format("Card identification requested by device Id {0} / UID {1} / Result {2}", deviceInfo.UniqueId, eventArguments.CardNumber, resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXCashCardIdentificationNotification(deviceInfo, eventArguments);
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("", ex);
                    AccessEngine.Instance.LastEventException = ex;
                }
            }

            return result;
        }

        #endregion // LORRIVEX.Cash

        #region LORRIVEX.Access

        /// <summary>
        /// Stellt die entsprechende Anfrage an den LORRIVEX.Access-Client(s).
        /// </summary>
        internal void LORRIVEXAccess_DirectAccessControlExecuted(object sender, DirectAccessControlEventArguments eventArguments)
        {
            // Unlike the Central variant, which asks the owner for a result, direct access control
            // at an access terminal is only fanned out as notifications and returns nothing.
            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                if (deviceInfo.SendNotificationsToAllAdapters || deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        kvPair.Value.FunlineEventSection.DirectAccessControlExecutedNotification(deviceInfo, eventArguments);

                        // One journal line per notified adapter, carrying IsValidAccess from the
                        // terminal.
                        ApplicationLogger.LogJournal("journal", string.Format("Direct access control executed by device with Id {0} / IsValidAccess {1}", deviceInfo.UniqueId, eventArguments.IsValidAccess));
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
        /// Card identification for an access terminal that also reconciles the device's opened mode
        /// with the answer's OpenedModeChange. The value written back into that field is computed
        /// below and replaces what the adapter returned.
        /// </summary>
        internal CardIdentificationLORRIVEXAccessResult LORRIVEXAccess_CardIdentificationRequested(object sender, CardIdentificationLORRIVEXAccessEventArguments eventArguments)
        {
            CardIdentificationLORRIVEXAccessResult result = null;
            bool resultProcessed = false;

            IDeviceInformation deviceInfo;

            // The current mode of the device and the mode last set by a client, which is null when
            // none is set. Both are read once before the loop and are not read again after
            // SetOpenedMode.
            OpenedMode deviceOpenedMode;
            OpenedMode? deviceOpenedModeSet;

            // Stays None unless the reconciliation below picks a change to report back to the
            // terminal.
            OpenedModeChange openedModeAction = OpenedModeChange.None;

            deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            deviceOpenedMode = AccessEngine.Instance.GetOpenedMode(deviceInfo);
            deviceOpenedModeSet = AccessEngine.Instance.GetOpenedModeSetByClient(deviceInfo);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        // Unlike the other request handlers, resultProcessed is set only for a
                        // non-null answer. For an unowned device, a null answer therefore lets the
                        // next adapter be asked.
                        result = kvPair.Value.FunlineEventSection.LORRIVEXAccessCardIdentificationRequest(deviceInfo, eventArguments);

                        if (result != null)
                        {
                            // A change requested by the adapter is turned into a mode and stored.
                            // Change Off becomes mode Access, Access_24Hour stays Access_24Hour,
                            // and On becomes mode Off. Any other value leaves deviceOpenedModeSet
                            // at the value read from GetOpenedModeSetByClient, which is then
                            // stored again when it is not null.
                            if (result.OpenedModeChange != OpenedModeChange.None)
                            {
                                switch (result.OpenedModeChange)
                                {
                                    case OpenedModeChange.Off:
                                        deviceOpenedModeSet = OpenedMode.Access;
                                        break;
                                    case OpenedModeChange.Access_24Hour:
                                        deviceOpenedModeSet = OpenedMode.Access_24Hour;
                                        break;
                                    case OpenedModeChange.On:
                                        deviceOpenedModeSet = OpenedMode.Off;
                                        break;
                                    default:
                                        break;
                                }

                                // SetOpenedMode runs only when a mode is known. openedModeAction
                                // stays None on this path, so the answer's OpenedModeChange is
                                // reset to None before it is returned.
                                if (deviceOpenedModeSet != null)
                                    AccessEngine.Instance.SetOpenedMode(deviceInfo, (OpenedMode)deviceOpenedModeSet);
                            }
                            else
                            {
                                // When no change was requested but a client-set mode exists that
                                // differs from the current one, the inverse mapping turns it back
                                // into a change. Example: current Off with client-set Access gives
                                // action Off, and client-set Off gives action On.
                                if (deviceOpenedModeSet != null && deviceOpenedMode != deviceOpenedModeSet)
                                {
                                    switch (deviceOpenedModeSet)
                                    {
                                        case OpenedMode.Off:
                                            openedModeAction = OpenedModeChange.On;
                                            break;
                                        case OpenedMode.Access_24Hour:
                                            openedModeAction = OpenedModeChange.Access_24Hour;
                                            break;
                                        case OpenedMode.Access:
                                            openedModeAction = OpenedModeChange.Off;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else if (deviceOpenedMode == OpenedMode.Access_24Hour || deviceOpenedMode == OpenedMode.Access)
                                {
                                    // Otherwise the current mode alone decides: Access gives
                                    // action Off and Access_24Hour gives action Access_24Hour. A
                                    // current mode of Off, whether or not it equals the client-set
                                    // mode, leaves the action None.
                                    switch (deviceOpenedMode)
                                    {
                                        case OpenedMode.Access:
                                            openedModeAction = OpenedModeChange.Off;
                                            break;
                                        case OpenedMode.Access_24Hour:
                                            openedModeAction = OpenedModeChange.Access_24Hour;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }

                            // Overwrites the change the adapter supplied with the reconciled
                            // action, so the terminal receives only what this method decided.
                            result.OpenedModeChange = openedModeAction;

                            resultProcessed = true;

                            // Logs the authorization outcome. The reconciled opened-mode action is
                            // not part of the journal line.
                            string resultText = (result.IsAuthorized) ? "authorized" : "not authorized";

                            ApplicationLogger.LogJournal("journal", string.Format("Card identification requested by device Id {0} / UID {1} / Result {2}", deviceInfo.UniqueId, eventArguments.CardNumber, resultText));
                        }
                        else // Im Standard war keine Delegate verbunden.
                        {
                            ApplicationLogger.LogJournal("journal", string.Format("Card identification requested by device Id {0} / UID {1} / Result {2}", deviceInfo.UniqueId, eventArguments.CardNumber, "the request was not answered by the client"));
                        }
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXAccessCardIdentificationNotification(deviceInfo, eventArguments);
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
        /// Owner-request pattern for a button press at an access terminal, identical in flow to the
        /// Central button handler.
        /// </summary>
        internal ButtonPressedLORRIVEXAccessResult LORRIVEXAccess_ButtonPressed(object sender, ButtonPressedEventArguments eventArguments)
        {
            ButtonPressedLORRIVEXAccessResult result = null;
            bool resultProcessed = false;

            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        // The owner's answer is returned as is; no opened-mode handling applies to
                        // button presses.
                        result = kvPair.Value.FunlineEventSection.LORRIVEXAccessButtonPressedRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        if (result != null)
                            resultText = (result.IsAuthorized) ? "authorized" : "not authorized";
                        else
                            resultText = "the request was not answered by the client";

                        ApplicationLogger.LogJournal("journal", string.Format("Button pressed triggered by device Id {0} / Result {1}", deviceInfo.UniqueId, resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXAccessButtonPressedNotification(deviceInfo, eventArguments);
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
        /// Action-started fan-out for an access terminal, with one journal line per notified
        /// adapter.
        /// </summary>
        internal void LORRIVEXAccess_ActionStarted(object sender, ActionStartedLORRIVEXAccessEventArguments eventArguments)
        {
            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                if (deviceInfo.SendNotificationsToAllAdapters || deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        kvPair.Value.FunlineEventSection.LORRIVEXAccessActionStartedNotification(deviceInfo, eventArguments);
                        
                        ApplicationLogger.LogJournal("journal", string.Format("Action started by device Id {0}", deviceInfo.UniqueId));
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("", ex);
                        AccessEngine.Instance.LastEventException = ex;
                    }
                }
            }
        }

        #endregion // LORRIVEX.Access

        #region LORRIVEX.Cash

        /// <summary>
        /// Owner-request pattern for inserted cash. The method returns the general result type,
        /// while the journal reads authorization and status from it as CashInsertedResult.
        /// </summary>
        internal CashInsertedGeneralResult LORRIVEXCash_CashInserted(object sender, CashInsertedEventArguments eventArguments)
        {
            CashInsertedGeneralResult result = null;
            bool resultProcessed = false;

            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        result = kvPair.Value.FunlineEventSection.LORRIVEXCashCashInsertRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        // The answer is cast to CashInsertedResult. If it is another
                        // CashInsertedGeneralResult type, the cast throws and is caught, so no
                        // journal line is written, yet the answer is still returned. Sample text:
                        // "authorized, Status S, NewBalance B".
                        if (result != null)
                            resultText = (((CashInsertedResult)result).IsAuthorized ? "authorized, Status " : "not authorized, Status ") + ((CashInsertedResult)result).StatusCode + ", NewBalance " + result.NewBalance;
                        else
                            resultText = "the request was not answered by the client";

                        // Records the inserted CashValue and the card number, with "-" for a null
                        // card number.
                        ApplicationLogger.LogJournal("journal", string.Format("Card inserted by device Id {0} / CashValue {1} / UID {2} / Result {3}", deviceInfo.UniqueId, eventArguments.CashValue, eventArguments.CardNumber ?? "-", resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXCashCashInsertNotification(deviceInfo, eventArguments);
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
        /// Cash-collected fan-out. Each passing adapter is notified and gets its own journal line,
        /// with "-" for a null card number.
        /// </summary>
        internal void LORRIVEXCash_CashCollected(object sender, CashCollectedEventArguments eventArguments)
        {
            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                if (deviceInfo.SendNotificationsToAllAdapters || deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        kvPair.Value.FunlineEventSection.LORRIVEXCashCashCollectedNotification(deviceInfo, eventArguments);

                        ApplicationLogger.LogJournal("journal", string.Format("Cash collected by device Id {0} / CashValue {1} / UID {2}", deviceInfo.UniqueId, eventArguments.CashValue, eventArguments.CardNumber ?? "-"));
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("", ex);
                        AccessEngine.Instance.LastEventException = ex;
                    }
                }
            }
        }

        #endregion // LORRIVEX.Cash

        #region LORRIVEX.Vending

        /// <summary>
        /// Card identification for a Vending6100 terminal, whose journal text also carries a status
        /// code read from the answer.
        /// </summary>
        internal CardIdentificationLORRIVEXVending6100Result LORRIVEXVending6100_CardIdentificationRequested(object sender, CardIdentificationLORRIVEXVending6100EventArguments eventArguments)
        {
            CardIdentificationLORRIVEXVending6100Result result = null;
            bool resultProcessed = false;
            IDeviceInformation deviceInfo;

            deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        result = kvPair.Value.FunlineEventSection.LORRIVEXVending6100CardIdentificationRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        // The answer is cast to CardIdentificationResult to read StatusCode,
                        // giving for example "not authorized, Status S". If the answer is not of
                        // that type, the cast throws after the answer was stored, so it is
                        // returned without a journal line.
                        if (result != null)
                            resultText = (result.IsAuthorized ? "authorized, Status " : "not authorized, Status ") + ((CardIdentificationResult)result).StatusCode;
                        else
                            resultText = "the request was not answered by the client";

                        ApplicationLogger.LogJournal("journal", string.Format("Card identification requested by device Id {0} / UID {1} / Result {2}", deviceInfo.UniqueId, eventArguments.CardNumber, resultText));
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXVending6100CardIdentificationNotification(deviceInfo, eventArguments);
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
        /// Request-only: there is no notification branch, so even with
        /// SendNotificationsToAllAdapters set the other adapters learn nothing about the vend.
        /// </summary>
        internal ProductVendingLORRIVEXVending6100Result LORRIVEXVending6100_ProductVending(object sender, ProductVendingLORRIVEXVending6100EventArguments eventArguments)
        {
            ProductVendingLORRIVEXVending6100Result result = null;
            bool resultProcessed = false;

            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        result = kvPair.Value.FunlineEventSection.LORRIVEXVending6100ProductVendingRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        // ProductAllowed is the only field summarised. The logged ProductId comes
                        // from the terminal's event, not from the answer.
                        if (result != null)
                            resultText = (result.ProductAllowed) ? "product allowed" : "product not allowed";
                        else
                            resultText = "the request was not answered by the client";

                        ApplicationLogger.LogJournal("journal", string.Format("Product vending requested by device Id {0} / UID {1} / ProductId {2} / Result {3}", deviceInfo.UniqueId, eventArguments.CardUID ?? "-", eventArguments.ProductId, resultText));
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
        /// Request-only handler for the end of a vend. Like product vending, it has no notification
        /// branch for non-owners.
        /// </summary>
        internal EndOfVendLORRIVEXVending6100Result LORRIVEXVending6100_EndOfVend(object sender, EndOfVendLORRIVEXVending6100EventArguments eventArguments)
        {
            EndOfVendLORRIVEXVending6100Result result = null;
            bool resultProcessed = false;

            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        result = kvPair.Value.FunlineEventSection.LORRIVEXVending6100EndOfVendRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        // StatusCode is logged through ToString next to the card UID, with "-" for
                        // a null UID, and the ProductId.
                        if (result != null)
                            resultText = result.StatusCode.ToString();
                        else
                            resultText = "the request was not answered by the client";

                        ApplicationLogger.LogJournal("journal", string.Format("End of vending requested by device Id {0} / UID {1} / ProductId {2} / Result {3}", deviceInfo.UniqueId, eventArguments.CardUID ?? "-", eventArguments.ProductId, resultText));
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
        /// Request-only handler for revaluing a card. Only the owner, or the first adapter for an
        /// unowned device, is asked.
        /// </summary>
        internal RevalueLORRIVEXVending6100Result LORRIVEXVending6100_Revalue(object sender, RevalueLORRIVEXVending6100EventArguments eventArguments)
        {
            RevalueLORRIVEXVending6100Result result = null;
            bool resultProcessed = false;

            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        result = kvPair.Value.FunlineEventSection.LORRIVEXVending6100RevalueRequest(deviceInfo, eventArguments);
                        resultProcessed = true;

                        string resultText;
                        if (result != null)
                            resultText = result.StatusCode.ToString();
                        else
                            resultText = "the request was not answered by the client";

                        // Logs the requested RevalueAmount from the terminal and the answer's
                        // StatusCode, not any resulting balance.
                        ApplicationLogger.LogJournal("journal", string.Format("Revalue requested by device Id {0} / UID {1} / Amount {2} / Result {3}", deviceInfo.UniqueId, eventArguments.CardUID ?? "-", eventArguments.RevalueAmount, resultText));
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
        /// Delivered to the owner only, once, with no branch for other adapters. Here
        /// resultProcessed simply stops repeated delivery for an unowned device, since nothing is
        /// returned.
        /// </summary>
        internal void LORRIVEXVending6100_CashSale(object sender, CashSaleLORRIVEXVending6100EventArguments eventArguments)
        {
            bool resultProcessed = false;

            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!resultProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        kvPair.Value.FunlineEventSection.LORRIVEXVending6100CashSaleNotification(deviceInfo, eventArguments);
                        // Set after the notification returns. If it throws, an unowned device's
                        // sale is offered to the next adapter.
                        resultProcessed = true;
                        
                        ApplicationLogger.LogJournal("journal", string.Format("Cash sale notified by device Id {0} / Price {1} / ProductId {2}", deviceInfo.UniqueId, eventArguments.Price, eventArguments.ProductId));
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("", ex);
                    AccessEngine.Instance.LastEventException = ex;
                }
            }
        }
        /// <summary>
        /// Direct access control at a Vending6100 terminal is fanned out as notifications, exactly
        /// like the access-terminal variant.
        /// </summary>
        internal void LORRIVEXVending6100_DirectAccessControlExecuted(object sender, DirectAccessControlEventArguments eventArguments)
        {
            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                if (deviceInfo.SendNotificationsToAllAdapters || deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        kvPair.Value.FunlineEventSection.DirectAccessControlExecutedNotification(deviceInfo, eventArguments);

                        ApplicationLogger.LogJournal("journal", string.Format("Direct access control executed by device Id {0} / IsValidAccess {1}", deviceInfo.UniqueId, eventArguments.IsValidAccess));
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
        /// Delivers received data to the owner first and, when the flag is set, to the other
        /// adapters through the same method. With the flag set, every adapter therefore gets the
        /// data once. No journal line is written.
        /// </summary>
        internal void AccessEngine_DataReceived(object sender, DataReceivedVending6100EventArguments eventArguments)
        {
            // Plays the role of resultProcessed: with an unowned device and the flag false, only
            // the first adapter receives the data.
            bool dataProcessed = false;

            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                try
                {
                    if ((!dataProcessed) && (deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty))
                    {
                        kvPair.Value.FunlineEventSection.LORRIVEXVending6100DataReceivedNotification(deviceInfo, eventArguments);
                        dataProcessed = true;
                    }
                    else if (deviceInfo.SendNotificationsToAllAdapters)
                        kvPair.Value.FunlineEventSection.LORRIVEXVending6100DataReceivedNotification(deviceInfo, eventArguments);
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("", ex);
                    AccessEngine.Instance.LastEventException = ex;
                }
            }
        }

        #endregion // LORRIVEX.Vending

        /// <summary>
        /// Logs the closed connection in the devicecommunication debug category and then notifies
        /// the adapters. Unlike the event notifications, it calls the adapter itself rather than
        /// its FunlineEventSection.
        /// </summary>
        internal void ConnectionClosed(object sender)
        {
            // deviceInfo.UniqueId is read before the loop and outside any try, so if
            // GetDeviceFromTerminal returns null the method throws before any adapter is told.
            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            ApplicationLogger.LogDebug("devicecommunication", string.Format("Connection closed to device Id {0}", deviceInfo.UniqueId));

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                if (deviceInfo.SendNotificationsToAllAdapters || deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        // Each passing adapter is told once, and a failure in one does not stop
                        // the rest.
                        kvPair.Value.ConnectionClosed(deviceInfo);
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
        /// Every frame exchanged with a terminal is written to the debug log and passed to the
        /// matching adapters. incoming marks the direction: [I] means received and [O] means sent.
        /// </summary>
        internal void CommunicationDebug(object sender, bool incoming, string data)
        {
            // The only handler here that checks the device record for null; an unknown sender
            // produces no log line and no adapter call.
            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            if(deviceInfo != null )
            {
                // Example: a device with id 7 sending "ABC" is logged as "7: [O] ABC".
                ApplicationLogger.LogDebug("devicecommunication", deviceInfo.UniqueId + ": " + (incoming ? "[I] " : "[O] ") + data);

                foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
                {
                    if (deviceInfo.SendNotificationsToAllAdapters || deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty)
                    {
                        try
                        {
                            // Goes to the adapter itself, like ConnectionClosed, rather than to
                            // its FunlineEventSection, and no journal line is written for raw
                            // traffic.
                            kvPair.Value.CommunicationDebug(deviceInfo, incoming, data);
                        }
                        catch (Exception ex)
                        {
                            ApplicationLogger.LogError("", ex);
                            AccessEngine.Instance.LastEventException = ex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancellation carries no event data; each passing adapter is told about the device and
        /// gets its own journal line.
        /// </summary>
        internal void ActionCancelled(object sender)
        {
            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                if (deviceInfo.SendNotificationsToAllAdapters || deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        kvPair.Value.FunlineEventSection.ActionCancelledNotification(deviceInfo);
                        
                        ApplicationLogger.LogJournal("journal", string.Format("Action cancelled at device Id {0}", deviceInfo.UniqueId));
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
        /// Logs the lost connection in the devicecommunication category and then notifies the
        /// FunlineEventSection of each passing adapter, without a journal line.
        /// </summary>
        internal void ConnectionLost(object sender)
        {
            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            // The UniqueId read is outside any try, so a null device record throws out of the
            // method before any adapter is notified.
            ApplicationLogger.LogDebug("devicecommunication", string.Format("Connection lost to device Id {0}", deviceInfo.UniqueId));

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                if (deviceInfo.SendNotificationsToAllAdapters || deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        kvPair.Value.FunlineEventSection.ConnectionLost(deviceInfo);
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
        /// The EventArgs argument is not read; only the sender identifies the device whose bookings
        /// are available.
        /// </summary>
        internal void BookingsAvailable(object sender, EventArgs e)
        {
            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                if (deviceInfo.SendNotificationsToAllAdapters || deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        kvPair.Value.FunlineEventSection.BookingsAvailable(deviceInfo);
                        
                        // Uses the LogDebug overload without a category, unlike the
                        // devicecommunication entries for connection changes, and logs once per
                        // notified adapter.
                        ApplicationLogger.LogDebug(string.Format("Bookings available for device Id {0}", deviceInfo.UniqueId));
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
        /// Logs the recovered connection in the devicecommunication category and then notifies each
        /// passing adapter's FunlineEventSection. Like ConnectionLost, it writes no journal line.
        /// </summary>
        internal void ConnectionRecovered(object sender)
        {
            IDeviceInformation deviceInfo = AccessEngine.Instance.GetDeviceFromTerminal(sender);

            ApplicationLogger.LogDebug("devicecommunication", string.Format("Connection recovered to device Id {0}", deviceInfo.UniqueId));

            foreach (KeyValuePair<Guid, IAccessEngineAdapter> kvPair in AccessEngine.Instance.Adapters)
            {
                if (deviceInfo.SendNotificationsToAllAdapters || deviceInfo.CreatedByAdapter == kvPair.Key || deviceInfo.CreatedByAdapter == Guid.Empty)
                {
                    try
                    {
                        kvPair.Value.FunlineEventSection.ConnectionRecovered(deviceInfo);
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("", ex);
                        AccessEngine.Instance.LastEventException = ex;
                    }
                }
            }
        }
    }
}

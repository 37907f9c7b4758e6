/*
 * Checks that events a funline terminal raises reach adapters through the engine. Each test raises
 * the terminal's event delegate directly, as the device would. A request is answered by the owning
 * adapter, or by the first registered adapter when the device has no owner, and that answer object
 * returns to the terminal. A notification reaches the owner, and reaches other adapters only when
 * the device's SendNotificationsToAllAdapters is set. An exception from an adapter is recorded in
 * LastEventException while the others still run. The engine also rewrites an access terminal's
 * opened-mode change and the info terminal's texts. RequestRow, Row and NotificationRow turn each
 * case into a device type plus delegates, so one theory covers every terminal class.
 */
using System;
using System.Collections.Generic;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Devices.FunLine;
using LORRIVEX.Comms.Devices.FunLine.EventArguments;
using LORRIVEX.Comms.Devices.FunLine.Results;
using NSubstitute;
using Xunit;

namespace LORRIVEX.Comms.AccessEngine.Tests
{
    /// <summary>
    /// A funline terminal's events, raised as the device would, reach the adapters.
    /// </summary>
    public class FunlineEventTests : EngineTest
    {
        /// <summary>
        /// Every test adds exactly one device, so the fixed id "dev-1" never collides. Port 1
        /// suffices because no connection is made.
        /// </summary>
        private IDeviceInformation Add(ManagedDeviceType type, IAccessEngineAdapter owner)
        {
            var device = Engine.CreateFunlineDevice(type, "owner", "127.0.0.1", 1);
            Assert.True(Engine.AddManagedDevice(IdOf(owner), device, "dev-1"));
            return device;
        }

        /// <summary>
        /// Card number "C1" is checked later when another adapter is notified.
        /// </summary>
        private CardIdentificationLORRIVEXCentralResult RaiseCentralCard(IDeviceInformation device)
        {
            var central = (LORRIVEXCentral)Engine.GetFunlineTerminal(device);
            return central.CardIdentificationRequested(central, new CardIdentificationLORRIVEXCentralEventArguments { CardNumber = "C1" });
        }

        /// <summary>
        /// The stub answers for any arguments. The returned object lets a test prove with
        /// Assert.Same that this adapter's answer, and not another's, came back.
        /// </summary>
        private static CardIdentificationLORRIVEXCentralResult Answers(IAccessEngineAdapter adapter)
        {
            var answer = new CardIdentificationLORRIVEXCentralResult();
            adapter.FunlineEventSection.LORRIVEXCentralCardIdentificationRequest(null, null).ReturnsForAnyArgs(answer);
            return answer;
        }

        // The device type is named like the terminal class that plays it.
        private static ManagedDeviceType TypeOf<TTerminal>()
        {
            // For example, the terminal class LORRIVEXAccess gives
            // ManagedDeviceType.LORRIVEXAccess. A class with no matching enum name makes
            // Enum.Parse throw when the table is enumerated.
            return Enum.Parse<ManagedDeviceType>(typeof(TTerminal).Name);
        }

        /// <summary>
        /// The row holds the device type, the result type's name for the failure message, and a
        /// play delegate. play stubs the owner's section for this device and these args, raises the
        /// event on the terminal, and reports whether the very same answer object came back.
        /// </summary>
        private static object[] RequestRow<TTerminal, TArgs, TResult>(TArgs args, TResult answer, Func<IFunlineEventSection, IDeviceInformation, TArgs, TResult> ask, Func<TTerminal, Func<object, TArgs, TResult>> raise) where TTerminal : Terminal
        {
            Func<IFunlineEventSection, IDeviceInformation, Terminal, bool> play = (s, d, t) =>
            {
                // The stub matches only this exact device and args object, so an answer comes back
                // only if the engine forwards both unchanged.
                ask(s, d, args).Returns(answer);
                // Identity, not equality: the terminal must receive the adapter's own result
                // object.
                return ReferenceEquals(answer, raise((TTerminal)t)(t, args));
            };
            return new object[] { TypeOf<TTerminal>(), typeof(TResult).Name, play };
        }

        /// <summary>
        /// The cast happens inside play, so rows for different terminal classes all fit
        /// Action&lt;Terminal&gt;.
        /// </summary>
        private static object[] Row<TTerminal>(Action<TTerminal> raise, Action<IAccessEngineAdapter, IDeviceInformation> heard) where TTerminal : Terminal
        {
            Action<Terminal> play = t => raise((TTerminal)t);
            return new object[] { TypeOf<TTerminal>(), play, heard };
        }

        private static object[] NotificationRow<TTerminal, TArgs>(TArgs args, Func<TTerminal, Action<object, TArgs>> raise, Action<IFunlineEventSection, IDeviceInformation, TArgs> heard) where TTerminal : Terminal
        {
            // heard uses Received(1) on the adapter's section, so it demands exactly one call with
            // the device and the same args object.
            return Row<TTerminal>(t => raise(t)(t, args), (a, d) => heard(a.FunlineEventSection.Received(1), d, args));
        }

        /// <summary>
        /// One row per request event, each pairing the terminal's delegate with the section method
        /// expected to answer it.
        /// </summary>
        public static IEnumerable<object[]> Requests()
        {
            // Taking .Invoke inside raise reads the terminal's delegate only when play runs, after
            // Add has set the device up.
            yield return RequestRow(new CardIdentificationLORRIVEXAccessEventArguments(), new CardIdentificationLORRIVEXAccessResult(), (s, d, a) => s.LORRIVEXAccessCardIdentificationRequest(d, a), (LORRIVEXAccess t) => t.CardIdentificationRequested.Invoke);
            yield return RequestRow(new ButtonPressedEventArguments(), new ButtonPressedLORRIVEXAccessResult(), (s, d, a) => s.LORRIVEXAccessButtonPressedRequest(d, a), (LORRIVEXAccess t) => t.ButtonPressed.Invoke);
            yield return RequestRow(new CardIdentificationLORRIVEXCashEventArguments(), new CardIdentificationLORRIVEXCashResult(), (s, d, a) => s.LORRIVEXCashCardIdentificationRequest(d, a), (LORRIVEXCash t) => t.CardIdentificationRequested.Invoke);
            yield return RequestRow(new CashInsertedEventArguments(), new CashInsertedGeneralResult(), (s, d, a) => s.LORRIVEXCashCashInsertRequest(d, a), (LORRIVEXCash t) => t.CashInserted.Invoke);
            yield return RequestRow(new CardIdentificationLORRIVEXCentralEventArguments(), new CardIdentificationLORRIVEXCentralResult(), (s, d, a) => s.LORRIVEXCentralCardIdentificationRequest(d, a), (LORRIVEXCentral t) => t.CardIdentificationRequested.Invoke);
            yield return RequestRow(new ButtonPressedEventArguments(), new ButtonPressedLORRIVEXCentralResult(), (s, d, a) => s.LORRIVEXCentralButtonPressedRequest(d, a), (LORRIVEXCentral t) => t.ButtonPressed.Invoke);
            yield return RequestRow(new DirectAccessControlEventArguments(), new DirectAccessControlLORRIVEXCentralResult(), (s, d, a) => s.LORRIVEXCentralDirectAccessControlExecutedRequest(d, a), (LORRIVEXCentral t) => t.DirectAccessControlExecuted.Invoke);
            yield return RequestRow(new CardIdentificationLORRIVEXInfoEventArguments(), new CardIdentificationLORRIVEXInfoResult(), (s, d, a) => s.LORRIVEXInfoCardIdentificationRequest(d, a), (LORRIVEXInfo t) => t.CardIdentificationRequested.Invoke);
            yield return RequestRow(new CardIdentificationLORRIVEXReturnEventArguments(), new CardIdentificationLORRIVEXReturnResult(), (s, d, a) => s.LORRIVEXReturnCardIdentificationRequest(d, a), (LORRIVEXReturn t) => t.CardIdentificationRequested.Invoke);
            yield return RequestRow(new CardIdentificationLORRIVEXTimeEventArguments(), new CardIdentificationLORRIVEXTimeResult(), (s, d, a) => s.LORRIVEXTimeCardIdentificationRequest(d, a), (LORRIVEXTime t) => t.CardIdentificationRequested.Invoke);
            yield return RequestRow(new CardIdentificationLORRIVEXVending6100GaldazaEventArguments(), new CardIdentificationLORRIVEXVending6100GaldazaResult(), (s, d, a) => s.LORRIVEXVending6100GaldazaCardIdentificationRequest(d, a), (LORRIVEXVending6100Galdaza t) => t.CardIdentificationRequested.Invoke);
            yield return RequestRow(new CardIdentificationLORRIVEXVendoEventArguments(), new CardIdentificationLORRIVEXVendoResult(), (s, d, a) => s.LORRIVEXVendoCardIdentificationRequest(d, a), (LORRIVEXVendo t) => t.CardIdentificationRequested.Invoke);
            yield return RequestRow(new ReaderStatusLORRIVEXVendoEventArguments(), new ReaderStatusLORRIVEXVendoResult(), (s, d, a) => s.LORRIVEXVendoReaderStatusRequest(d, a), (LORRIVEXVendo t) => t.ReaderStatusRequested.Invoke);
            yield return RequestRow(new ReaderInfoLORRIVEXVendoEventArguments(), new ReaderInfoLORRIVEXVendoResult(), (s, d, a) => s.LORRIVEXVendoReaderInfoRequest(d, a), (LORRIVEXVendo t) => t.ReaderInfoRequested.Invoke);
            yield return RequestRow(new GetInfoLORRIVEXVendoEventArguments(), new GetInfoLORRIVEXVendoResult(), (s, d, a) => s.LORRIVEXVendoGetInfoRequest(d, a), (LORRIVEXVendo t) => t.GetInfoRequested.Invoke);
            yield return RequestRow(new EventInfoLORRIVEXVendoEventArguments(), new EventInfoLORRIVEXVendoResult(), (s, d, a) => s.LORRIVEXVendoEventInfoRequest(d, a), (LORRIVEXVendo t) => t.EventInfoRequested.Invoke);
            yield return RequestRow(new EventInfoExtendedLORRIVEXVendoEventArguments(), new EventInfoExtendedLORRIVEXVendoResult(), (s, d, a) => s.LORRIVEXVendoEventInfoExtendedRequest(d, a), (LORRIVEXVendo t) => t.EventInfoExtendedRequested.Invoke);
            yield return RequestRow(new CardIdentificationLORRIVEXVending6100EventArguments(), new CardIdentificationLORRIVEXVending6100Result(), (s, d, a) => s.LORRIVEXVending6100CardIdentificationRequest(d, a), (LORRIVEXVending6100 t) => t.CardIdentificationRequested.Invoke);
            yield return RequestRow(new ProductVendingLORRIVEXVending6100EventArguments(), new ProductVendingLORRIVEXVending6100Result(), (s, d, a) => s.LORRIVEXVending6100ProductVendingRequest(d, a), (LORRIVEXVending6100 t) => t.ProductVending.Invoke);
            yield return RequestRow(new EndOfVendLORRIVEXVending6100EventArguments(), new EndOfVendLORRIVEXVending6100Result(), (s, d, a) => s.LORRIVEXVending6100EndOfVendRequest(d, a), (LORRIVEXVending6100 t) => t.EndOfVend.Invoke);
            yield return RequestRow(new RevalueLORRIVEXVending6100EventArguments(), new RevalueLORRIVEXVending6100Result(), (s, d, a) => s.LORRIVEXVending6100RevalueRequest(d, a), (LORRIVEXVending6100 t) => t.Revalue.Invoke);
        }

        [Theory]
        [MemberData(nameof(Requests))]
        public void RequestIsAnsweredByTheOwnerAndTheAnswerGoesBackToTheTerminal(ManagedDeviceType type, string answer, Func<IFunlineEventSection, IDeviceInformation, Terminal, bool> play)
        {
            // The other adapter is registered first, so the answer must come from the owner and
            // not from whichever adapter was registered first.
            var other = RegisterAdapter();
            var owner = RegisterAdapter();
            var device = Add(type, owner);

            // On failure the message names the result type, identifying which row broke.
            Assert.True(play(owner.FunlineEventSection, device, Engine.GetFunlineTerminal(device)), answer + " did not reach the terminal");
            // The other adapter must see no call at all, neither the request nor a notification.
            Assert.Empty(other.FunlineEventSection.ReceivedCalls());
        }

        [Fact]
        public void OtherAdaptersAreNotifiedOfARequestOnlyWithSendNotificationsToAllAdapters()
        {
            var other = RegisterAdapter();
            var owner = RegisterAdapter();
            Answers(other);
            var answer = Answers(owner);
            var device = Add(ManagedDeviceType.LORRIVEXCentral, owner);

            // Without the flag, only the owner is asked, and its answer comes back.
            Assert.Same(answer, RaiseCentralCard(device));
            Assert.Empty(other.FunlineEventSection.ReceivedCalls());

            ((DeviceInformation)device).SendNotificationsToAllAdapters = true;
            // With the flag, the other adapter gets the notification variant with the same card
            // number, never the request. The owner is asked but not notified.
            Assert.Same(answer, RaiseCentralCard(device));
            other.FunlineEventSection.Received(1).LORRIVEXCentralCardIdentificationNotification(device, Arg.Is<CardIdentificationLORRIVEXCentralEventArguments>(a => a.CardNumber == "C1"));
            other.FunlineEventSection.DidNotReceiveWithAnyArgs().LORRIVEXCentralCardIdentificationRequest(null, null);
            owner.FunlineEventSection.DidNotReceiveWithAnyArgs().LORRIVEXCentralCardIdentificationNotification(null, null);
        }

        [Fact]
        public void WithoutOwnerTheFirstAdapterAnswers()
        {
            var first = RegisterAdapter();
            var second = RegisterAdapter();
            var answer = Answers(first);
            Answers(second);
            var device = Add(ManagedDeviceType.LORRIVEXCentral, second);
            // Clearing the creator leaves the device without an owner, so the first registered
            // adapter must answer.
            device.CreatedByAdapter = Guid.Empty;

            Assert.Same(answer, RaiseCentralCard(device));
            // The second adapter, which created the device, hears nothing once the owner is
            // cleared.
            Assert.Empty(second.FunlineEventSection.ReceivedCalls());
        }

        [Fact]
        public void ThrowingAdapterIsRecordedAndDoesNotStopTheOthers()
        {
            var first = RegisterAdapter();
            var second = RegisterAdapter();
            var failure = new InvalidOperationException("adapter failed");
            // The first adapter throws for any arguments, so the engine must fall through to the
            // second.
            first.FunlineEventSection.LORRIVEXCentralCardIdentificationRequest(null, null).ReturnsForAnyArgs(x => { throw failure; });
            var answer = Answers(second);
            var device = Add(ManagedDeviceType.LORRIVEXCentral, first);
            device.CreatedByAdapter = Guid.Empty;
            // Cleared so the assertion below shows that this raise recorded the failure.
            Engine.LastEventException = null;

            // The second adapter's answer still comes back, and the exception is recorded rather
            // than thrown.
            Assert.Same(answer, RaiseCentralCard(device));
            Assert.Same(failure, Engine.LastEventException);
        }

        [Fact]
        public void VendingDataForAllAdaptersKeepsToTheOwnerUnlessAllAreNotifiedAndSurvivesAThrowingAdapter()
        {
            var other = RegisterAdapter();
            var owner = RegisterAdapter();
            var device = Add(ManagedDeviceType.LORRIVEXVending6100, owner);
            var terminal = Engine.GetFunlineTerminal(device);
            var data = new DataReceivedVending6100EventArguments();
            var failure = new InvalidOperationException("adapter failed");
            // The other adapter throws only for this exact terminal and data.
            other.When(x => x.DataReceivedVending6100Notification(terminal, data)).Do(x => { throw failure; });
            // Cast to the extension so its handler can be called directly, without a vending
            // terminal raising the event.
            var extension = (AccessEngineFunlineExtension)Engine.FunlineCommandsSection;

            extension.AccessEngine_DataReceivedToAllAdapters(terminal, data);
            // Without the flag, the other adapter is not called at all.
            other.DidNotReceiveWithAnyArgs().DataReceivedVending6100Notification(null, null);

            ((DeviceInformation)device).SendNotificationsToAllAdapters = true;
            extension.AccessEngine_DataReceivedToAllAdapters(terminal, data);
            // The owner is reached on both calls, two in total, even though the other adapter
            // throws on the second. That failure is recorded, not propagated.
            owner.Received(2).DataReceivedVending6100Notification(terminal, data);
            Assert.Same(failure, Engine.LastEventException);
        }

        /// <summary>
        /// Rows traced by the theory. When the owner asks On with no client mode and the device
        /// Off, the terminal gets None and Off is recorded. Asking Off in the same state gives None
        /// and records Access. When the owner asks None: client Access_24Hour against device Off
        /// gives Access_24Hour; client Off against device Access gives On; no client mode against
        /// device Access gives Off and records nothing; client and device both Off give None.
        /// </summary>
        [Theory]
        [InlineData(OpenedModeChange.On, null, OpenedMode.Off, OpenedModeChange.None, OpenedMode.Off)]
        [InlineData(OpenedModeChange.Off, null, OpenedMode.Off, OpenedModeChange.None, OpenedMode.Access)]
        [InlineData(OpenedModeChange.None, OpenedMode.Access_24Hour, OpenedMode.Off, OpenedModeChange.Access_24Hour, OpenedMode.Access_24Hour)]
        [InlineData(OpenedModeChange.None, OpenedMode.Off, OpenedMode.Access, OpenedModeChange.On, OpenedMode.Off)]
        [InlineData(OpenedModeChange.None, null, OpenedMode.Access, OpenedModeChange.Off, null)]
        [InlineData(OpenedModeChange.None, OpenedMode.Off, OpenedMode.Off, OpenedModeChange.None, OpenedMode.Off)]
        public void AccessCardIdentificationRewritesTheOpenedModeChange(OpenedModeChange asked, OpenedMode? setByClient, OpenedMode onDevice, OpenedModeChange toTerminal, OpenedMode? stored)
        {
            var owner = RegisterAdapter();
            var device = Add(ManagedDeviceType.LORRIVEXAccess, owner);
            var access = (LORRIVEXAccess)Engine.GetFunlineTerminal(device);
            // Set before the raise, because the engine compares the change against the mode read
            // from the device.
            access.OpenedModeReadFromDevice = onDevice;
            // A null setByClient means the client never set a mode, so GetOpenedModeSetByClient
            // starts as null.
            if (setByClient != null)
                Engine.SetOpenedMode(device, setByClient.Value);
            owner.FunlineEventSection.LORRIVEXAccessCardIdentificationRequest(null, null)
                .ReturnsForAnyArgs(new CardIdentificationLORRIVEXAccessResult { IsAuthorized = true, OpenedModeChange = asked });

            // The delegate's return value is the result the engine hands back to the terminal
            // after any rewriting.
            var result = access.CardIdentificationRequested(access, new CardIdentificationLORRIVEXAccessEventArguments { CardNumber = "A1" });

            Assert.Equal(toTerminal, result.OpenedModeChange);
            Assert.Equal(stored, Engine.GetOpenedModeSetByClient(device));
        }

        /// <summary>
        /// A trailing semicolon is added when missing ("A;B" becomes "A;B;"), an existing one is
        /// not doubled, and null stays null.
        /// </summary>
        [Theory]
        [InlineData("A;B", "A;B;")]
        [InlineData("A;B;", "A;B;")]
        [InlineData(null, null)]
        public void InfoTextsGoBackEndingWithASemicolon(string answered, string toTerminal)
        {
            var owner = RegisterAdapter();
            var device = Add(ManagedDeviceType.LORRIVEXInfo, owner);
            var info = (LORRIVEXInfo)Engine.GetFunlineTerminal(device);
            owner.FunlineEventSection.LORRIVEXInfoCardIdentificationRequest(null, null)
                .ReturnsForAnyArgs(new CardIdentificationLORRIVEXInfoResult { Texts = answered });

            Assert.Equal(toTerminal, info.CardIdentificationRequested(info, new CardIdentificationLORRIVEXInfoEventArguments()).Texts);
        }

        /// <summary>
        /// Row covers events without arguments. NotificationRow covers events whose args object
        /// must arrive unchanged.
        /// </summary>
        public static IEnumerable<object[]> Notifications()
        {
            // LORRIVEXTime stands in for the connection, cancel, bookings and debug events shared
            // by all funline terminals.
            yield return Row((LORRIVEXTime t) => t.ConnectionLost(t), (a, d) => a.FunlineEventSection.Received(1).ConnectionLost(d));
            yield return Row((LORRIVEXTime t) => t.ConnectionRecovered(t), (a, d) => a.FunlineEventSection.Received(1).ConnectionRecovered(d));
            // ConnectionClosed and CommunicationDebug are checked on the adapter itself, not on
            // its FunlineEventSection.
            yield return Row((LORRIVEXTime t) => t.ConnectionClosed(t), (a, d) => a.Received(1).ConnectionClosed(d));
            yield return Row((LORRIVEXTime t) => t.ActionCancelled(t), (a, d) => a.FunlineEventSection.Received(1).ActionCancelledNotification(d));
            // The terminal raises BookingsAvailableNotification, and the adapter hears it as
            // BookingsAvailable.
            yield return Row((LORRIVEXTime t) => t.BookingsAvailableNotification(t, EventArgs.Empty), (a, d) => a.FunlineEventSection.Received(1).BookingsAvailable(d));
            // The direction flag and the frame text reach the adapter unchanged.
            yield return Row((LORRIVEXTime t) => t.CommunicationDebug(t, true, "frame"), (a, d) => a.Received(1).CommunicationDebug(d, true, "frame"));
            yield return NotificationRow(new DataReceivedVending6100EventArguments(), (LORRIVEXVending6100 t) => t.DataReceived.Invoke, (s, d, a) => s.LORRIVEXVending6100DataReceivedNotification(d, a));
            yield return NotificationRow(new DirectAccessControlEventArguments(), (LORRIVEXVending6100 t) => t.DirectAccessControlExecuted.Invoke, (s, d, a) => s.DirectAccessControlExecutedNotification(d, a));
            yield return NotificationRow(new DirectAccessControlEventArguments(), (LORRIVEXAccess t) => t.DirectAccessControlExecuted.Invoke, (s, d, a) => s.DirectAccessControlExecutedNotification(d, a));
            yield return NotificationRow(new ActionStartedLORRIVEXAccessEventArguments(), (LORRIVEXAccess t) => t.ActionStarted.Invoke, (s, d, a) => s.LORRIVEXAccessActionStartedNotification(d, a));
            yield return NotificationRow(new ActionStartedLORRIVEXCentralEventArguments(), (LORRIVEXCentral t) => t.ActionStarted.Invoke, (s, d, a) => s.LORRIVEXCentralActionStartedNotification(d, a));
            yield return NotificationRow(new ActionStartedLORRIVEXReturnEventArguments(), (LORRIVEXReturn t) => t.ActionStarted.Invoke, (s, d, a) => s.LORRIVEXReturnActionStartedNotification(d, a));
            yield return NotificationRow(new AlarmFiredEventArguments(), (LORRIVEXReturn t) => t.AlarmFired.Invoke, (s, d, a) => s.LORRIVEXReturnAlarmFiredNotification(d, a));
            yield return NotificationRow(new ActionStartedLORRIVEXTimeEventArguments(), (LORRIVEXTime t) => t.ActionStarted.Invoke, (s, d, a) => s.LORRIVEXTimeActionStartedNotification(d, a));
            yield return NotificationRow(new ActionStartedLORRIVEXVending6100GaldazaEventArguments(), (LORRIVEXVending6100Galdaza t) => t.ActionStarted.Invoke, (s, d, a) => s.LORRIVEXVending6100GaldazaActionStartedNotification(d, a));
            yield return NotificationRow(new CashCollectedEventArguments(), (LORRIVEXCash t) => t.CashCollected.Invoke, (s, d, a) => s.LORRIVEXCashCashCollectedNotification(d, a));
        }

        /// <summary>
        /// The owner hears a notification; another adapter hears it only once the device sends
        /// notifications to all adapters (exactly once over both raises).
        /// </summary>
        [Theory]
        [MemberData(nameof(Notifications))]
        public void NotificationReachesTheOwnerAndOthersOnlyWithSendNotificationsToAllAdapters(ManagedDeviceType type, Action<Terminal> raise, Action<IAccessEngineAdapter, IDeviceInformation> heard)
        {
            var other = RegisterAdapter();
            var owner = RegisterAdapter();
            var device = Add(type, owner);
            var terminal = Engine.GetFunlineTerminal(device);

            // First raise, without the flag: the owner is checked right after, when its count is
            // exactly one.
            raise(terminal);
            heard(owner, device);

            ((DeviceInformation)device).SendNotificationsToAllAdapters = true;
            // The second raise uses the flag. The other adapter is not checked after the first
            // raise, so the single call Received(1) demands proves the first raise skipped it.
            raise(terminal);
            heard(other, device);
        }
    }
}

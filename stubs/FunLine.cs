// Stand-in for the funline terminals of the outside library LORRIVEX.Comms.Devices.FunLine; it is
// not that library and speaks no terminal protocol. Start and StartReconnecting connect the
// terminal's endpoint through the TCP_Client given to the constructor, Stop closes it. Every
// command appends one line, its name and arguments, to ReceivedCommands; a command that returns
// bool reports whether the terminal is connected. Queries answer from the state a test (playing
// the terminal) puts in the public properties: Bookings, Identification,
// BaptismData, OpenedModeReadFromDevice, the Vendo ...Answer properties. The events are in
// FunLineEvents.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using LORRIVEX.Comms.AccessEngine.Locker;
using LORRIVEX.Comms.Data;
using LORRIVEX.Comms.Devices.FunLine.Bookings;
using LORRIVEX.Comms.Devices.FunLine.Control;
using LORRIVEX.Comms.Devices.FunLine.Identification;
using LORRIVEX.Comms.Devices.FunLine.Results;
using LORRIVEX.Comms.TCPIP;

namespace LORRIVEX.Comms.Devices.FunLine
{
    public abstract partial class Terminal
    {
        private readonly TCP_Client _client;

        protected Terminal(TCP_Client client, byte address, bool isOnline)
        {
            _client = client;
            Address = address;
            OnlineMode = isOnline;
            DataEncoding = Encoding.Default;
            TerminalMode = FunLineHelper.TerminalModes.Master;
            ReceivedCommands = new List<string>();
            Bookings = new List<BookingEntry>();
        }

        public abstract FunLineHelper.TerminalTypes TerminalType { get; }

        public string UniqueId { get; set; }

        public List<string> ReceivedCommands { get; private set; }

        public string RemoteLocation
        {
            get { return _client.RemoteLocation; }
        }

        public bool IsConnected
        {
            get { return _client.IsOpen; }
        }

        public byte Address { get; set; }

        public bool OnlineMode { get; set; }

        public bool IsSlave { get; set; }

        public FunLineHelper.TerminalModes TerminalMode { get; set; }

        public int ResponseTimeout { get; set; }

        public bool AutoReconnect { get; set; }

        public uint AutoReconnectInterval { get; set; }

        public uint AutoReconnectInactivityInterval { get; set; }

        public Encoding DataEncoding { get; private set; }

        public Encoding StringEncoding
        {
            get { return DataEncoding; }
            set { DataEncoding = value; }
        }

        public Exception LastException { get; set; }

        /// <summary>What GetIdentification answers; set by a test.</summary>
        public TerminalIdentification Identification { get; set; }

        /// <summary>What GetBaptismData answers; set by a test, emptied by ClearBaptismData.</summary>
        public string[] BaptismData { get; set; }

        /// <summary>Bookings waiting on the terminal, oldest first; filled by a test.</summary>
        public List<BookingEntry> Bookings { get; private set; }

        /// <summary>The booking last taken by GetBooking, GetBookings or GetCentralBooking.</summary>
        public BookingEntry LastBooking { get; set; }

        public bool BookingsAvailable
        {
            get { return Bookings.Count > 0; }
        }

        public bool AreBookingsReallyAvailable
        {
            get { return Bookings.Count > 0; }
        }

        public bool Start()
        {
            return _client.Open();
        }

        public void StartReconnecting()
        {
            _client.Open();
        }

        public void Stop()
        {
            _client.Close();
        }

        public bool TestConnection()
        {
            Record("TestConnection");
            return IsConnected;
        }

        public bool SetAddress(byte newAddress)
        {
            Address = newAddress;
            Record("SetAddress", newAddress);
            return IsConnected;
        }

        public bool SetAddressWithSerialNumber(uint serialNumber, byte newAddress, string newPassword)
        {
            Address = newAddress;
            Record("SetAddressWithSerialNumber", serialNumber, newAddress, newPassword);
            return IsConnected;
        }

        public bool SetAddressWithSerialNumber(byte[] serialNumber, byte newAddress, byte[] newPassword)
        {
            Address = newAddress;
            Record("SetAddressWithSerialNumber", serialNumber, newAddress, newPassword);
            return IsConnected;
        }

        public bool Reset()
        {
            Record("Reset");
            return IsConnected;
        }

        public bool SetDateAndTime(DateTime newValue)
        {
            Record("SetDateAndTime", newValue);
            return IsConnected;
        }

        public TerminalIdentification GetIdentification()
        {
            Record("GetIdentification");
            return Identification;
        }

        public bool ClearBaptismData()
        {
            BaptismData = new string[0];
            Record("ClearBaptismData");
            return IsConnected;
        }

        public bool StartBaptism()
        {
            Record("StartBaptism");
            return IsConnected;
        }

        public string[] GetBaptismData()
        {
            Record("GetBaptismData");
            return BaptismData;
        }

        /// <summary>Takes up to maxCount bookings off the terminal.</summary>
        public BookingEntry[] GetBookings(int maxCount)
        {
            Record("GetBookings", maxCount);
            BookingEntry[] entries = Bookings.Take(Math.Max(maxCount, 0)).ToArray();
            Bookings.RemoveRange(0, entries.Length);
            if (entries.Length > 0)
            {
                LastBooking = entries[entries.Length - 1];
            }

            return entries;
        }

        /// <summary>Takes the oldest booking off the terminal; null when there is none.</summary>
        public BookingEntry GetBooking()
        {
            Record("GetBooking");
            return TakeBooking();
        }

        /// <summary>Answers the booking last taken again.</summary>
        public BookingEntry GetBookingRepeat()
        {
            Record("GetBookingRepeat");
            return LastBooking;
        }

        public bool ClearBookings()
        {
            Bookings.Clear();
            Record("ClearBookings");
            return IsConnected;
        }

        protected BookingEntry TakeBooking()
        {
            BookingEntry entry = Bookings.FirstOrDefault();
            if (entry != null)
            {
                Bookings.RemoveAt(0);
                LastBooking = entry;
            }

            return entry;
        }

        protected void Record(string command, params object[] arguments)
        {
            var parts = new List<string>() { command };
            foreach (object argument in arguments)
            {
                if (argument == null)
                    parts.Add("null");
                else if (argument is byte[])
                    parts.Add(BitConverter.ToString((byte[])argument));
                else if (argument is DateTime)
                    parts.Add(((DateTime)argument).ToString("s", CultureInfo.InvariantCulture));
                else if (argument is IFormattable)
                    parts.Add(((IFormattable)argument).ToString(null, CultureInfo.InvariantCulture));
                else if (argument is ICollection)
                    parts.Add("[" + ((ICollection)argument).Count + "]");
                else
                    parts.Add(argument.ToString());
            }

            lock (ReceivedCommands)
            {
                ReceivedCommands.Add(string.Join(" ", parts));
            }
        }
    }

    public partial class LORRIVEXAccess : Terminal
    {
        public LORRIVEXAccess(TCP_Client client, byte address, bool isOnline) : base(client, address, isOnline)
        {
        }

        public override FunLineHelper.TerminalTypes TerminalType
        {
            get { return FunLineHelper.TerminalTypes.Access; }
        }

        /// <summary>The opened mode a client set; null until one is set.</summary>
        public OpenedMode? OpenedMode { get; set; }

        /// <summary>The opened mode the terminal reports; set by a test.</summary>
        public OpenedMode OpenedModeReadFromDevice { get; set; }

        public void BeginSendInfo(byte[] cardNumber, string customerMessage, bool accessGranted)
        {
            Record("BeginSendInfo", cardNumber, customerMessage, accessGranted);
        }

        public void BeginSendInfoExtended(byte[] cardNumber, string customerMessage, bool accessGranted,
            UserGroupAccess accessGroups, DateTime expireDate, GrantStatus grantStatus, bool useExtendedInfo)
        {
            Record("BeginSendInfoExtended", cardNumber, customerMessage, accessGranted, accessGroups, expireDate, grantStatus, useExtendedInfo);
        }

        public void BeginSendInfoExtendedWithAccountNumber(byte[] cardNumber, string customerMessage, bool accessGranted,
            UserGroupAccess accessGroups, DateTime expireDate, GrantStatus grantStatus, string accountNumber)
        {
            Record("BeginSendInfoExtendedWithAccountNumber", cardNumber, customerMessage, accessGranted, accessGroups, expireDate, grantStatus, accountNumber);
        }

        public void BeginSendCenterStatus(byte[] cardNumber, string customerMessage, bool accessGranted, Centre.CentreStatus centralState)
        {
            Record("BeginSendCenterStatus", cardNumber, customerMessage, accessGranted, centralState);
        }

        public void BeginSendCenterStatusExtended(byte[] cardNumber, string customerMessage, bool accessGranted,
            UserGroupAccess accessGroups, DateTime expireDate, GrantStatus grantStatus, Centre.CentreStatus centralState)
        {
            Record("BeginSendCenterStatusExtended", cardNumber, customerMessage, accessGranted, accessGroups, expireDate, grantStatus, centralState);
        }

        public void BeginSendCenterStatusExtendedWithAccountNumber(byte[] cardNumber, string customerMessage, bool accessGranted,
            UserGroupAccess accessGroups, DateTime expireDate, GrantStatus grantStatus, Centre.CentreStatus centralState, string accountNumber)
        {
            Record("BeginSendCenterStatusExtendedWithAccountNumber", cardNumber, customerMessage, accessGranted, accessGroups, expireDate, grantStatus, centralState, accountNumber);
        }

        public void ExecuteDirectAccessControl()
        {
            Record("ExecuteDirectAccessControl");
        }
    }

    public partial class LORRIVEXCash : Terminal
    {
        public LORRIVEXCash(TCP_Client client, byte address, bool isOnline) : base(client, address, isOnline)
        {
        }

        public override FunLineHelper.TerminalTypes TerminalType
        {
            get { return FunLineHelper.TerminalTypes.Cash; }
        }

        public void BeginCashValueQuery()
        {
            Record("BeginCashValueQuery");
        }

        public void BeginLimitCollect(ushort maximumCoins)
        {
            Record("BeginLimitCollect", maximumCoins);
        }
    }

    public partial class LORRIVEXCentral : Terminal
    {
        /// <summary>Card permissions per lock, as the permission commands left them.</summary>
        private readonly Dictionary<ushort, List<CardPermission>> _permissions = new Dictionary<ushort, List<CardPermission>>();

        public LORRIVEXCentral(TCP_Client client, byte address, bool isOnline) : base(client, address, isOnline)
        {
        }

        public override FunLineHelper.TerminalTypes TerminalType
        {
            get { return FunLineHelper.TerminalTypes.Central; }
        }

        public void BeginSendCenterStatus(byte[] cardNumber, string customerMessage, bool accessGranted, Centre.CentreStatus centralState)
        {
            Record("BeginSendCenterStatus", cardNumber, customerMessage, accessGranted, centralState);
        }

        public void BeginSendCenterStatusExtended(byte[] cardNumber, string customerMessage, bool accessGranted,
            UserGroupAccess accessGroups, DateTime expireDate, GrantStatus grantStatus, Centre.CentreStatus centralState)
        {
            Record("BeginSendCenterStatusExtended", cardNumber, customerMessage, accessGranted, accessGroups, expireDate, grantStatus, centralState);
        }

        public void BeginSendCenterInfoExtended(byte[] cardNumber, string customerMessage, bool accessGranted,
            UserGroupAccess accessGroups, DateTime expireDate, GrantStatus grantStatus, bool useExtendedInfo)
        {
            Record("BeginSendCenterInfoExtended", cardNumber, customerMessage, accessGranted, accessGroups, expireDate, grantStatus, useExtendedInfo);
        }

        public void BeginSendCenterInfoExtendedWithAccountNumber(byte[] cardNumber, string customerMessage, bool accessGranted,
            UserGroupAccess accessGroups, DateTime expireDate, GrantStatus grantStatus, string accountNumber)
        {
            Record("BeginSendCenterInfoExtendedWithAccountNumber", cardNumber, customerMessage, accessGranted, accessGroups, expireDate, grantStatus, accountNumber);
        }

        public void ExecuteDirectAccessControl()
        {
            Record("ExecuteDirectAccessControl");
        }

        public void GetPermissions(ushort lockId)
        {
            Record("GetPermissions", lockId);
        }

        public void AppendPermissions(ushort lockId, List<CardPermission> cardPermissions)
        {
            List<CardPermission> permissions;
            if (!_permissions.TryGetValue(lockId, out permissions))
            {
                permissions = new List<CardPermission>();
                _permissions[lockId] = permissions;
            }

            permissions.AddRange(cardPermissions);
            Record("AppendPermissions", lockId, cardPermissions);
        }

        public void OverWriteLockersPermissions(ushort lockId, List<CardPermission> cardPermissions)
        {
            _permissions[lockId] = new List<CardPermission>(cardPermissions);
            Record("OverWriteLockersPermissions", lockId, cardPermissions);
        }

        public void ClearUIDPermissions(ushort lockId, List<CardPermission> cardPermissions)
        {
            List<CardPermission> permissions;
            if (_permissions.TryGetValue(lockId, out permissions))
            {
                permissions.RemoveAll(x => cardPermissions.Contains(x));
            }

            Record("ClearUIDPermissions", lockId, cardPermissions);
        }

        public void ClearAllPermissions(ushort lockId)
        {
            _permissions.Remove(lockId);
            Record("ClearAllPermissions", lockId);
        }

        /// <summary>Takes the oldest booking off the terminal, as a central booking.</summary>
        public BookingEntryLORRIVEXCentral GetCentralBooking()
        {
            Record("GetCentralBooking");
            return TakeBooking() as BookingEntryLORRIVEXCentral;
        }

        public BookingEntryLORRIVEXCentral GetCentralBookingRepeat()
        {
            Record("GetCentralBookingRepeat");
            return LastBooking as BookingEntryLORRIVEXCentral;
        }
    }

    public partial class LORRIVEXInfo : Terminal
    {
        public LORRIVEXInfo(TCP_Client client, byte address, bool isOnline) : base(client, address, isOnline)
        {
        }

        public override FunLineHelper.TerminalTypes TerminalType
        {
            get { return FunLineHelper.TerminalTypes.Info; }
        }

        public void BeginSetLCDMessage(byte[] message)
        {
            Record("BeginSetLCDMessage", message);
        }
    }

    public partial class LORRIVEXReturn : Terminal
    {
        public LORRIVEXReturn(TCP_Client client, byte address, bool isOnline) : base(client, address, isOnline)
        {
        }

        public override FunLineHelper.TerminalTypes TerminalType
        {
            get { return FunLineHelper.TerminalTypes.Return; }
        }

        public void BeginBuzzerControl(TimeSpan beepDuration)
        {
            Record("BeginBuzzerControl", beepDuration);
        }

        public void ExecuteDirectReturnControl()
        {
            Record("ExecuteDirectReturnControl");
        }
    }

    public partial class LORRIVEXTime : Terminal
    {
        public enum TimeLockMode : byte
        {
        }

        public LORRIVEXTime(TCP_Client client, byte address, bool isOnline) : base(client, address, isOnline)
        {
        }

        public override FunLineHelper.TerminalTypes TerminalType
        {
            get { return FunLineHelper.TerminalTypes.Time; }
        }

        public bool SendingPrice { get; set; }

        public void BeginSetTime(DateTime dateTime, ushort userCode, uint locationId, uint busId)
        {
            Record("BeginSetTime", dateTime, userCode, locationId, busId);
        }

        public void BeginSetTimeWithLockMode(DateTime dateTime, ushort userCode, uint locationId, uint busId, TimeLockMode lockMode)
        {
            Record("BeginSetTimeWithLockMode", dateTime, userCode, locationId, busId, lockMode);
        }
    }

    public partial class LORRIVEXVending6100 : Terminal
    {
        public enum ReaderDisplayResult
        {
        }

        public enum AbortReason
        {
        }

        public enum TypeOfRevalue
        {
        }

        public enum MifareSectors
        {
        }

        public LORRIVEXVending6100(TCP_Client client, byte address, bool isOnline) : base(client, address, isOnline)
        {
        }

        public override FunLineHelper.TerminalTypes TerminalType
        {
            get { return FunLineHelper.TerminalTypes.Vending6100; }
        }

        /// <summary>Whether the terminal reports itself disabled; set by a test.</summary>
        public bool VendingTerminalDisabled { get; set; }

        public bool IsVendingTerminalDisabled()
        {
            return VendingTerminalDisabled;
        }

        public void BeginPrepareIteration(ReaderDisplayResult displayResult, PriceStructure[][] priceList)
        {
            Record("BeginPrepareIteration", displayResult, priceList);
        }

        public void BeginAbortVend(AbortReason reason)
        {
            Record("BeginAbortVend", reason);
        }

        public void BeginRevalueAmountVend(TypeOfRevalue typeOfRevalue, byte categoryToRevalue, ulong revaluedAmount)
        {
            Record("BeginRevalueAmountVend", typeOfRevalue, categoryToRevalue, revaluedAmount);
        }

        public void BeginMifareUnknownSectorErrorVend(AbortReason reason, MifareSectors customerSector, byte[] sectorContent)
        {
            Record("BeginMifareUnknownSectorErrorVend", reason, customerSector, sectorContent);
        }

        public void GetJournal(byte fileId)
        {
            Record("GetJournal", fileId);
        }

        public void ExecuteDirectAccessControl(long cardNumber, decimal cashValue, byte personAge, string texts)
        {
            Record("ExecuteDirectAccessControl", cardNumber, cashValue, personAge, texts);
        }

        public void SetPriceList(byte fileId, LORRIVEXVending6100PriceSource priceDefinition, byte priceListNumber, LORRIVEXVending6100PriceListEntry[] priceList)
        {
            Record("SetPriceList", fileId, priceDefinition, priceListNumber, priceList);
        }

        public void ResetMDB(LORRIVEXVending6100ResetMode resetMode)
        {
            Record("ResetMDB", resetMode);
        }
    }

    public partial class LORRIVEXVending6100Galdaza : Terminal
    {
        public enum ReaderDisplayResult
        {
        }

        public LORRIVEXVending6100Galdaza(TCP_Client client, byte address, bool isOnline) : base(client, address, isOnline)
        {
        }

        public override FunLineHelper.TerminalTypes TerminalType
        {
            get { return FunLineHelper.TerminalTypes.Vending6100Galdaza; }
        }

        public void BeginSetReaderMode(ReaderDisplayResult mode)
        {
            Record("BeginSetReaderMode", mode);
        }

        public void BeginGoChargingTime()
        {
            Record("BeginGoChargingTime");
        }

        public void BeginPrepareIteration(LORRIVEXVending6100.ReaderDisplayResult displayResult, PriceStructure[][] priceList)
        {
            Record("BeginPrepareIteration", displayResult, priceList);
        }

        public void BeginAbortVend(LORRIVEXVending6100.AbortReason reason)
        {
            Record("BeginAbortVend", reason);
        }

        public void BeginRevalueAmountVend(LORRIVEXVending6100.TypeOfRevalue typeOfRevalue, byte categoryToRevalue, ulong revaluedAmount)
        {
            Record("BeginRevalueAmountVend", typeOfRevalue, categoryToRevalue, revaluedAmount);
        }

        public void BeginMifareUnknownSectorErrorVend(LORRIVEXVending6100.AbortReason reason, LORRIVEXVending6100.MifareSectors customerSector, byte[] sectorContent)
        {
            Record("BeginMifareUnknownSectorErrorVend", reason, customerSector, sectorContent);
        }
    }

    public partial class LORRIVEXVendo : Terminal
    {
        public LORRIVEXVendo(TCP_Client client, byte address, bool isOnline) : base(client, address, isOnline)
        {
        }

        public override FunLineHelper.TerminalTypes TerminalType
        {
            get { return FunLineHelper.TerminalTypes.Vendo; }
        }

        public bool UseDeviceAddress { get; set; }

        public bool UseMifareEmulation { get; set; }

        /// <summary>What the terminal answers to each kind of command; set by a test.</summary>
        public SynchronizeLORRIVEXVendoResult SynchronizeAnswer { get; set; }

        public ListLORRIVEXVendoResult ListAnswer { get; set; }

        public EventLORRIVEXVendoResult EventAnswer { get; set; }

        public GetStatusLORRIVEXVendoResult StatusAnswer { get; set; }

        public ControlLORRIVEXVendoResult ControlAnswer { get; set; }

        public GetReaderDataLORRIVEXVendoResult ReaderDataAnswer { get; set; }

        public PutReaderDataLORRIVEXVendoResult PutReaderDataAnswer { get; set; }

        public void BeginCustomDialog(byte[] message, bool urgent, byte scheduleNoInSpecialload)
        {
            Record("BeginCustomDialog", message, urgent, scheduleNoInSpecialload);
        }

        public SynchronizeLORRIVEXVendoResult SendSynchronize()
        {
            Record("SendSynchronize");
            return SynchronizeAnswer;
        }

        public ListLORRIVEXVendoResult SendListGetEntry(LORRIVEXVendoListType listType, ushort index)
        {
            Record("SendListGetEntry", listType, index);
            return ListAnswer;
        }

        public ListLORRIVEXVendoResult SendPriceListAddEntry(byte priceCategory, ushort choice, int price)
        {
            Record("SendPriceListAddEntry", priceCategory, choice, price);
            return ListAnswer;
        }

        public ListLORRIVEXVendoResult SendPriceListDeleteEntry(byte priceCategory, ushort choice, int price)
        {
            Record("SendPriceListDeleteEntry", priceCategory, choice, price);
            return ListAnswer;
        }

        public ListLORRIVEXVendoResult SendBlackListAddEntry(uint cardNumber)
        {
            Record("SendBlackListAddEntry", cardNumber);
            return ListAnswer;
        }

        public ListLORRIVEXVendoResult SendBlackListDeleteEntry(uint cardNumber)
        {
            Record("SendBlackListDeleteEntry", cardNumber);
            return ListAnswer;
        }

        public ListLORRIVEXVendoResult SendDeleteCompleteList(LORRIVEXVendoListType listType)
        {
            Record("SendDeleteCompleteList", listType);
            return ListAnswer;
        }

        public ListLORRIVEXVendoResult SendGetListStatus(LORRIVEXVendoListType listType)
        {
            Record("SendGetListStatus", listType);
            return ListAnswer;
        }

        public EventLORRIVEXVendoResult SendGetEventStatus()
        {
            Record("SendGetEventStatus");
            return EventAnswer;
        }

        public EventLORRIVEXVendoResult SendGetFirstEvent()
        {
            Record("SendGetFirstEvent");
            return EventAnswer;
        }

        public EventLORRIVEXVendoResult SendDeleteFirstEvent()
        {
            Record("SendDeleteFirstEvent");
            return EventAnswer;
        }

        public GetStatusLORRIVEXVendoResult SendGetStatus()
        {
            Record("SendGetStatus");
            return StatusAnswer;
        }

        public ControlLORRIVEXVendoResult SendControl(bool setActive)
        {
            Record("SendControl", setActive);
            return ControlAnswer;
        }

        public GetReaderDataLORRIVEXVendoResult SendGetReaderData(LORRIVEXVendoGetReaderDataType commandType)
        {
            Record("SendGetReaderData", commandType);
            return ReaderDataAnswer;
        }

        public PutReaderDataLORRIVEXVendoResult SendPutReaderData(DateTime timestamp)
        {
            Record("SendPutReaderData", timestamp);
            return PutReaderDataAnswer;
        }
    }
}

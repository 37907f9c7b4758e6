using System;
using LORRIVEX.Comms.Data;
using LORRIVEX.Comms.Devices.G7;
using LORRIVEX.Comms.Devices.FunLine.EventArguments;
using LORRIVEX.Comms.Devices.FunLine.Dialogs;
using LORRIVEX.Comms.Devices.FunLine;

namespace LORRIVEX.Comms.AccessEngine.Data
{
    public interface IFunlineCommandsSection
    {
        #region LORRIVEXAccess

        /// <summary>
        /// Sends an extended information to an Integrated Security LORRIVEX-Access
        /// device.
        /// </summary>
        /// <param name="cardNumber">The card number.</param>
        /// <param name="customerMessage">The customer message.</param>
        /// <param name="accessGranted">if set to <c>true</c> [access granted].</param>
        /// <param name="accessGroups">The access groups.</param>
        /// <param name="expireDate">The expire date.</param>
        /// <param name="grantStatus">The grant status.</param>
        /// <param name="useExtendedInfo">if set to <c>true</c> [use extended info].</param>
        /// <param name="device">The device.</param>
        void BeginSendInfoExtended(byte[] cardNumber, string customerMessage, 
            bool accessGranted, UserGroupAccess accessGroups, DateTime expireDate, GrantStatus grantStatus, bool useExtendedInfo, DeviceInformation device);
        
		/// <summary>
		/// Sends an extended information to an Integrated Security LORRIVEX-Access
		/// device.
		/// </summary>
		/// <param name="cardNumber">The card number.</param>
		/// <param name="customerMessage">The customer message.</param>
		/// <param name="accessGranted">if set to <c>true</c> [access granted].</param>
		/// <param name="accessGroups">The access groups.</param>
		/// <param name="expireDate">The expire date.</param>
		/// <param name="lorrivexStatus">The grant status.</param>
		/// <param name="accountNumber">The account number.</param>
		/// <param name="device">The device.</param>
		void BeginSendInfoExtendedWithAccountNumber(byte[] cardNumber, string customerMessage, 
            bool accessGranted, UserGroupAccess accessGroups, DateTime expireDate, GrantStatus lorrivexStatus, 
            string accountNumber, DeviceInformation device);

        /// <summary>
        /// Sends the center status extended.
        /// </summary>
        /// <param name="cardNumber">The card number.</param>
        /// <param name="customerMessage">The customer message.</param>
        /// <param name="accessGranted">if set to <c>true</c> [access granted].</param>
        /// <param name="accessGroups">The access groups.</param>
        /// <param name="expireDate">The expire date.</param>
        /// <param name="grantStatus">The grant status.</param>
        /// <param name="centralState">State of the centrale.</param>
        /// <param name="device">The device.</param>
        void BeginSendCenterStatusExtended(byte[] cardNumber, string customerMessage, 
            bool accessGranted, UserGroupAccess accessGroups, DateTime expireDate, 
            GrantStatus grantStatus, CenterStatus centralState, DeviceInformation device);

        /// <summary>
        /// Sends the center status extended.
        /// </summary>
        /// <param name="cardNumber">The card number.</param>
        /// <param name="customerMessage">The customer message.</param>
        /// <param name="accessGranted">if set to <c>true</c> [access granted].</param>
        /// <param name="accessGroups">The access groups.</param>
        /// <param name="expireDate">The expire date.</param>
        /// <param name="grantStatus">The grant status.</param>
        /// <param name="centralState">State of the centrale.</param>
        /// <param name="accountNumber">The account number.</param>
        /// <param name="device">The device.</param>
        void BeginSendCenterStatusExtendedWithAccountNumber(byte[] cardNumber, string customerMessage, 
            bool accessGranted, UserGroupAccess accessGroups, DateTime expireDate, GrantStatus grantStatus, 
            CenterStatus centralState, string accountNumber, DeviceInformation device);

        /// <summary>
        /// Sends the center status.
        /// </summary>
        /// <param name="cardNumber">The card number.</param>
        /// <param name="customerMessage">The customer message.</param>
        /// <param name="accessGranted">if set to <c>true</c> [access granted].</param>
        /// <param name="centralState">State of the centrale.</param>
        /// <param name="device">The device.</param>
        void BeginSendCenterStatus(byte[] cardNumber, string customerMessage, 
            bool accessGranted, CenterStatus centralState, DeviceInformation device);

        /// <summary>
        /// Sends the information.
        /// </summary>
        /// <param name="cardNumber">The card number.</param>
        /// <param name="customerMessage">The customer message.</param>
        /// <param name="accessGranted">if set to <c>true</c> [access granted].</param>
        /// <param name="device">The device information.</param>
        /// <exception cref="System.Exception">Cannot find the terminal with the provided device.</exception>
        void BeginSendInfo(byte[] cardNumber, string customerMessage, 
            bool accessGranted, DeviceInformation device);

        /// <summary>
        /// Sets the opened mode.
        /// </summary>
        /// <param name="openedMode">The opened mode.</param>
        /// <param name="device">The device.</param>
        void SetOpenedMode(LORRIVEX.Comms.Devices.FunLine.OpenedMode openedMode, DeviceInformation device);

        #endregion LORRIVEXAccess

        #region LORRIVEXCash

        /// <summary>
        /// Cash value query
        /// </summary>
		void BeginCashValueQuery(DeviceInformation device);

        /// <summary>
        /// Cash collect limit
        /// </summary>
        /// <param name="maximumCoins">Max gr</param>
		void BeginLimitCollect(ushort maximumCoins, DeviceInformation device);
        
        #endregion LORRIVEXCash

        #region LORRIVEXCentral

        /// <summary>
        /// Sends a customer info data set to the info terminal 
        /// </summary>
        /// <param name="cardNumber">Card number</param>
        /// <param name="customerMessage">Customer message</param>
        /// <param name="accessGranted">Access Granted/Rejected</param>
		/// <param name="accessGroups">Access groups</param>
		/// <param name="expireDate">Expire date</param>
		/// <param name="grantStatus">Grant status</param>
        /// <param name="useExtendedInfo">Use extended sul Info Format (default true)</param>
        void BeginSendCenterInfoExtended(byte[] cardNumber, string customerMessage, bool accessGranted, 
			UserGroupAccess accessGroups, DateTime expireDate, GrantStatus grantStatus, bool useExtendedInfo, DeviceInformation device);

        /// <summary>
        /// Sends a customer info data set to the info terminal 
        /// </summary>
        /// <param name="cardNumber">Card number</param>
        /// <param name="customerMessage">Customer message</param>
        /// <param name="accessGranted">Access Granted/Rejected</param>
		/// <param name="accessGroups">Access groups</param>
		/// <param name="expireDate">Expire date</param>
		/// <param name="grantStatus">Grant status</param>
		/// <param name="accountNumber">Account number</param>
        void BeginSendCenterInfoExtendedWithAccountNumber(byte[] cardNumber,
            string customerMessage, bool accessGranted, UserGroupAccess accessGroups, DateTime expireDate,
			GrantStatus grantStatus, string accountNumber, DeviceInformation device);
        #endregion LORRIVEXCentral

        #region LORRIVEXInfo

		/// <summary>
		/// Sets the LCD message ...
		/// </summary>
		/// <param name="message">The message ...</param>
		/// <param name="device">The device...</param>
		void BeginSetLCDMessage(byte[] message, DeviceInformation device);
        #endregion LORRIVEXInfo

        #region LORRIVEXReturn

        /// <summary>
        /// Buzzer control
        /// </summary>
        /// <param name="beepDuration">Beep duration</param>
        void BeginBuzzerControl(TimeSpan beepDuration, DeviceInformation device);
        #endregion LORRIVEXReturn

        #region LORRIVEXTime

        /// <summary>
        /// Sets the date and time, and select persons.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <param name="userCode">The user code.</param>
        /// <param name="locationId">The location id.</param>
        /// <param name="busId">The bus id.</param>
        /// <param name="device">The device.</param>
        void BeginSetTime(DateTime dateTime, ushort userCode, uint locationId, uint busId, DeviceInformation device);

		/// <summary>
		/// Sets the date and time, and select persons.
		/// v2.6+ of the protocol
		/// </summary>
		/// <param name="dateTime">The date time.</param>
		/// <param name="userCode">The user code.</param>
		/// <param name="locationId">The location id.</param>
		/// <param name="busId">The bus id.</param>
		/// <param name="lockMode">Lock mode</param>
		/// <param name="device">The device.</param>
		void BeginSetTimeWithLockMode(DateTime dateTime, ushort userCode, uint locationId, 
			uint busId, LockMode lockMode, DeviceInformation device);
        #endregion LORRIVEXTime

        #region LORRIVEXVending6100Galdaza

        /// <summary>
        /// Sets the reader mode.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="device">The device.</param>
        void BeginSetReaderMode(LORRIVEXVending6100Galdaza.ReaderDisplayResult mode, DeviceInformation device);

        /// <summary>
        /// Turns on the charging LED
        /// </summary>
        /// <param name="device">The device.</param>
		void BeginGoChargingTime(DeviceInformation device);
        #endregion LORRIVEXVending6100Galdaza

        #region LORRIVEXVendo
        /// <summary>
        /// Sends a custom dialog to a LORRIVEXVendo
        /// If &lt;i&gt;scheduleNoInSpecialload&lt;/i&gt; = 0xFF the next schedule in the &lt;i&gt;RefModeScheduleInfo&lt;/i&gt; Group will be activated()
        /// </summary>
        /// <param name="message">? bytes</param>
        /// <param name="urgent">Should urgent &lt;i&gt;dialog&lt;/i&gt; Group be activated</param>
        /// <param name="scheduleNoInSpecialload">Specially loaded &lt;i&gt;schedule&lt;/i&gt;. Default: 0xFF</param>
        /// <returns></returns>
        void BeginCustomDialog(byte[] message, bool urgent, byte scheduleNoInSpecialload, DeviceInformation device);
        #endregion LORRIVEXVendo
        #region LORRIVEXVending6100
        #region Prepare/abort
        /// <summary>
        /// Call this method when starting a vending sequence.
        /// </summary>
        void BeginPrepareIteration(LORRIVEXVending6100.ReaderDisplayResult displayResult, PriceStructure[][] priceList, DeviceInformation device);

        /// <summary>
        /// Aborts the vend.
        /// </summary>
        /// <param name="reason">The reason.</param>
		void BeginAbortVend(LORRIVEXVending6100.AbortReason reason, DeviceInformation device);
        #endregion Prepare/abort
        #region Revalue

        /// <summary>
        /// Accepted by LORRIVEXVending6100 and LORRIVEXVending6100Galdaza. The revalue type,
        /// category and amount are passed to the terminal unchanged. A device with no funline
        /// terminal, or a terminal of another type, throws.
        /// </summary>
        void BeginRevalueAmountVend(LORRIVEXVending6100.TypeOfRevalue typeOfRevalue, byte categoryToRevalue, ulong revaluedAmount, DeviceInformation device);
        #endregion Revalue

        #region Mifare Specific
        /// <summary>
        /// Call this when the customers sector is not recognized
        /// </summary>
        /// <param name="reason">Reason for abort</param>
        /// <param name="customerSector">Which of the two customer sectors</param>
        /// <param name="sectorContent">Content of the sector</param>
        /// <returns></returns>
		void BeginMifareUnknownSectorErrorVend(LORRIVEXVending6100.AbortReason reason, LORRIVEXVending6100.MifareSectors customerSector, 
			byte[] sectorContent, DeviceInformation device);
        #endregion Mifare Specific
        #endregion LORRIVEXVending6100
    }
}

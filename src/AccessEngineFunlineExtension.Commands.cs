/*
 * Forwards funline commands from callers to the right terminal. Each method finds the terminal
 * through AccessEngine.GetFunlineTerminal, so a null device falls back to the first registered
 * funline terminal and a copied descriptor is matched by UniqueId. It then checks the terminal's
 * runtime type and calls that model's Begin method with the arguments unchanged. An unknown device
 * or a wrong model throws an Exception. The catch logs it, stores it in LastCommandException and
 * rethrows it. Most commands lock on the extension instance, which is the same object that
 * receives the funline terminal events.
 */
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Data;
using LORRIVEX.Comms.Devices.FunLine;
using LORRIVEX.Comms.Devices.FunLine.EventArguments;
using LORRIVEX.Comms.AccessEngine.Data.SpecificInterfaces;
using LORRIVEX.Utils;
using System;
using LORRIVEX.Logging;

namespace LORRIVEX.Comms.AccessEngine
{
	public partial class AccessEngineFunlineExtension : ISpecificCommands
	{
        #region LORRIVEXAccess

        /// <summary>
        /// Example: with a null device and a LORRIVEXCash registered first, the lookup returns that
        /// terminal, and the call fails with the LORRIVEXAccess-only message.
        /// </summary>
        public void BeginSendInfoExtended(byte[] cardNumber, string customerMessage, 
            bool accessGranted, UserGroupAccess accessGroups, 
            DateTime expireDate, GrantStatus grantStatus, bool useExtendedInfo, DeviceInformation device)
        {
            try
            {
                lock (this)
                {
                    // Passing null selects the first registered funline terminal, not a failure,
                    // so callers targeting a specific device must pass its descriptor.
                    var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
                        // Only LORRIVEXAccess accepts this command.
                        if (terminal is LORRIVEXAccess)
                        {
                            (terminal as LORRIVEXAccess).BeginSendInfoExtended(cardNumber, customerMessage,
                                accessGranted, accessGroups, expireDate, grantStatus, useExtendedInfo);
                        }
                        else
                        {
                            throw new Exception("The method works only with LORRIVEXAccess terminal.");
                        }
                    }
                    else
                    {
                        // Reached when no descriptor key or UniqueId matches and at least one
                        // argument was given; with no funline terminals at all, a null device also
                        // lands here.
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                // The caller receives the same exception object. throw ex restarts its stack trace
                // at this method.
                throw ex;
            }
        }

		/// <summary>
		/// Same lookup, type check and error handling as BeginSendInfoExtended. Only the terminal
		/// method differs.
		/// </summary>
		public void BeginSendInfoExtendedWithAccountNumber(byte[] cardNumber,
			string customerMessage, bool accessGranted, UserGroupAccess accessGroups,
			DateTime expireDate, GrantStatus grantStatus, string accountNumber, DeviceInformation device)
		{
			try
			{
				lock (this)
				{
					var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
					if (terminal != null)
					{
						// Only LORRIVEXAccess accepts this command. The account number is passed
						// on unchanged.
						if (terminal is LORRIVEXAccess)
						{
							(terminal as LORRIVEXAccess).BeginSendInfoExtendedWithAccountNumber(
								cardNumber, customerMessage, accessGranted,
								accessGroups, expireDate, grantStatus, accountNumber);
						}
						else
						{
							throw new Exception("The method works only with LORRIVEXAccess terminal.");
						}
					}
					else
					{
						throw new Exception("Cannot find the terminal with the provided device.");
					}
				}
			}
			catch (Exception ex)
			{
                ApplicationLogger.LogError("", ex);
				AccessEngine.Instance.LastCommandException = ex;
				throw ex;
			}
		}

		/// <summary>
		/// Example: a LORRIVEXInfo terminal reaches the last branch and throws the two-model
		/// message, which is then logged, stored and rethrown.
		/// </summary>
		public void BeginSendCenterStatusExtended(byte[] cardNumber, string customerMessage, bool accessGranted,
			UserGroupAccess accessGroups, DateTime expireDate, GrantStatus grantStatus, CenterStatus centralState, DeviceInformation device)
		{
			try
			{
                lock (this)
                {
                    var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
                        // Accepts LORRIVEXAccess and LORRIVEXCentral. CenterStatus is converted to
                        // Centre.CentreStatus by numeric value, so both enums must keep the same
                        // number for the same state.
                        if (terminal is LORRIVEXAccess)
                        {
                            (terminal as LORRIVEXAccess).BeginSendCenterStatusExtended(cardNumber, customerMessage, accessGranted,
                                accessGroups, expireDate, grantStatus, (Centre.CentreStatus)centralState);
                        }
                        else if (terminal is LORRIVEXCentral)
                        {
                            (terminal as LORRIVEXCentral).BeginSendCenterStatusExtended(cardNumber, customerMessage, accessGranted,
                                accessGroups, expireDate, grantStatus, (Centre.CentreStatus)centralState);
                        }
                        else
                        {
                            throw new Exception("The method works only with LORRIVEXAccess or LORRIVEXCentral terminal.");
                        }
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

        /// <summary>
        /// The account number travels unchanged next to the numerically cast centre status.
        /// </summary>
        public void BeginSendCenterStatusExtendedWithAccountNumber(byte[] cardNumber, string customerMessage, bool accessGranted,
            UserGroupAccess accessGroups, DateTime expireDate, GrantStatus grantStatus, CenterStatus centralState, string accountNumber, DeviceInformation device)
        {
            try
            {
                lock (this)
                {
                    var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
                        // Only LORRIVEXAccess here, although the variant without an account number
                        // also accepts LORRIVEXCentral. The status conversion is numeric, as in
                        // BeginSendCenterStatusExtended.
                        if (terminal is LORRIVEXAccess)
                        {
                            (terminal as LORRIVEXAccess).BeginSendCenterStatusExtendedWithAccountNumber(cardNumber, customerMessage, accessGranted,
                                accessGroups, expireDate, grantStatus, (Centre.CentreStatus)centralState, accountNumber);
                        }
                        else
                        {
                            throw new Exception("The method works only with LORRIVEXAccess terminal.");
                        }
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

		/// <summary>
		/// The short form takes no groups, expiry or grant status. Like the extended form, it
		/// accepts both LORRIVEXAccess and LORRIVEXCentral, and the status is cast by number.
		/// </summary>
		public void BeginSendCenterStatus(byte[] cardNumber, string customerMessage, bool accessGranted, CenterStatus centralState, DeviceInformation device)
		{
			try
			{
                lock (this)
                {
                    var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
                        // LORRIVEXAccess is tested before LORRIVEXCentral, so a terminal that
                        // passes both type tests takes the first branch.
                        if (terminal is LORRIVEXAccess)
                        {
                            (terminal as LORRIVEXAccess).BeginSendCenterStatus(cardNumber, customerMessage, accessGranted, (Centre.CentreStatus)centralState);
                        }
                        else if (terminal is LORRIVEXCentral)
                        {
                            (terminal as LORRIVEXCentral).BeginSendCenterStatus(cardNumber, customerMessage, accessGranted, (Centre.CentreStatus)centralState);
                        }
                        else
                        {
                            throw new Exception("The method works only with LORRIVEXAccess or LORRIVEXCentral terminal.");
                        }
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

        /// <summary>
        /// The simplest access command: card number, message and the granted flag only, for
        /// LORRIVEXAccess.
        /// </summary>
        public void BeginSendInfo(byte[] cardNumber, string customerMessage, bool accessGranted, DeviceInformation device)
        {
            try
            {
                lock (this)
                {
					var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
                        // Only LORRIVEXAccess accepts this command.
                        if (terminal is LORRIVEXAccess)
                        {
                            (terminal as LORRIVEXAccess).BeginSendInfo(cardNumber, customerMessage, accessGranted);
                        }
                        else
                        {
                            throw new Exception("The method works only with LORRIVEXAccess terminal.");
                        }
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

        /// <summary>
        /// Sets the property directly instead of calling a Begin method. Unlike the engine's
        /// SetOpenedMode, the lookup here allows a null device and UniqueId matches, and failures
        /// are recorded in LastCommandException.
        /// </summary>
        public void SetOpenedMode(LORRIVEX.Comms.Devices.FunLine.OpenedMode openedMode, DeviceInformation device)
        {
            try
            {
                lock (this)
                {
                    var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
						if (terminal is LORRIVEXAccess)
						{
							(terminal as LORRIVEXAccess).OpenedMode = openedMode;
						}
						else
						{
							throw new Exception("The method works only with LORRIVEXAccess terminal.");
						}
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }
        #endregion LORRIVEXAccess

        #region LORRIVEXCash

        /// <summary>
        /// Takes no arguments besides the device; only LORRIVEXCash accepts it.
        /// </summary>
        public void BeginCashValueQuery(DeviceInformation device)
        {
            try
            {
                lock (this)
                {
					var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
                        // Only LORRIVEXCash accepts this command.
                        if (terminal is LORRIVEXCash)
                        {
                            (terminal as LORRIVEXCash).BeginCashValueQuery();
                        }
                        else
                        {
                            throw new Exception("The method works only with LORRIVEXCash terminal.");
                        }
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

        /// <summary>
        /// Same guarded path as BeginCashValueQuery, carrying the coin limit.
        /// </summary>
        public void BeginLimitCollect(ushort maximumCoins, DeviceInformation device)
        {
            try
            {
                lock (this)
                {
					var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
						// Only LORRIVEXCash accepts this command; maximumCoins is passed on
						// unchanged.
						if (terminal is LORRIVEXCash)
						{
							(terminal as LORRIVEXCash).BeginLimitCollect(maximumCoins);
						}
						else
						{
							throw new Exception("The method works only with LORRIVEXCash terminal.");
						}
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }
        #endregion LORRIVEXCash

        #region LORRIVEXCentral

        /// <summary>
        /// Carries the same arguments as the LORRIVEXAccess extended info, but goes to a
        /// LORRIVEXCentral terminal.
        /// </summary>
        public void BeginSendCenterInfoExtended(byte[] cardNumber, string customerMessage, bool accessGranted, 
            UserGroupAccess accessGroups, DateTime expireDate, GrantStatus grantStatus, bool useExtendedInfo, DeviceInformation device)
        {
            try
            {
				// This command runs without the extension lock, so it can overlap other commands
				// on this extension. Only LORRIVEXCentral accepts it.
				var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                if (terminal != null)
                {
					if (terminal is LORRIVEXCentral)
					{
						(terminal as LORRIVEXCentral).BeginSendCenterInfoExtended(cardNumber, customerMessage, accessGranted,
							accessGroups, expireDate, grantStatus, useExtendedInfo);
					}
					else
					{
						throw new Exception("The method works only with LORRIVEXCentral terminal.");
					}
                }
                else
                {
                    throw new Exception("Cannot find the terminal with the provided device.");
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

        /// <summary>
        /// Failures follow the usual path: they are logged, stored in LastCommandException and
        /// rethrown.
        /// </summary>
        public void BeginSendCenterInfoExtendedWithAccountNumber(byte[] cardNumber, string customerMessage, bool accessGranted,
			UserGroupAccess accessGroups, DateTime expireDate, GrantStatus grantStatus, string accountNumber, DeviceInformation device)
        {
            try
            {
                lock (this)
                {
					var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
						// Only LORRIVEXCentral accepts this command. Unlike
						// BeginSendCenterInfoExtended, it runs under the extension lock.
						if (terminal is LORRIVEXCentral)
						{
							(terminal as LORRIVEXCentral).BeginSendCenterInfoExtendedWithAccountNumber(cardNumber,
								customerMessage, accessGranted, accessGroups, expireDate, grantStatus, accountNumber);
						}
						else
						{
							throw new Exception("The method works only with LORRIVEXCentral terminal.");
						}
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }
        #endregion LORRIVEXCentral

        #region LORRIVEXInfo

		/// <summary>
		/// Example: sending to a LORRIVEXAccess descriptor throws the LORRIVEXInfo-only message,
		/// which the caller receives after it is logged.
		/// </summary>
		public void BeginSetLCDMessage(byte[] message, DeviceInformation device)
		{
			try
			{
				lock (this)
				{
					var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
					if (terminal != null)
					{
						// Only LORRIVEXInfo accepts this command. The message bytes are passed on
						// unchanged.
						if (terminal is LORRIVEXInfo)
						{
							(terminal as LORRIVEXInfo).BeginSetLCDMessage(message);
						}
						else
						{
							throw new Exception("The method works only with LORRIVEXInfo terminal.");
						}
					}
					else
					{
						throw new Exception("Cannot find the terminal with the provided device.");
					}
				}
			}
			catch (Exception ex)
			{
                ApplicationLogger.LogError("", ex);
				AccessEngine.Instance.LastCommandException = ex;
				throw ex;
			}
		}
        #endregion LORRIVEXInfo

        #region LORRIVEXReturn

        /// <summary>
        /// The beep duration is passed to the terminal as a TimeSpan without any range check here.
        /// </summary>
        public void BeginBuzzerControl(TimeSpan beepDuration, DeviceInformation device)
        {
            try
            {
				// The lookup and the call run without the extension lock; the lock is taken only
				// around logging and rethrowing in the catch. Only LORRIVEXReturn accepts this
				// command.
				var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                if (terminal != null)
                {
					if (terminal is LORRIVEXReturn)
					{
						(terminal as LORRIVEXReturn).BeginBuzzerControl(beepDuration);
					}
					else
					{
						throw new Exception("The method works only with LORRIVEXReturn terminal.");
					}
                }
                else
                {
                    throw new Exception("Cannot find the terminal with the provided device.");
                }
            }
            catch (Exception ex)
            {
                lock (this)
                {
                    ApplicationLogger.LogError("", ex);
                    AccessEngine.Instance.LastCommandException = ex;
                    throw ex;
                }
            }
        }
        #endregion LORRIVEXReturn

        #region LORRIVEXTime

        /// <summary>
        /// All four values are forwarded unchanged to LORRIVEXTime.BeginSetTime. The lock-mode
        /// variant below adds one argument.
        /// </summary>
        public void BeginSetTime(DateTime dateTime, ushort userCode, uint locationId, uint busId, DeviceInformation device)
        {
            try
            {
                lock (this)
                {
					var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
                        // Only LORRIVEXTime accepts this command.
                        if (terminal is LORRIVEXTime)
                        {
                            (terminal as LORRIVEXTime).BeginSetTime(dateTime, userCode, locationId, busId);
                        }
                        else
                        {
                            throw new Exception("The method works only with LORRIVEXTime terminal.");
                        }
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

		/// <summary>
		/// The lock mode is converted through byte to LORRIVEXTime.TimeLockMode by number, so the
		/// two enums must give the same number to the same mode.
		/// </summary>
		public void BeginSetTimeWithLockMode(DateTime dateTime, ushort userCode, uint locationId, 
			uint busId, LockMode lockMode, DeviceInformation device)
		{
			try
			{
				lock (this)
				{
					var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
					if (terminal != null)
					{
						// A LORRIVEXTime registered as another DeviceType cannot exist, because
						// CreateFunlineTerminal builds the class from DeviceType.
						if (terminal is LORRIVEXTime)
						{
							(terminal as LORRIVEXTime).BeginSetTimeWithLockMode(dateTime, userCode,
								locationId, busId, (LORRIVEXTime.TimeLockMode)(byte)lockMode);
						}
						else
						{
							throw new Exception("The method works only with LORRIVEXTime terminal.");
						}
					}
					else
					{
						throw new Exception("Cannot find the terminal with the provided device.");
					}
				}
			}
			catch (Exception ex)
			{
                ApplicationLogger.LogError("", ex);
				AccessEngine.Instance.LastCommandException = ex;
				throw ex;
			}
		}
        #endregion LORRIVEXTime

        #region LORRIVEXVending6100Galdaza

        /// <summary>
        /// The mode uses the LORRIVEXVending6100Galdaza enum. Plain LORRIVEXVending6100 terminals
        /// are rejected here, unlike the prepare, abort, revalue and sector commands.
        /// </summary>
        public void BeginSetReaderMode(LORRIVEXVending6100Galdaza.ReaderDisplayResult mode, DeviceInformation device)
        {
            try
            {
                lock (this)
                {
					var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
						// Only LORRIVEXVending6100Galdaza accepts this command.
						if (terminal is LORRIVEXVending6100Galdaza)
						{
							(terminal as LORRIVEXVending6100Galdaza).BeginSetReaderMode(mode);
						}
						else
						{
							throw new Exception("The method works only with LORRIVEXVending6100Galdaza terminal.");
						}
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

        /// <summary>
        /// Takes no arguments besides the device; only LORRIVEXVending6100Galdaza accepts it.
        /// </summary>
        public void BeginGoChargingTime(DeviceInformation device)
        {
            try
            {
                lock (this)
                {
					var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
						// Only LORRIVEXVending6100Galdaza accepts this command.
						if (terminal is LORRIVEXVending6100Galdaza)
						{
							(terminal as LORRIVEXVending6100Galdaza).BeginGoChargingTime();
						}
						else
						{
							throw new Exception("The method works only with LORRIVEXVending6100Galdaza terminal.");
						}
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }
        #endregion LORRIVEXVending6100Galdaza

        #region LORRIVEXVendo

        /// <summary>
        /// Only LORRIVEXVendo accepts this command. The message bytes, urgent flag and schedule
        /// number are passed on as given.
        /// </summary>
        public void BeginCustomDialog(byte[] message, bool urgent, byte  scheduleNoInSpecialload, DeviceInformation device)
        {
            try
            {
                lock (this)
                {
					var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
						// Only LORRIVEXVendo accepts this command. The message and schedule number
						// are passed on unchanged.
						if (terminal is LORRIVEXVendo)
						{
							(terminal as LORRIVEXVendo).BeginCustomDialog(message, urgent, scheduleNoInSpecialload);
						}
						else
						{
							throw new Exception("The method works only with LORRIVEXVendo terminal.");
						}
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }
        #endregion LORRIVEXVendo
        #region LORRIVEXVending6100

		/// <summary>
		/// LORRIVEXVending6100 is tested first, then LORRIVEXVending6100Galdaza. The error message
		/// names only LORRIVEXVending6100, although both models are accepted.
		/// </summary>
		public void BeginPrepareIteration(LORRIVEXVending6100.ReaderDisplayResult displayResult, 
			PriceStructure[][] priceList, DeviceInformation device)
        {
            try
            {
                lock (this)
                {
					var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
						// Accepts LORRIVEXVending6100 and LORRIVEXVending6100Galdaza. Both
						// receive the LORRIVEXVending6100 parameter types unchanged.
						if (terminal is LORRIVEXVending6100)
						{
							(terminal as LORRIVEXVending6100).BeginPrepareIteration(displayResult, priceList);
						}
						else if (terminal is LORRIVEXVending6100Galdaza)
						{
							(terminal as LORRIVEXVending6100Galdaza).BeginPrepareIteration(displayResult, priceList);
						}
						else
						{
							throw new Exception("The method works only with LORRIVEXVending6100 terminal.");
						}
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

		/// <summary>
		/// Both accepted models receive the LORRIVEXVending6100.AbortReason value unchanged.
		/// </summary>
		public void BeginAbortVend(LORRIVEXVending6100.AbortReason reason, DeviceInformation device)
        {
            try
            {
                lock (this)
                {
					var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
						if (terminal is LORRIVEXVending6100)
						{
							(terminal as LORRIVEXVending6100).BeginAbortVend(reason);
						}
						else if (terminal is LORRIVEXVending6100Galdaza)
						{
							(terminal as LORRIVEXVending6100Galdaza).BeginAbortVend(reason);
						}
						else
						{
							throw new Exception("The method works only with LORRIVEXVending6100 terminal.");
						}
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

		/// <summary>
		/// Amount and category are forwarded as given. Example: a 500 revalue on category 1 reaches
		/// either vending model as 500 and 1.
		/// </summary>
		public void BeginRevalueAmountVend(LORRIVEXVending6100.TypeOfRevalue typeOfRevalue, byte categoryToRevalue, ulong revaluedAmount, DeviceInformation device)
        {
            try
            {
                lock (this)
                {
					var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
						if (terminal is LORRIVEXVending6100)
						{
							(terminal as LORRIVEXVending6100).BeginRevalueAmountVend(typeOfRevalue, categoryToRevalue, revaluedAmount);
						}
						else if (terminal is LORRIVEXVending6100Galdaza)
						{
							(terminal as LORRIVEXVending6100Galdaza).BeginRevalueAmountVend(typeOfRevalue, categoryToRevalue, revaluedAmount);
						}
						else
						{
							throw new Exception("The method works only with LORRIVEXVending6100 terminal.");
						}
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }

		/// <summary>
		/// The sector enum and raw bytes are forwarded unchanged to either vending model. Other
		/// funline models throw.
		/// </summary>
		public void BeginMifareUnknownSectorErrorVend(LORRIVEXVending6100.AbortReason reason, LORRIVEXVending6100.MifareSectors customerSector, byte[] sectorContent, DeviceInformation device)
        {
            try
            {
                lock (this)
                {
					var terminal = AccessEngine.Instance.GetFunlineTerminal(device);
                    if (terminal != null)
                    {
						if (terminal is LORRIVEXVending6100)
						{
							(terminal as LORRIVEXVending6100).BeginMifareUnknownSectorErrorVend(reason, customerSector, sectorContent);
						}
						else if (terminal is LORRIVEXVending6100Galdaza)
						{
							(terminal as LORRIVEXVending6100Galdaza).BeginMifareUnknownSectorErrorVend(reason, customerSector, sectorContent);
						}
						else
						{
							throw new Exception("The method works only with LORRIVEXVending6100 terminal.");
						}
                    }
                    else
                    {
                        throw new Exception("Cannot find the terminal with the provided device.");
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                AccessEngine.Instance.LastCommandException = ex;
                throw ex;
            }
        }
        #endregion LORRIVEXVending6100
    }
}

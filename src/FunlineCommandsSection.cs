/*
 * Forwards FunLine device commands to the terminal object that the AccessEngine singleton keeps
 * for each device. Each public method locks on this section instance, finds the terminal through
 * TryGetTerminalByDevice, checks the terminal's concrete type where the command needs one, and
 * calls the matching terminal method. Most methods record any failure in
 * AccessEngine.Instance.LastCommandException, log it and rethrow it, so a caller sees both the
 * exception and the stored last failure. Start, StartReconnecting and Stop keep the
 * WasDeviceStarted flag on the DeviceInformation in step with the terminal. Reset can also go
 * through a configurator or a background telnet session, and GetBookings polls the terminal with
 * half-second pauses until it has enough entries or the terminal stops sending.
 */
using System;
using System.Collections.Generic;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.AccessEngine.Locker;
using LORRIVEX.Comms.AccessEngine.Telnet;
using LORRIVEX.Comms.DeviceConfiguration;
using LORRIVEX.Comms.DeviceConfiguration.Configurators;
using LORRIVEX.Comms.DeviceConfiguration.Schema;
using LORRIVEX.Comms.Devices.FunLine;
using LORRIVEX.Comms.Devices.FunLine.Bookings;
using LORRIVEX.Comms.Devices.FunLine.Control;
using LORRIVEX.Comms.Devices.FunLine.Identification;
using LORRIVEX.Comms.Devices.FunLine.Results;
using LORRIVEX.Comms.Devices.FunLine.Status;
using LORRIVEX.Logging;
using Device = LORRIVEX.Comms.DeviceConfiguration.Device;

namespace LORRIVEX.Comms.AccessEngine
{
    /// <summary>
    /// Provides a section of commands that are directly LORRIVEX-FL related.
    /// </summary>
    public class FunlineCommandsSection : AccessEngineFunlineExtension, Data.IFunlineCommandsSection
    {

        #region Common Thermination Commands

        /// <summary>
        /// Starts the terminal for a device and returns the terminal's own success flag. Unlike
        /// most commands here, only the lookup and the vending flag change run under the lock, and
        /// terminal.Start runs after the lock is released, so a slow start does not hold up other
        /// commands on this section. A device that is not managed throws ArgumentException, which
        /// is recorded and logged like any other failure.
        /// </summary>
        public Boolean Start(IDeviceInformation device)
        {
            // Stays false unless terminal.Start reports success, so a false return and a thrown
            // exception are the two failure signals.
            var retVal = false;
            try
            {
                Terminal terminal;
                // Covers only the lookup and the UseDeviceAddress change, not the start itself.
                lock (this)
                {
                    // When the lookup fails the out value is set to null again here, and the null
                    // check below turns that case into the ArgumentException.
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        // LORRIVEXVendo terminals get UseDeviceAddress switched off on every
                        // Start, before the terminal starts.
                        if (terminal is LORRIVEXVendo)
                            (terminal as LORRIVEXVendo).UseDeviceAddress = false;
                    }
                    else
                        terminal = null;
                }

                // The ArgumentException is thrown inside the try, so a missing device is stored in
                // LastCommandException and logged before it reaches the caller.
                if (terminal != null)
                {
                    retVal = terminal.Start();
                    // WasDeviceStarted is set only when Start returns true; a false result leaves
                    // the flag as it was. The interface value is cast to DeviceInformation to
                    // reach the flag.
                    if (retVal)
                        (device as DeviceInformation).WasDeviceStarted = true;
                }
                else
                    throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
            }
            catch (Exception ex)
            {
                // Each failure overwrites the engine-wide LastCommandException, so it holds only
                // the most recent failed command across all devices.
                AccessEngine.Instance.LastCommandException = ex;
                // Logged with an empty message; the exception object carries the details.
                ApplicationLogger.LogError("", ex);
                // The same exception object is rethrown to the caller after it has been recorded
                // and logged.
                throw ex;
            }

            return retVal;
        }

        /// <summary>
        /// Same lookup and vending flag change as Start, but it calls terminal.StartReconnecting,
        /// which returns nothing. As in Start, the terminal call runs outside the lock.
        /// </summary>
        public void StartReconnecting(IDeviceInformation device)
        {
            try
            {
                Terminal terminal;
                lock (this)
                {
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXVendo)
                            (terminal as LORRIVEXVendo).UseDeviceAddress = false;
                    }
                    else
                        terminal = null;
                }

                if (terminal != null)
                {
                    // No result comes back, so WasDeviceStarted is set to true whenever
                    // StartReconnecting returns without throwing.
                    terminal.StartReconnecting();
                    (device as DeviceInformation).WasDeviceStarted = true;
                }
                else
                    throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
            }
            catch (Exception ex)
            {
                AccessEngine.Instance.LastCommandException = ex;
                ApplicationLogger.LogError("", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Stops the device's terminal. Unlike Start, the whole body, including terminal.Stop, runs
        /// inside the lock.
        /// </summary>
        public void Stop(IDeviceInformation device)
        {
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        // WasDeviceStarted is cleared only after Stop returns; if Stop throws, the
                        // flag keeps its previous value.
                        terminal.Stop();
                        (device as DeviceInformation).WasDeviceStarted = false;
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Passes the new bus address to the terminal and returns its success flag. As a Byte, the
        /// address is limited to 0 through 255.
        /// </summary>
        public Boolean SetAddress(IDeviceInformation device, Byte newAddress)
        {
            var retVal = false;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                        retVal = terminal.SetAddress(newAddress);
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the terminal's AreBookingsReallyAvailable value. A device that is not managed
        /// throws instead of returning null, so null can come only from the terminal's own value.
        /// </summary>
        public Boolean? AreBookingsAvailable(IDeviceInformation device)
        {
            Boolean? retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                        retVal = terminal.AreBookingsReallyAvailable;
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Address change that selects the device by serial number. This overload takes the serial
        /// as UInt32 and the password as a String and passes them to the terminal overload with the
        /// same types.
        /// </summary>
        public Boolean SetAddressWithSerialNumber(IDeviceInformation device, UInt32 serialNumber, Byte newAddress, String newPassword)
        {
            var retVal = false;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                        retVal = terminal.SetAddressWithSerialNumber(serialNumber, newAddress, newPassword);
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Byte-array overload of the serial-number address change. The serial number and password
        /// arrays go to the terminal as given, without length checks here.
        /// </summary>
        public Boolean SetAddressWithSerialNumber(IDeviceInformation device, Byte[] serialNumber, Byte newAddress, Byte[] newPassword)
        {
            var retVal = false;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                        retVal = terminal.SetAddressWithSerialNumber(serialNumber, newAddress, newPassword);
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Resets the device in one of three ways. If useConfigurationPort is false, the terminal's
        /// own Reset is used. If it is true, a LORRIVEXTime terminal is restarted over telnet in
        /// the background, and any other terminal is reset through a freshly built NTGConfigurator.
        /// All three run under the lock.
        /// </summary>
        public Boolean Reset(IDeviceInformation device, Boolean useConfigurationPort = false)
        {
            var retVal = false;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        // The optional flag defaults to false, so existing callers get the plain
                        // terminal reset.
                        if (useConfigurationPort)
                        {
                            if (terminal is LORRIVEXTime)
                            {
                                // The telnet restart runs as a background task, so true here only
                                // means the restart was scheduled. Failures inside that task are
                                // logged there and never reach this method or LastCommandException.
                                RestartTimeDevice(terminal.RemoteLocation);
                                retVal = true;
                            }
                            else
                            {
                                // A throwaway configuration Device tells the configurator layer
                                // which configurator class and assembly to use and that it
                                // connects as a TCP client.
                                Device configuratorDevice = new Device()
                                {
                                    TypeName = "NTG",
                                    Assembly = "LORRIVEX.Comms.DeviceConfiguration.dll",
                                    Class = "NTGConfigurator",
                                    CommunicationMode = Device.CommunicationModes.TCPClient
                                };
                                // The configurator connects to the same remote location as the
                                // terminal but on its own port, not the terminal's usual
                                // connection.
                                CommunicationOptionsTCP tcpOptions = new CommunicationOptionsTCP()
                                {
                                    RemoteLocation = terminal.RemoteLocation,
                                    PortNumber = 8208 // for reconfiguration a port is specified
                                };
                                // The TCP options are attached to the device description before
                                // the configurator is built from it.
                                configuratorDevice.CommunicationOptions.Add(tcpOptions);
                                // A new configurator is created on every call; nothing is cached
                                // between resets.
                                NTGConfigurator configurator = new NTGConfigurator(configuratorDevice);
                                // A plain SchemaMapperBase is set before ResetDevice is called,
                                // and the configurator works with that mapper.
                                configurator.SchemaMapper = new SchemaMapperBase();
                                // The configurator's result is returned as is; false means the
                                // configurator reported failure without throwing.
                                retVal = configurator.ResetDevice();
                            }
                        }
                        else
                        {
                            // Default path: the reset goes through the terminal's normal
                            // connection.
                            retVal = terminal.Reset();
                        }
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Sends the given DateTime to the terminal unchanged; its Kind and time zone are not
        /// adjusted here.
        /// </summary>
        public Boolean SetDateAndTime(IDeviceInformation device, DateTime newValue)
        {
            var retVal = false;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                        retVal = terminal.SetDateAndTime(newValue);
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns whatever identification object the terminal produces; a missing device throws
        /// rather than returning null.
        /// </summary>
        public TerminalIdentification GetIdentification(IDeviceInformation device)
        {
            TerminalIdentification retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                        retVal = terminal.GetIdentification();
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Still forwards to terminal.TestConnection, but the Obsolete attribute makes every caller
        /// get a compiler warning.
        /// </summary>
        [Obsolete]
        public Boolean TestConnection(IDeviceInformation device)
        {
            var retVal = false;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                        retVal = terminal.TestConnection();
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Forwards the clear request and returns the terminal's success flag.
        /// </summary>
        public Boolean ClearBaptismData(IDeviceInformation device)
        {
            var retVal = false;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                        retVal = terminal.ClearBaptismData();
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Starts the terminal's baptism procedure and returns its success flag. This section keeps
        /// no state, so it does not check what order the baptism calls come in.
        /// </summary>
        public Boolean StartBaptism(IDeviceInformation device)
        {
            var retVal = false;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                        retVal = terminal.StartBaptism();
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the terminal's baptism strings unchanged; this method does no parsing or
        /// validation.
        /// </summary>
        public String[] GetBaptismData(IDeviceInformation device)
        {
            String[] retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                        retVal = terminal.GetBaptismData();
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gathers booking entries by calling terminal.GetBookings again and again under the lock.
        /// loops counts polls in a row that ended short of maxCount and is reset to 0 whenever
        /// entries arrive. Each poll that leaves the total below maxCount is followed by a 500 ms
        /// sleep. Example with maxCount 10: the first poll returns 4, so loops goes 0 to 1 and the
        /// method sleeps; the second returns nothing (loops 2), the third returns nothing (loops
        /// 3), and the method returns 4 entries after about 1.5 s.
        /// </summary>
        public BookingEntry[] GetBookings(IDeviceInformation device, Int32 maxCount = Int32.MaxValue)
        {
            List<BookingEntry> retVal = new List<BookingEntry>();
            Terminal terminal;
            Int32 loops = 0;
            // Three is the count of short polls in a row that ends the loop when no entries
            // arrive. After a non-empty batch, only two more empty polls are needed, because that
            // batch already raised loops back to 1.
            Int32 maxLoopCount = 3;

            // Zero or a negative maxCount means no limit, so the loop can end only through empty
            // polls.
            if (maxCount < 1)
                maxCount = Int32.MaxValue;

            lock (this)
            {
                try
                {
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        // A device that keeps delivering entries keeps resetting loops, so with no
                        // limit the loop runs until the terminal goes quiet.
                        while (loops < maxLoopCount)
                        {
                            // if some entries are received, then perform another loop, until we need more entries
                            BookingEntry[] entries = terminal.GetBookings(maxCount - retVal.Count);
                            // A null batch and an empty batch are handled the same way: no entries
                            // are added and loops is not reset.
                            if (entries != null && entries.Length > 0)
                            {
                                retVal.AddRange(entries);
                                loops = 0;

                                // The result is not trimmed, so if the terminal returns more
                                // entries than were asked for, the array can be longer than
                                // maxCount.
                                if (retVal.Count >= maxCount)
                                    break;
                            }

                            // Reached after an empty poll and after a partial batch alike, so
                            // every short poll counts toward the limit of three and costs a pause.
                            if (retVal.Count < maxCount)
                            {
                                loops++;
                                // The sleep happens while the section lock is held, so every other
                                // command on this section waits through each pause.
                                System.Threading.Thread.Sleep(500);
                            }
                        }
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }

            // Returns an empty array, never null, when no entries were collected.
            return retVal.ToArray();
        }

        /// <summary>
        /// Reads one booking through the terminal; null is passed through if the terminal has none.
        /// </summary>
        public BookingEntry GetBooking(IDeviceInformation device)
        {
            BookingEntry retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                        retVal = terminal.GetBooking();
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Asks the terminal for the booking again through its repeat command and passes the result
        /// through unchanged.
        /// </summary>
        public BookingEntry GetBookingRepeat(IDeviceInformation device)
        {
            BookingEntry retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                        retVal = terminal.GetBookingRepeat();
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Forwards the clear request and returns the terminal's success flag.
        /// </summary>
        public Boolean ClearBookings(IDeviceInformation device)
        {
            var retVal = false;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                        retVal = terminal.ClearBookings();
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }

            return retVal;
        }

        #endregion

        #region Access (Direct)

        /// <summary>
        /// Triggers direct control on three terminal types. LORRIVEXAccess and LORRIVEXCentral run
        /// ExecuteDirectAccessControl, while LORRIVEXReturn runs ExecuteDirectReturnControl. Any
        /// other type throws ArgumentOutOfRangeException naming that type, and it is recorded and
        /// logged like a lookup failure.
        /// </summary>
        public void ExecuteDirectAccessControl(IDeviceInformation device)
        {
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXAccess)
                        {
                            (terminal as LORRIVEXAccess).ExecuteDirectAccessControl();
                        }
                        else if (terminal is LORRIVEXCentral)
                        {
                            (terminal as LORRIVEXCentral).ExecuteDirectAccessControl();
                        }
                        else if (terminal is LORRIVEXReturn)
                        {
                            (terminal as LORRIVEXReturn).ExecuteDirectReturnControl();
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Goes through OnCentral, so only LORRIVEXCentral terminals are accepted. The lambda
        /// returns true only to fit the Func signature, and that value is discarded.
        /// </summary>
        public void GetPermissions(IDeviceInformation device, UInt16 lockId)
        {
            OnCentral(device, x => { x.GetPermissions(lockId); return true; });
        }

        /// <summary>
        /// Replaces the lock's permissions with the given list by way of OnCentral; the dummy true
        /// result is ignored.
        /// </summary>
        public void OverWriteLockersPermissions(IDeviceInformation device, UInt16 lockId, List<CardPermission> cardPermissions)
        {
            OnCentral(device, x => { x.OverWriteLockersPermissions(lockId, cardPermissions); return true; });
        }

        /// <summary>
        /// Writes out the same lookup, LORRIVEXCentral check and error recording that OnCentral
        /// provides, then adds the given card permissions to the lock.
        /// </summary>
        public void AppendPermissions(IDeviceInformation device, UInt16 lockId, List<CardPermission> cardPermissions)
        {
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXCentral)
                        {
                            (terminal as LORRIVEXCentral).AppendPermissions(lockId, cardPermissions);
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Removes the listed card permissions from the lock through OnCentral, so the type checks
        /// and error handling are the same as for the other permission calls.
        /// </summary>
        public void ClearUIDPermissions(IDeviceInformation device, ushort lockId, List<CardPermission> cardPermissions)
        {
            OnCentral(device, x => { x.ClearUIDPermissions(lockId, cardPermissions); return true; });
        }

        /// <summary>
        /// Written-out LORRIVEXCentral command that clears every permission for lockId; non-central
        /// terminals throw ArgumentOutOfRangeException.
        /// </summary>
        public void ClearAllPermissions(IDeviceInformation device, UInt16 lockId)
        {
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXCentral)
                        {
                            (terminal as LORRIVEXCentral).ClearAllPermissions(lockId);
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Returns the central terminal's booking through OnCentral; null comes only from the
        /// terminal itself.
        /// </summary>
        public BookingEntryLORRIVEXCentral GetCentralBooking(IDeviceInformation device)
        {
            return OnCentral(device, x => x.GetCentralBooking());
        }

        /// <summary>
        /// Repeat form of GetCentralBooking, with the same routing and error handling through
        /// OnCentral.
        /// </summary>
        public BookingEntryLORRIVEXCentral GetCentralBookingRepeat(IDeviceInformation device)
        {
            return OnCentral(device, x => x.GetCentralBookingRepeat());
        }

        #endregion

        #region Vending (Direct)

        /// <summary>
        /// Every vending command below requires a LORRIVEXVendo terminal. Any other type throws
        /// ArgumentOutOfRangeException naming the terminal's type. A null result comes only from
        /// the terminal call itself.
        /// </summary>
        public SynchronizeLORRIVEXVendoResult SendSynchronize(IDeviceInformation device)
        {
            // Stays null unless the LORRIVEXVendo call returns a value.
            SynchronizeLORRIVEXVendoResult retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXVendo)
                        {
                            // The as-cast cannot give null here, because the is check just above
                            // has confirmed the type.
                            retVal = (terminal as LORRIVEXVendo).SendSynchronize();
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads one entry of the chosen vending list at the given index. The UInt16 index is
        /// passed on without a range check in this method.
        /// </summary>
        public ListLORRIVEXVendoResult SendListGetEntry(IDeviceInformation device, LORRIVEXVendoListType listType, UInt16 index)
        {
            ListLORRIVEXVendoResult retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXVendo)
                        {
                            retVal = (terminal as LORRIVEXVendo).SendListGetEntry(listType, index);
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Adds a price-list entry made from category, choice and price. The price is an int and is
        /// passed unchanged to the terminal.
        /// </summary>
        public ListLORRIVEXVendoResult SendPriceListAddEntry(IDeviceInformation device, Byte priceCategory, UInt16 choice, int price)
        {
            ListLORRIVEXVendoResult retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXVendo)
                        {
                            retVal = (terminal as LORRIVEXVendo).SendPriceListAddEntry(priceCategory, choice, price);
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Adds a card number to the vending blacklist and returns the terminal's list result.
        /// </summary>
        public ListLORRIVEXVendoResult SendBlackListAddEntry(IDeviceInformation device, UInt32 cardNumber)
        {
            ListLORRIVEXVendoResult retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXVendo)
                        {
                            retVal = (terminal as LORRIVEXVendo).SendBlackListAddEntry(cardNumber);
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Deletes a price-list entry. It takes the same category, choice and price arguments as
        /// the add command, and all three go to the terminal.
        /// </summary>
        public ListLORRIVEXVendoResult SendPriceListDeleteEntry(IDeviceInformation device, Byte priceCategory, UInt16 choice, int price)
        {
            ListLORRIVEXVendoResult retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXVendo)
                        {
                            retVal = (terminal as LORRIVEXVendo).SendPriceListDeleteEntry(priceCategory, choice, price);
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Removes a card number from the vending blacklist through the terminal.
        /// </summary>
        public ListLORRIVEXVendoResult SendBlackListDeleteEntry(IDeviceInformation device, UInt32 cardNumber)
        {
            ListLORRIVEXVendoResult retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXVendo)
                        {
                            retVal = (terminal as LORRIVEXVendo).SendBlackListDeleteEntry(cardNumber);
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Deletes every entry of the chosen list type in a single terminal call.
        /// </summary>
        public ListLORRIVEXVendoResult SendDeleteCompleteList(IDeviceInformation device, LORRIVEXVendoListType listType)
        {
            ListLORRIVEXVendoResult retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXVendo)
                        {
                            retVal = (terminal as LORRIVEXVendo).SendDeleteCompleteList(listType);
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads the status of the chosen list type; the result uses the same
        /// ListLORRIVEXVendoResult type as the list edits.
        /// </summary>
        public ListLORRIVEXVendoResult SendGetListStatus(IDeviceInformation device, LORRIVEXVendoListType listType)
        {
            ListLORRIVEXVendoResult retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXVendo)
                        {
                            retVal = (terminal as LORRIVEXVendo).SendGetListStatus(listType);
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads the vending event status from the terminal.
        /// </summary>
        public EventLORRIVEXVendoResult SendGetEventStatus(IDeviceInformation device)
        {
            EventLORRIVEXVendoResult retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXVendo)
                        {
                            retVal = (terminal as LORRIVEXVendo).SendGetEventStatus();
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads the first stored event. This section keeps no state between calls, so pairing this
        /// read with SendDeleteFirstEvent is up to the caller.
        /// </summary>
        public EventLORRIVEXVendoResult SendGetFirstEvent(IDeviceInformation device)
        {
            EventLORRIVEXVendoResult retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXVendo)
                        {
                            retVal = (terminal as LORRIVEXVendo).SendGetFirstEvent();
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Deletes the first stored event through the terminal; nothing here checks that the event
        /// was read first.
        /// </summary>
        public EventLORRIVEXVendoResult SendDeleteFirstEvent(IDeviceInformation device)
        {
            EventLORRIVEXVendoResult retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXVendo)
                        {
                            retVal = (terminal as LORRIVEXVendo).SendDeleteFirstEvent();
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads the vending terminal's general status.
        /// </summary>
        public GetStatusLORRIVEXVendoResult SendGetStatus(IDeviceInformation device)
        {
            GetStatusLORRIVEXVendoResult retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXVendo)
                        {
                            retVal = (terminal as LORRIVEXVendo).SendGetStatus();
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Passes setActive straight to the terminal's control command and returns its result.
        /// </summary>
        public ControlLORRIVEXVendoResult SendControl(IDeviceInformation device, Boolean setActive)
        {
            ControlLORRIVEXVendoResult retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXVendo)
                        {
                            retVal = (terminal as LORRIVEXVendo).SendControl(setActive);
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Asks for reader data of the given command type and returns the terminal's result object.
        /// </summary>
        public GetReaderDataLORRIVEXVendoResult SendGetReaderData(IDeviceInformation device, LORRIVEXVendoGetReaderDataType commandType)
        {
            GetReaderDataLORRIVEXVendoResult retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXVendo)
                        {
                            retVal = (terminal as LORRIVEXVendo).SendGetReaderData(commandType);
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Sends reader data stamped with the given timestamp; the DateTime is not converted here.
        /// </summary>
        public PutReaderDataLORRIVEXVendoResult SendPutReaderData(IDeviceInformation device, DateTime timestamp)
        {
            PutReaderDataLORRIVEXVendoResult retVal = null;
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    if (TryGetTerminalByDevice(device, out terminal))
                    {
                        if (terminal is LORRIVEXVendo)
                        {
                            retVal = (terminal as LORRIVEXVendo).SendPutReaderData(timestamp);
                        }
                        else
                            throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    }
                    else
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                }
                catch (Exception ex)
                {
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
            return retVal;
        }

        /// <summary>
        /// No terminal lookup and no try/catch. The call goes straight to the engine singleton, so
        /// failures are neither stored in LastCommandException nor logged here. The lock only keeps
        /// it from running at the same time as other commands on this section.
        /// </summary>
        public void SetOpenedMode(IDeviceInformation device, global::LORRIVEX.Comms.Devices.FunLine.OpenedMode openedMode)
        {
            lock (this)
            {
                AccessEngine.Instance.SetOpenedMode(device, openedMode);
            }
        }

        /// <summary>
        /// Reads the opened mode from the engine singleton under the section lock; like
        /// SetOpenedMode, it has no error recording.
        /// </summary>
        public global::LORRIVEX.Comms.Devices.FunLine.OpenedMode GetOpenedMode(IDeviceInformation device)
        {
            global::LORRIVEX.Comms.Devices.FunLine.OpenedMode retVal;
            lock (this)
            {
                retVal = AccessEngine.Instance.GetOpenedMode(device);
            }
            return retVal;
        }

        public void LorrivexVending6100GetJournal(IDeviceInformation device, byte fileId)
        {
            // None of the Vending 6100 methods use the try/catch wrapper, so their exceptions
            // reach the caller without being stored or logged here.
            lock (this)
            {
                Terminal terminal;
                // If no terminal is found, the method returns without doing anything and without
                // throwing.
                if (TryGetTerminalByDevice(device, out terminal))
                {
                    // Only a LORRIVEXVending6100 terminal is accepted. Other types get a plain
                    // Exception rather than ArgumentOutOfRangeException.
                    if (terminal is LORRIVEXVending6100)
                    {
                        (terminal as LORRIVEXVending6100).GetJournal(fileId);
                    }
                    else throw new Exception("Terminal is not Vending 6100");
                }
            }
        }

        /// <summary>
        /// Direct control for a LORRIVEXVending6100 terminal. The card number, cash value, age and
        /// text are passed to the terminal's ExecuteDirectAccessControl overload. Other types get a
        /// plain Exception, and a device that is not found is skipped without notice.
        /// </summary>
        public void ExecuteDirectVending6100Control(IDeviceInformation device, long cardNumber, decimal cashValue, byte personAge, string texts)
        {
            lock (this)
            {
                Terminal terminal;
                if (TryGetTerminalByDevice(device, out terminal))
                {
                    if (terminal is LORRIVEXVending6100)
                    {
                        (terminal as LORRIVEXVending6100).ExecuteDirectAccessControl(cardNumber, cashValue, personAge, texts);
                    }
                    else throw new Exception("Terminal is not Vending 6100");
                }
            }
        }

        /// <summary>
        /// Passes a price list with its file id, price source and list number to a
        /// LORRIVEXVending6100 terminal. Nothing is checked here, and the array goes to the
        /// terminal as given.
        /// </summary>
        public void LorrivexVending6100SetPriceList(IDeviceInformation device, byte fileId, LORRIVEXVending6100PriceSource priceDefinition, byte priceListNumber, LORRIVEXVending6100PriceListEntry[] priceList)
        {
            lock (this)
            {
                Terminal terminal;
                if (TryGetTerminalByDevice(device, out terminal))
                {
                    if (terminal is LORRIVEXVending6100)
                    {
                        (terminal as LORRIVEXVending6100).SetPriceList(fileId, priceDefinition, priceListNumber, priceList);
                    }
                    else throw new Exception("Terminal is not Vending 6100");
                }
            }
        }

        /// <summary>
        /// Runs the MDB reset in the given mode on a LORRIVEXVending6100 terminal, with the same
        /// silent return for a missing device and plain Exception for the wrong type.
        /// </summary>
        public void LorrivexVending6100ResetMDB(IDeviceInformation device, LORRIVEXVending6100ResetMode resetMode)
        {
            lock (this)
            {
                Terminal terminal;
                if (TryGetTerminalByDevice(device, out terminal))
                {
                    if (terminal is LORRIVEXVending6100)
                    {
                        (terminal as LORRIVEXVending6100).ResetMDB(resetMode);
                    }
                    else throw new Exception("Terminal is not Vending 6100");
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Runs a LORRIVEXCentral command as AppendPermissions does: the lookup and the type check
        /// throw, and every failure is recorded and rethrown.
        /// </summary>
        private T OnCentral<T>(IDeviceInformation device, Func<LORRIVEXCentral, T> command)
        {
            // The lock and try surround the command delegate as well, so the terminal call is
            // serialized and its exceptions are recorded like the checks.
            lock (this)
            {
                try
                {
                    Terminal terminal;
                    // A missing device is checked first and gives ArgumentException, which stays
                    // apart from the wrong-type case below.
                    if (!TryGetTerminalByDevice(device, out terminal))
                        throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
                    // Terminals of any other type throw ArgumentOutOfRangeException with the
                    // runtime type name in the message.
                    if (!(terminal is LORRIVEXCentral))
                        throw new ArgumentOutOfRangeException("device", "The provided device does not support the command: " + terminal.GetType().ToString());
                    // The delegate's return value becomes the method's result; the void-style
                    // callers return a dummy true.
                    return command(terminal as LORRIVEXCentral);
                }
                catch (Exception ex)
                {
                    // A failure inside the delegate also overwrites the engine-wide
                    // LastCommandException before it is rethrown.
                    AccessEngine.Instance.LastCommandException = ex;
                    ApplicationLogger.LogError("", ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Try to get an authorized terminal by a specified device information.
        /// </summary>
        /// <param name="device">The device information to use for searching the terminal.</param>
        /// <param name="terminal">The terminal object that was found. If no terminal was found, a null reference is returned.</param>
        /// <returns>True if a terminal was found</returns>
        private Boolean TryGetTerminalByDevice(IDeviceInformation device, out Terminal terminal)
        {
            terminal = null;

            // Looks the device up on the engine singleton on every call; this section caches no
            // terminals, so a device the engine stops managing fails on its next command.
            terminal = AccessEngine.Instance.GetFunlineTerminal(device);
            // The boolean result is derived only from whether the engine returned a terminal.
            return terminal != null;
        }

        /// <summary>
        /// Starts a background task that restarts a LORRIVEXTime device through its telnet console
        /// on port 23 and returns right away. The task is not returned, so no caller can wait for
        /// it or see its outcome. Each step writes a command and then reads up to the "&gt;"
        /// prompt, so the next command is sent only after the previous one has been answered.
        /// </summary>
        private void RestartTimeDevice(string remoteAddress)
        {
            // Task.Run puts the whole telnet session on the thread pool, which is why the failures
            // caught below stay inside the task.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // The using block disposes the telnet client, and so closes the session,
                    // whenever the task leaves this block, including after errors.
                    using (TelnetClient telnet = new TelnetClient(remoteAddress, 23))
                    {
                        // Login uses a fixed service account and a 5000 timeout value; if it
                        // fails, only an error is logged and the device is not restarted.
                        if (telnet.Login("service", "<TELNET_PASSWORD>", 5000))
                        {
                            // open correct folder
                            telnet.WriteLine("cd FlashFX");
                            // Reading to the prompt after each cd both waits for the device and
                            // records its reply in the debug log.
                            ApplicationLogger.LogDebug("LORRIVEXTime " + remoteAddress + ": " + telnet.TerminatedRead(">"));
                            telnet.WriteLine("cd Program Files");
                            ApplicationLogger.LogDebug("LORRIVEXTime " + remoteAddress + ": " + telnet.TerminatedRead(">"));
                            telnet.WriteLine("cd tools");
                            ApplicationLogger.LogDebug("LORRIVEXTime " + remoteAddress + ": " + telnet.TerminatedRead(">"));
                            // The restart program is started from the tools folder reached by the
                            // three cd commands above, so their order matters.
                            telnet.WriteLine("restart.exe");

                            // Marks the start of the 60-second window for the restart confirmation
                            // prompt.
                            DateTime start = DateTime.Now;
                            // Output is appended across reads, so the prompt text still matches
                            // when it arrives split over several reads.
                            string resp = string.Empty;
                            // If the prompt never appears within 60 seconds, the loop ends without
                            // sending "y" and the session is closed by the using block.
                            while ((DateTime.Now - start).TotalSeconds < 60.0)
                            {
                                resp += telnet.Read();
                                // Exact text that the restart program prints to ask for
                                // confirmation; only this match makes the code send "y".
                                if (resp.Contains("To restart the terminal press"))
                                {
                                    // Confirms the restart by answering the prompt with "y".
                                    telnet.WriteLine("y");

                                    ApplicationLogger.LogDebug("LORRIVEXTime " + remoteAddress + ": " + telnet.TerminatedRead(">"));
                                    // Keeps the session open for 60000 ms after confirming, so the
                                    // telnet client is disposed only after this minute.
                                    System.Threading.Thread.Sleep(60000);
                                    break;
                                }

                                // Pauses 500 ms between reads while waiting for the prompt, so the
                                // 60-second window means roughly 120 reads.
                                System.Threading.Thread.Sleep(500);
                            }
                        }
                        else
                            ApplicationLogger.LogError("Unable to login with telnet to the LORRIVEXTime on " + remoteAddress);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception during connect, login or the restart steps is logged with the
                    // remote address and goes no further.
                    ApplicationLogger.LogError("Unable to restart the LORRIVEXTime on " + remoteAddress, ex);
                }
            });
        }

        #endregion
    }
}

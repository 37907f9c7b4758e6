/*
 * Keeps one shared engine that tracks every managed device and every loaded adapter. The
 * Create*Device methods only build descriptors. AddManagedDevice stamps a descriptor with its
 * adapter and id, then tries the per-family terminal factories in a fixed order and stores the
 * first terminal built in that family's dictionary. The factories attach the terminal's events to
 * extension objects, which forward them to adapters. The commands sections find terminals again
 * through the Get*Terminal lookups, and RemoveManagedDevice, TerminateAll and Dispose detach and
 * stop them. Most public methods lock on the engine and record failures in
 * LastAccessEngineException instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.AccessEngine.Data.SpecificInterfaces;
using LORRIVEX.Comms.Serial;
using LORRIVEX.Comms.Devices.FunLine;
using LORRIVEX.Comms.Devices.NetWriter;
using LORRIVEX.Comms.Devices.CardReader;
using Version = System.Version;
using LORRIVEX.Comms.TCPIP;
using LORRIVEX.Comms.Devices.GATIO055;
using LORRIVEX.Utils;
using LORRIVEX.Logging;
using LORRIVEX.Comms.AccessEngine.Mobile;
using LORRIVEX.Comms.AccessEngine.Mobile.Server;

namespace LORRIVEX.Comms.AccessEngine
{
	public class AccessEngine : IAccessEngine, IDisposable
	{
		#region Private members

		/// <summary>
		/// The single engine, created on the first read of Instance. The constructor is private, so
		/// no other instance is built.
		/// </summary>
		private static AccessEngine _instance = null;
		/// <summary>
		/// Each extension serves every terminal of its family. Its handlers tell devices apart only
		/// through the event sender, which GetDeviceFromTerminal maps back to a descriptor.
		/// </summary>
		private AccessEngineFunlineExtension _funlineExtension = null;
		private AccessEngineAccessExtension _accessExtension = null;
		private AccessEngineCardReaderExtension _cardReaderExtension = null;
		private AccessEngineNetWriterExtension _netWriterExtension = null;

        /// <summary>
        /// Maps each registered descriptor to its live terminal. AddManagedDevice stops at the
        /// first factory that builds a terminal, so a descriptor is stored in at most one of these
        /// dictionaries.
        /// </summary>
        private Dictionary<IDeviceInformation, Terminal> _funlineDevices;
        private Dictionary<IDeviceInformation, LORRIVEX.Comms.Devices.Access.Terminal> _accessDevices;
        private Dictionary<IDeviceInformation, ICardReader> _cardReaderDevices;
        private Dictionary<IDeviceInformation, INetWriter> _netWriterDevices;
        private Dictionary<IDeviceInformation, GATIO055Controller> _lorrivexIo055Devices;
        private Dictionary<IDeviceInformation, MobileTerminal> _mobileDevices;

	    /// <summary>
	    /// Guards Dispose(bool) so TerminateAll runs at most once.
	    /// </summary>
	    private bool _disposed;

	    /// <summary>
	    /// Given as OpenTimeout to each funline TCP_Client, and through ConnectionTimeoutInterval
	    /// to the net writer and GATIO055 constructors. Only terminals created after a change pick
	    /// up the new value.
	    /// </summary>
	    private int _connectionTimeoutInterval = 5000;

		private Version _currentVersion = null;
		protected Version CurrentVersion
		{
			get
			{
				if (_currentVersion == null)
				{
					try
					{
						_currentVersion = typeof(IAccessEngineAdapter).Assembly.GetName().Version;
					}
					catch
					{
						_currentVersion = new Version(0, 0, 0, 0);
					}
				}

				return _currentVersion;
			}
		}

		/// <summary>
		/// Maps a requested full assembly name to the assembly the resolver loaded for it, so later
		/// resolve events for that name skip the directory scan. Only successful loads are stored.
		/// </summary>
		Dictionary<string, Assembly> _assemblyCache = new Dictionary<string, Assembly>();
		#endregion Private members

		#region Public Properties
		/// <summary>
		/// Gets or sets the connection timeout interval.
		/// </summary>
		/// <value>
		/// The connection timeout interval.
		/// </value>
		public uint ConnectionTimeoutInterval
		{
			// Both accessors cast without a check. Under C#'s default unchecked context, setting
			// 3000000000 stores a negative int in the field, which is what funline terminals
			// receive as OpenTimeout; the getter still reads back 3000000000.
			get { return (uint)_connectionTimeoutInterval; }
			set { _connectionTimeoutInterval = (int)value; }
		}

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>
		/// The instance.
		/// </value>
        public static AccessEngine Instance
		{
			get
			{
				if (_instance == null)
				{
                    // Lazy creation: the constructor runs here on first access, so extensions,
                    // dictionaries and sections all exist before any caller can use the engine.
                    _instance = new AccessEngine();
				}

				return AccessEngine._instance;
			}
		}

	    /// <summary>
	    /// The Guid key is created when an adapter is registered. Devices keep it in
	    /// CreatedByAdapter, and every notification filter compares against it.
	    /// </summary>
	    public Dictionary<Guid, IAccessEngineAdapter> Adapters { get; private set; }

		/// <summary>
		/// Gets the managed devices.
		/// </summary>
		/// <value>
		/// The managed devices.
		/// </value>
		public IEnumerable<IDeviceInformation> ManagedDevices
		{
			get
			{
			    // Monitor locks are re-entrant, so GetDeviceInformationByUniqueId and
			    // AddManagedDevice can read this property while already holding the engine lock.
			    lock (this)
			    {
			        // Union yields each distinct descriptor once. The list is built inside the lock,
			        // so later changes to the dictionaries do not reach the result.
			        return _funlineDevices.Keys.Union(_accessDevices.Keys).Union(_cardReaderDevices.Keys).Union(_netWriterDevices.Keys)
			            .Union(_lorrivexIo055Devices.Keys).Union(_mobileDevices.Keys).ToList();
			    }
			}
		}

		/// <summary>
		/// Gets the card writer commands section.
		/// </summary>
		/// <value>
		/// The card writer commands section.
		/// </value>
        public ICardReaderCommandsSection CardReaderCommandsSection { get; private set; }
		
		/// <summary>
		/// Gets the stx commands section.
		/// </summary>
		/// <value>
		/// The stx commands section.
		/// </value>
        public IAccessCommandsSection AccessCommandsSection { get; private set; }
		
		/// <summary>
		/// Gets the funline commands section.
		/// </summary>
		/// <value>
		/// The funline commands section.
		/// </value>
        public IFunlineCommandsSection FunlineCommandsSection { get; private set; }

        public IMobileCommandsSection MobileCommandsSection { get; private set; }

        public INetWriterCommandsSection NetWriterCommandsSection { get; private set; }

	    /// <summary>
		/// GATIO055 commands section.
		/// </summary>
		/// <value>
		/// The section.
		/// </value>
		public IGATIO055CommandsSection GATIO055CommandsSection { get; private set; }

		public IConfigurationCommandsSection ConfigurationCommandsSection { get; private set; }

		/// <summary>
		/// Gets the last event exception.
		/// </summary>
		/// <value>
		/// The last event exception.
		/// </value>
		public Exception LastEventException { get; internal set; }
		/// <summary>
		/// Set by the commands sections just before they rethrow. LastAccessEngineException is set
		/// by the engine methods that swallow their errors. Each property keeps only the latest
		/// exception.
		/// </summary>
		public Exception LastCommandException { get; internal set; }
        public Exception LastAccessEngineException { get; internal set; }
		#endregion Public Properties
        #region Constructors
		/// <summary>
		/// ConfigurationCommandsSection receives the engine directly. The shown sections reach it
		/// through Instance only when their methods run, by which time _instance has been assigned.
		/// </summary>
		private AccessEngine()
		{
			_funlineExtension = new AccessEngineFunlineExtension();
			_accessExtension = new AccessEngineAccessExtension();
			_cardReaderExtension = new AccessEngineCardReaderExtension();
			_netWriterExtension = new AccessEngineNetWriterExtension();
            _funlineDevices = new Dictionary<IDeviceInformation, Terminal>();
            _accessDevices = new Dictionary<IDeviceInformation, LORRIVEX.Comms.Devices.Access.Terminal>();
            _cardReaderDevices = new Dictionary<IDeviceInformation, ICardReader>();
            _netWriterDevices = new Dictionary<IDeviceInformation, INetWriter>();
            _lorrivexIo055Devices = new Dictionary<IDeviceInformation, GATIO055Controller>();
			_mobileDevices = new Dictionary<IDeviceInformation, MobileTerminal>();

            CardReaderCommandsSection = new CardReaderCommandsSection();
			AccessCommandsSection = new AccessCommandsSection();
			FunlineCommandsSection = new FunlineCommandsSection();
			MobileCommandsSection = new LORRIVEX.Comms.AccessEngine.Mobile.MobileCommandsSection();
			NetWriterCommandsSection = new NetWriterCommandsSection();
			GATIO055CommandsSection = new LORRIVEX.Comms.AccessEngine.NetLock.GATIO055CommandsSection();
			ConfigurationCommandsSection = new LORRIVEX.Comms.AccessEngine.Configuration.ConfigurationCommandsSection(this);

			// Stays empty until InitializeAdapter or InitializeAdapters registers an adapter.
			// Until then no event reaches any adapter.
			Adapters = new Dictionary<Guid, IAccessEngineAdapter>();
		}
		#endregion Constructors

		#region FunLine terminal

		/// <summary>
		/// Builds a funline descriptor but does not register it. The caller passes it to
		/// AddManagedDevice, which replaces the random UniqueId set here. Any error is logged and
		/// recorded, and null is returned.
		/// </summary>
		public IDeviceInformation CreateFunlineDevice(ManagedDeviceType deviceType,
			string ownerClientName, string remoteLocation, int tcpPort = 8000, byte address = 0xFF, bool isOnline = true)
		{
			DeviceInformation result = null;
			lock (this)
			{
				try
				{
					result = new DeviceInformation();
					result.DeviceType = deviceType;
					result.FunlinePropertiesSection = new FunlinePropertiesSection(result);
					result.UniqueId = Guid.NewGuid().ToString();
					result.OwnerClientName = ownerClientName;

					// The extension is created first and then filled through casts, because the
					// descriptor's property has the interface type.
					result.FunlineDeviceExtension = new DeviceInformationFunline();
					(result.FunlineDeviceExtension as DeviceInformationFunline).RemoteLocation = remoteLocation;
					(result.FunlineDeviceExtension as DeviceInformationFunline).TcpPort = tcpPort;
					(result.FunlineDeviceExtension as DeviceInformationFunline).Address = address;
					(result.FunlineDeviceExtension as DeviceInformationFunline).IsOnline = isOnline;


					ApplicationLogger.LogJournal("journal", string.Format("Funline device of type {0} created", deviceType));
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					this.LastAccessEngineException = ex;
				}
			}

			return result;
		}

        /// <summary>
        /// Lookup order: an exact key match; then the first entry whose key has the same UniqueId,
        /// which matches a different descriptor object carrying the same id; and for a null device,
        /// the first terminal in dictionary order. For example, with one funline terminal
        /// registered, a null device returns it. No match returns null, and errors are logged but
        /// not recorded.
        /// </summary>
        internal Terminal GetFunlineTerminal(IDeviceInformation device)
        {
            Terminal result = null;
			lock (this)
			{
				try
				{
					if (device != null)
					{
						if (_funlineDevices != null)
						{
							if (_funlineDevices.ContainsKey(device))
							{
								result = _funlineDevices[device];
							}
                            else if (_funlineDevices.Count(x => x.Key.UniqueId == device.UniqueId) > 0)
                            {
                                result = _funlineDevices.Where(x => x.Key.UniqueId == device.UniqueId).First().Value;
                            }
						}
					}
					else
					{
						if (_funlineDevices != null)
						{
							if (_funlineDevices.Count > 0)
							{
                                // With several funline terminals, which one a null device returns
                                // depends only on dictionary enumeration order.
                                result = _funlineDevices.First().Value;
							}
						}
					}
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
				}
			}

			return result;
        }

		/// <summary>
		/// Returns null when the descriptor has no funline extension or its DeviceType is not a
		/// funline type. AddManagedDevice relies on that null to fall through to the next family.
		/// The caller holds the lock while the result is stored.
		/// </summary>
		private Terminal CreateFunlineTerminal(IDeviceInformation device)
		{
			Terminal result = null;
			lock (this)
			{
				try
				{
					if (device.FunlineDeviceExtension != null)
					{
						// The TCP client is created before the type switch, from the extension's
						// remote location and port.
						var tcpClient = new TCP_Client(device.FunlineDeviceExtension.RemoteLocation, device.FunlineDeviceExtension.TcpPort);
						tcpClient.OpenTimeout = _connectionTimeoutInterval;

						// Each case attaches that model's own events. TerminateFunlineTerminal
						// detaches the same lists, so the two must change together.
						switch (device.DeviceType)
						{
							case ManagedDeviceType.LORRIVEXAccess:
								{
									result = new LORRIVEX.Comms.Devices.FunLine.LORRIVEXAccess(tcpClient,
										device.FunlineDeviceExtension.Address, device.FunlineDeviceExtension.IsOnline);
									(result as LORRIVEXAccess).ActionStarted += _funlineExtension.LORRIVEXAccess_ActionStarted;
									(result as LORRIVEXAccess).ButtonPressed += _funlineExtension.LORRIVEXAccess_ButtonPressed;
									(result as LORRIVEXAccess).CardIdentificationRequested += _funlineExtension.LORRIVEXAccess_CardIdentificationRequested;
									(result as LORRIVEXAccess).DirectAccessControlExecuted += _funlineExtension.LORRIVEXAccess_DirectAccessControlExecuted;
								}
								break;
							case ManagedDeviceType.LORRIVEXCash:
								{
									result = new LORRIVEX.Comms.Devices.FunLine.LORRIVEXCash(tcpClient,
										device.FunlineDeviceExtension.Address, device.FunlineDeviceExtension.IsOnline);
									(result as LORRIVEXCash).CardIdentificationRequested += _funlineExtension.LORRIVEXCash_CardIdentificationRequested;
									(result as LORRIVEXCash).CashCollected += _funlineExtension.LORRIVEXCash_CashCollected;
									(result as LORRIVEXCash).CashInserted += _funlineExtension.LORRIVEXCash_CashInserted;
								}
								break;
							case ManagedDeviceType.LORRIVEXCentral:
								{
									result = new LORRIVEX.Comms.Devices.FunLine.LORRIVEXCentral(tcpClient,
										device.FunlineDeviceExtension.Address, device.FunlineDeviceExtension.IsOnline);
									(result as LORRIVEXCentral).ActionStarted += _funlineExtension.LORRIVEXCentral_ActionStarted;
									(result as LORRIVEXCentral).ButtonPressed += _funlineExtension.LORRIVEXCentral_ButtonPressed;
									(result as LORRIVEXCentral).CardIdentificationRequested += _funlineExtension.LORRIVEXCentral_CardIdentificationRequested;
									(result as LORRIVEXCentral).DirectAccessControlExecuted += _funlineExtension.LORRIVEXCentral_DirectAccessControlExecuted;
								}
								break;
							case ManagedDeviceType.LORRIVEXInfo:
								{
									result = new LORRIVEX.Comms.Devices.FunLine.LORRIVEXInfo(tcpClient,
										device.FunlineDeviceExtension.Address, device.FunlineDeviceExtension.IsOnline);
									(result as LORRIVEXInfo).CardIdentificationRequested += _funlineExtension.LORRIVEXInfo_CardIdentificationRequested;
								}
								break;
							case ManagedDeviceType.LORRIVEXReturn:
								{
									result = new LORRIVEXReturn(tcpClient,
										device.FunlineDeviceExtension.Address, device.FunlineDeviceExtension.IsOnline);
									(result as LORRIVEXReturn).ActionStarted += _funlineExtension.LORRIVEXReturn_ActionStarted;
									(result as LORRIVEXReturn).AlarmFired += _funlineExtension.LORRIVEXReturn_AlarmFired;
									(result as LORRIVEXReturn).CardIdentificationRequested += _funlineExtension.LORRIVEXReturn_CardIdentificationRequested;
								}
								break;
							case ManagedDeviceType.LORRIVEXTime:
								{
									result = new LORRIVEXTime(tcpClient,
										device.FunlineDeviceExtension.Address, device.FunlineDeviceExtension.IsOnline);
									(result as LORRIVEXTime).ActionStarted += _funlineExtension.LORRIVEXTime_ActionStarted;
									(result as LORRIVEXTime).CardIdentificationRequested += _funlineExtension.LORRIVEXTime_CardIdentificationRequested;
								}
								break;
							case ManagedDeviceType.LORRIVEXVending6100Galdaza:
								{
									result = new LORRIVEX.Comms.Devices.FunLine.LORRIVEXVending6100Galdaza(tcpClient,
										device.FunlineDeviceExtension.Address, device.FunlineDeviceExtension.IsOnline);
									(result as LORRIVEXVending6100Galdaza).ActionStarted += _funlineExtension.LORRIVEXVending6100Galdaza_ActionStarted;
									(result as LORRIVEXVending6100Galdaza).CardIdentificationRequested += _funlineExtension.LORRIVEXVending6100Galdaza_CardIdentificationRequested;
								}
								break;
							case ManagedDeviceType.LORRIVEXVendo:
								{
									result = new LORRIVEX.Comms.Devices.FunLine.LORRIVEXVendo(tcpClient,
										device.FunlineDeviceExtension.Address, device.FunlineDeviceExtension.IsOnline);
									(result as LORRIVEXVendo).CardIdentificationRequested += _funlineExtension.LORRIVEXVendo_CardIdentificationRequested;
									(result as LORRIVEXVendo).EventInfoExtendedRequested += _funlineExtension.LORRIVEXVendo_EventInfoExtendedRequested;
									(result as LORRIVEXVendo).EventInfoRequested += _funlineExtension.LORRIVEXVendo_EventInfoRequested;
									(result as LORRIVEXVendo).GetInfoRequested += _funlineExtension.LORRIVEXVendo_GetInfoRequested;
									(result as LORRIVEXVendo).ReaderInfoRequested += _funlineExtension.LORRIVEXVendo_ReaderInfoRequested;
									(result as LORRIVEXVendo).ReaderStatusRequested += _funlineExtension.LORRIVEXVendo_ReaderStatusRequested;
								}
								break;
							case ManagedDeviceType.LORRIVEXVending6100:
								{
									result = new LORRIVEXVending6100(tcpClient,
										device.FunlineDeviceExtension.Address, device.FunlineDeviceExtension.IsOnline);
									(result as LORRIVEXVending6100).CardIdentificationRequested += _funlineExtension.LORRIVEXVending6100_CardIdentificationRequested;
									(result as LORRIVEXVending6100).ProductVending += _funlineExtension.LORRIVEXVending6100_ProductVending;
									(result as LORRIVEXVending6100).EndOfVend += _funlineExtension.LORRIVEXVending6100_EndOfVend;
									(result as LORRIVEXVending6100).Revalue += _funlineExtension.LORRIVEXVending6100_Revalue;
									(result as LORRIVEXVending6100).CashSale += _funlineExtension.LORRIVEXVending6100_CashSale;
									(result as LORRIVEXVending6100).DirectAccessControlExecuted += _funlineExtension.LORRIVEXVending6100_DirectAccessControlExecuted;
									(result as LORRIVEXVending6100).DataReceived += _funlineExtension.AccessEngine_DataReceived;
								}
								break;
						}


						// Events shared by every funline model. Copying UniqueId lets
						// GetDeviceFromTerminal map a sender back to its descriptor.
						if (result != null)
						{
							result.UniqueId = device.UniqueId;
							result.ActionCancelled += _funlineExtension.ActionCancelled;
							result.CommunicationDebug += _funlineExtension.CommunicationDebug;
							result.ConnectionClosed += _funlineExtension.ConnectionClosed;
							result.ConnectionLost += _funlineExtension.ConnectionLost;
							result.ConnectionRecovered += _funlineExtension.ConnectionRecovered;
                            result.BookingsAvailableNotification += _funlineExtension.BookingsAvailable;
						}
					}
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					this.LastAccessEngineException = ex;
				}
			}

			return result;
		}

		/// <summary>
		/// Detaches the shared handlers, then the handlers of the matching model, and then stops
		/// the terminal. Because the handlers are removed before Stop, any event the terminal
		/// raises while stopping is not forwarded to adapters.
		/// </summary>
		private void TerminateFunlineTerminal(Terminal terminal)
		{
			lock (this)
			{
				try
				{
					if (terminal != null)
					{
						terminal.ActionCancelled -= _funlineExtension.ActionCancelled;
						terminal.CommunicationDebug -= _funlineExtension.CommunicationDebug;
						terminal.ConnectionClosed -= _funlineExtension.ConnectionClosed;
						terminal.ConnectionLost -= _funlineExtension.ConnectionLost;
						terminal.ConnectionRecovered -= _funlineExtension.ConnectionRecovered;
                        terminal.BookingsAvailableNotification -= _funlineExtension.BookingsAvailable;

						if (terminal is LORRIVEX.Comms.Devices.FunLine.LORRIVEXAccess)
						{
							(terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXAccess).ActionStarted -= _funlineExtension.LORRIVEXAccess_ActionStarted;
							(terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXAccess).ButtonPressed -= _funlineExtension.LORRIVEXAccess_ButtonPressed;
							(terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXAccess).CardIdentificationRequested -= _funlineExtension.LORRIVEXAccess_CardIdentificationRequested;
							(terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXAccess).DirectAccessControlExecuted -= _funlineExtension.LORRIVEXAccess_DirectAccessControlExecuted;
						}
						else if (terminal is LORRIVEX.Comms.Devices.FunLine.LORRIVEXCash)
						{
							(terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXCash).CardIdentificationRequested -= _funlineExtension.LORRIVEXCash_CardIdentificationRequested;
							(terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXCash).CashCollected -= _funlineExtension.LORRIVEXCash_CashCollected;
							(terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXCash).CashInserted -= _funlineExtension.LORRIVEXCash_CashInserted;
						}
						else if (terminal is LORRIVEX.Comms.Devices.FunLine.LORRIVEXCentral)
						{
							(terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXCentral).ActionStarted -= _funlineExtension.LORRIVEXCentral_ActionStarted;
							(terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXCentral).ButtonPressed -= _funlineExtension.LORRIVEXCentral_ButtonPressed;
							(terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXCentral).CardIdentificationRequested -= _funlineExtension.LORRIVEXCentral_CardIdentificationRequested;
							(terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXCentral).DirectAccessControlExecuted -= _funlineExtension.LORRIVEXCentral_DirectAccessControlExecuted;
						}
						else if (terminal is LORRIVEX.Comms.Devices.FunLine.LORRIVEXInfo)
						{
							(terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXInfo).CardIdentificationRequested -= _funlineExtension.LORRIVEXInfo_CardIdentificationRequested;
						}
						else if (terminal is LORRIVEX.Comms.Devices.FunLine.LORRIVEXReturn)
						{
							(terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXReturn).ActionStarted -= _funlineExtension.LORRIVEXReturn_ActionStarted;
							(terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXReturn).AlarmFired -= _funlineExtension.LORRIVEXReturn_AlarmFired;
							(terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXReturn).CardIdentificationRequested -= _funlineExtension.LORRIVEXReturn_CardIdentificationRequested;
						}
						else if (terminal is LORRIVEX.Comms.Devices.FunLine.LORRIVEXTime)
						{
							(terminal as LORRIVEXTime).ActionStarted -= _funlineExtension.LORRIVEXTime_ActionStarted;
							(terminal as LORRIVEXTime).CardIdentificationRequested -= _funlineExtension.LORRIVEXTime_CardIdentificationRequested;
						}
						else if (terminal is LORRIVEX.Comms.Devices.FunLine.LORRIVEXVending6100Galdaza)
						{
							(terminal as LORRIVEXVending6100Galdaza).ActionStarted -= _funlineExtension.LORRIVEXVending6100Galdaza_ActionStarted;
							(terminal as LORRIVEXVending6100Galdaza).CardIdentificationRequested -= _funlineExtension.LORRIVEXVending6100Galdaza_CardIdentificationRequested;
						}
						else if (terminal is LORRIVEX.Comms.Devices.FunLine.LORRIVEXVendo)
						{
							(terminal as LORRIVEXVendo).CardIdentificationRequested -= _funlineExtension.LORRIVEXVendo_CardIdentificationRequested;
							(terminal as LORRIVEXVendo).EventInfoExtendedRequested -= _funlineExtension.LORRIVEXVendo_EventInfoExtendedRequested;
							(terminal as LORRIVEXVendo).EventInfoRequested -= _funlineExtension.LORRIVEXVendo_EventInfoRequested;
							(terminal as LORRIVEXVendo).GetInfoRequested -= _funlineExtension.LORRIVEXVendo_GetInfoRequested;
							(terminal as LORRIVEXVendo).ReaderInfoRequested -= _funlineExtension.LORRIVEXVendo_ReaderInfoRequested;
							(terminal as LORRIVEXVendo).ReaderStatusRequested -= _funlineExtension.LORRIVEXVendo_ReaderStatusRequested;
						}
						else if (terminal is LORRIVEX.Comms.Devices.FunLine.LORRIVEXVending6100)
						{
							(terminal as LORRIVEXVending6100).CardIdentificationRequested -= _funlineExtension.LORRIVEXVending6100_CardIdentificationRequested;
							(terminal as LORRIVEXVending6100).ProductVending -= _funlineExtension.LORRIVEXVending6100_ProductVending;
							(terminal as LORRIVEXVending6100).EndOfVend -= _funlineExtension.LORRIVEXVending6100_EndOfVend;
							(terminal as LORRIVEXVending6100).Revalue -= _funlineExtension.LORRIVEXVending6100_Revalue;
							(terminal as LORRIVEXVending6100).CashSale -= _funlineExtension.LORRIVEXVending6100_CashSale;
							(terminal as LORRIVEXVending6100).DirectAccessControlExecuted -= _funlineExtension.LORRIVEXVending6100_DirectAccessControlExecuted;
							(terminal as LORRIVEXVending6100).DataReceived -= _funlineExtension.AccessEngine_DataReceived;
						}

						// Stop runs only after every handler has been removed. An exception here
						// is logged and recorded, and the caller still removes the dictionary
						// entry.
						terminal.Stop();

						terminal = null;
					}
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					this.LastAccessEngineException = ex;
				}
			}
		}

		#endregion FunLine terminal

		#region Access terminal

		/// <summary>
		/// Resolves remoteLocation to an IPv4 address before building anything. If resolution
		/// throws, no descriptor is made, null is returned and the error is recorded. The default
		/// port is 8226 and the default address is 255.
		/// </summary>
		public IDeviceInformation CreateAccessDevice(ManagedDeviceType deviceType, string ownerClientName, string remoteLocation,
			int tcpPort = 8226, byte address = 255, bool useFIUIdentification = false)
		{
			DeviceInformation result = null;
			lock (this)
			{
				try
				{
					var ipAddress = DNSResolver.GetHostEntryIP4(remoteLocation);

					result = new DeviceInformation();
					result.DeviceType = deviceType;
					result.AccessPropertiesSection = new AccessPropertiesSection(result);
					result.UniqueId = Guid.NewGuid().ToString();
					result.OwnerClientName = ownerClientName;

					result.AccessDeviceExtension = new DeviceInformationAccess();
					(result.AccessDeviceExtension as DeviceInformationAccess).IpAddress = ipAddress;
					(result.AccessDeviceExtension as DeviceInformationAccess).TcpPort = tcpPort;
					(result.AccessDeviceExtension as DeviceInformationAccess).Address = address;
					(result.AccessDeviceExtension as DeviceInformationAccess).UseFIUIdentification = useFIUIdentification;
					ApplicationLogger.LogJournal("journal", string.Format("Access device of type {0} created", deviceType));
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					this.LastAccessEngineException = ex;
				}
			}

			return result;
		}

        /// <summary>
        /// Same lookup order as GetFunlineTerminal, including the first-terminal fallback for a
        /// null device. This method takes no engine lock itself. The commands sections call it
        /// under their own locks.
        /// </summary>
        internal LORRIVEX.Comms.Devices.Access.Terminal GetAccessTerminal(IDeviceInformation device)
        {
            LORRIVEX.Comms.Devices.Access.Terminal result = null;
            try
            {
                if (device != null)
                {
                    if (_accessDevices != null)
                    {
                        if (_accessDevices.ContainsKey(device))
                        {
                            result = _accessDevices[device];
                        }
                        else if (_accessDevices.Count(x => x.Key.UniqueId == device.UniqueId) > 0)
                        {
                            result = _accessDevices.Where(x => x.Key.UniqueId == device.UniqueId).First().Value;
                        }
                    }
                }
                else
                {
                    if (_accessDevices != null)
                    {
                        if (_accessDevices.Count > 0)
                        {
                            result = _accessDevices.First().Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
            }

            return result;
        }

		/// <summary>
		/// Only GATSTX70 is built. Both TerminalName and TerminalIdentification carry the
		/// descriptor's UniqueId. Any other type returns null, so AddManagedDevice moves on to the
		/// card reader factory.
		/// </summary>
		private LORRIVEX.Comms.Devices.Access.Terminal CreateAccessTerminal(IDeviceInformation device)
		{
			LORRIVEX.Comms.Devices.Access.Terminal result = null;
			try
			{
				if (device.AccessDeviceExtension != null)
				{
					switch (device.DeviceType)
					{
						case ManagedDeviceType.GATSTX70:
							{
								result = new LORRIVEX.Comms.Devices.Access.GATSTX70(new LORRIVEX.Comms.Devices.Access.TerminalDefinition
								{
									TerminalDeviceType = LORRIVEX.Comms.Devices.Access.TerminalDeviceTypes.STX,
									TerminalIPAddress = device.AccessDeviceExtension.IpAddress,
									TerminalPort = device.AccessDeviceExtension.TcpPort,
									TerminalAddress = device.AccessDeviceExtension.Address,
									UseFIUIdentification = device.AccessDeviceExtension.UseFIUIdentification,
									TerminalName = device.UniqueId,
									TerminalIdentification = device.UniqueId
								});
								(result as LORRIVEX.Comms.Devices.Access.GATSTX70).BalancesRequest += _accessExtension.GATSTX70_BalancesRequest;
								(result as LORRIVEX.Comms.Devices.Access.GATSTX70).Booking += _accessExtension.GATSTX70_Booking;
								(result as LORRIVEX.Comms.Devices.Access.GATSTX70).BookingRequest += _accessExtension.GATSTX70_BookingRequest;
								(result as LORRIVEX.Comms.Devices.Access.GATSTX70).FingerprintEnrollment += _accessExtension.GATSTX70_FingerprintEnrollment;
								(result as LORRIVEX.Comms.Devices.Access.GATSTX70).FingerprintRequest += _accessExtension.GATSTX70_FingerprintRequest;
								(result as LORRIVEX.Comms.Devices.Access.GATSTX70).VerifyInfo += _accessExtension.GATSTX70_VerifyInfo;
							}
							break;
					}

					// Shared access events. These five, plus the GATSTX70 ones, must match the
					// list that TerminateAccessTerminal detaches.
					if (result != null)
					{
						result.UniqueId = device.UniqueId;
						result.CommunicationDebug += _accessExtension.CommunicationDebug;
						result.ConnectionClosed += _accessExtension.ConnectionClosed;
						result.DeviceInformationReceived += _accessExtension.DeviceInformationReceived;
						result.TerminalConnectionLost += _accessExtension.TerminalConnectionLost;
						result.TerminalConnectionReopened += _accessExtension.TerminalConnectionReopened;
					}
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogError("", ex);
				this.LastAccessEngineException = ex;
			}

			return result;
		}

		/// <summary>
		/// Mirrors CreateAccessTerminal in reverse: it detaches the shared and GATSTX70 handlers,
		/// then calls Stop. Errors are logged and recorded, not thrown.
		/// </summary>
		private void TerminateAccessTerminal(LORRIVEX.Comms.Devices.Access.Terminal terminal)
		{
			try
			{
				if (terminal != null)
				{
					terminal.CommunicationDebug -= _accessExtension.CommunicationDebug;
					terminal.ConnectionClosed -= _accessExtension.ConnectionClosed;
					terminal.DeviceInformationReceived -= _accessExtension.DeviceInformationReceived;
					terminal.TerminalConnectionLost -= _accessExtension.TerminalConnectionLost;
					terminal.TerminalConnectionReopened -= _accessExtension.TerminalConnectionReopened;
					if (terminal is LORRIVEX.Comms.Devices.Access.GATSTX70)
					{
						(terminal as LORRIVEX.Comms.Devices.Access.GATSTX70).BalancesRequest -= _accessExtension.GATSTX70_BalancesRequest;
						(terminal as LORRIVEX.Comms.Devices.Access.GATSTX70).Booking -= _accessExtension.GATSTX70_Booking;
						(terminal as LORRIVEX.Comms.Devices.Access.GATSTX70).BookingRequest -= _accessExtension.GATSTX70_BookingRequest;
						(terminal as LORRIVEX.Comms.Devices.Access.GATSTX70).FingerprintEnrollment -= _accessExtension.GATSTX70_FingerprintEnrollment;
						(terminal as LORRIVEX.Comms.Devices.Access.GATSTX70).FingerprintRequest -= _accessExtension.GATSTX70_FingerprintRequest;
						(terminal as LORRIVEX.Comms.Devices.Access.GATSTX70).VerifyInfo -= _accessExtension.GATSTX70_VerifyInfo;
					}

					terminal.Stop();

					terminal = null;
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogError("", ex);
				this.LastAccessEngineException = ex;
			}
		}

		#endregion Access terminal

		#region Card writer

		/// <summary>
		/// Builds a serial or USB writer descriptor with an empty remote location and port 0. The
		/// default ComPort of 0 makes most models open by serial number in
		/// CreateCardReaderTerminal. The default locker segment block is 4.
		/// </summary>
		public IDeviceInformation CreateCardReaderDevice(ManagedDeviceType deviceType, string ownerClientName,
			byte comPort = 0, string serialNumber = "", bool autoScan = false, string masterKey = "", byte lockerSegmentBlock = 4)
		{
			DeviceInformation result = null;
			lock (this)
			{
				try
				{
					result = new DeviceInformation();
					result.DeviceType = deviceType;
					result.CardReaderPropertiesSection = new CardReaderPropertiesSection(result);
					result.UniqueId = Guid.NewGuid().ToString();
					result.OwnerClientName = ownerClientName;

					result.CardReaderDeviceExtension = new DeviceInformationCardReader();
					(result.CardReaderDeviceExtension as DeviceInformationCardReader).AutoScan = autoScan;
					(result.CardReaderDeviceExtension as DeviceInformationCardReader).ComPort = comPort;
					(result.CardReaderDeviceExtension as DeviceInformationCardReader).SerialNumber = serialNumber;
					(result.CardReaderDeviceExtension as DeviceInformationCardReader).MasterKey = masterKey;
					(result.CardReaderDeviceExtension as DeviceInformationCardReader).LockerSegmentBlock = lockerSegmentBlock;
					(result.CardReaderDeviceExtension as DeviceInformationCardReader).RemoteLocation = "";
					(result.CardReaderDeviceExtension as DeviceInformationCardReader).RemotePort = 0;
					ApplicationLogger.LogJournal("journal", string.Format("Card reader device of type {0} created", deviceType));
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					this.LastAccessEngineException = ex;
				}
			}

			return result;
		}
        /// <summary>
        /// Same lookup order as GetAccessTerminal. A null device yields the first registered card
        /// reader.
        /// </summary>
        internal ICardReader GetCardReaderTerminal(IDeviceInformation device)
        {
			ICardReader result = null;
			try
			{
				if (device != null)
				{
					if (_cardReaderDevices != null)
					{
						if (_cardReaderDevices.ContainsKey(device))
						{
							result = _cardReaderDevices[device];
						}
						else if (_cardReaderDevices.Count(x => x.Key.UniqueId == device.UniqueId) > 0)
						{
							result = _cardReaderDevices.Where(x => x.Key.UniqueId == device.UniqueId).First().Value;
						}
					}
				}
				else
				{
					if (_cardReaderDevices != null)
					{
						if (_cardReaderDevices.Count > 0)
						{
							result = _cardReaderDevices.First().Value;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogError("", ex);
			}

			return result;
        }

        /// <summary>
        /// Same lookup order as the other Get*Terminal methods. No null check on the dictionary is
        /// needed, because the constructor always creates it.
        /// </summary>
        internal INetWriter GetNetWriterTerminal(IDeviceInformation device)
        {
            INetWriter result = null;
            try
            {
                if (device != null)
                {
                    if (_netWriterDevices.ContainsKey(device))
                    {
                        result = _netWriterDevices[device];
                    }
                    else if (_netWriterDevices.Count(x => x.Key.UniqueId == device.UniqueId) > 0)
                    {
                        result = _netWriterDevices.Where(x => x.Key.UniqueId == device.UniqueId).First().Value;
                    }
                }
                else
                {
                    if (_netWriterDevices.Count > 0)
                    {
                        result = _netWriterDevices.First().Value;
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
            }

            return result;
        }

        /// <summary>
        /// Same lookup order. A null device returns the first registered GATIO055 controller, if
        /// there is one.
        /// </summary>
        internal GATIO055Controller GetGATIO055Controller(IDeviceInformation device)
        {
            GATIO055Controller result = null;
            try
            {
                if (device != null)
                {
                    if (_lorrivexIo055Devices.ContainsKey(device))
                    {
                        result = _lorrivexIo055Devices[device];
                    }
                    else if (_lorrivexIo055Devices.Count(x => x.Key.UniqueId == device.UniqueId) > 0)
                    {
                        result = _lorrivexIo055Devices.Where(x => x.Key.UniqueId == device.UniqueId).First().Value;
                    }
                }
                else
                {
                    if (_lorrivexIo055Devices.Count > 0)
                    {
                        result = _lorrivexIo055Devices.First().Value;
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
            }

            return result;
        }

		/// <summary>
		/// Only ExternalwriterLORRIVEX is built. The password and read/write timeout come from
		/// NetWriterPropertiesSection. A descriptor without that section fails here, the error is
		/// logged and null is returned.
		/// </summary>
		private INetWriter CreateNetWriterTerminal(IDeviceInformation device)
		{
			// Typed as the concrete class, so its UniqueId and events can be set before it is
			// returned as INetWriter.
			LORRIVEXNetWriter result = null;
			try
			{
				if (device.NetWriterDeviceExtension != null)
				{
					switch (device.DeviceType)
					{
						case ManagedDeviceType.ExternalwriterLORRIVEX:
							{
	                            result = new LORRIVEXNetWriter(device.NetWriterDeviceExtension.RemoteLocation, 
	                                device.NetWriterDeviceExtension.RemotePort, device.NetWriterPropertiesSection.AuthenticationPassword, 
	                                device.NetWriterPropertiesSection.ReadWriteTimeout, this.ConnectionTimeoutInterval);
							}
							break;
					}

	                // Only these four events are attached. NetWriter terminals are mapped back to
	                // descriptors through the UniqueId copied here.
	                if (result != null)
	                {
	                    result.UniqueId = device.UniqueId;
	                    result.CardDetected += _netWriterExtension.CardDetected;
	                    result.CardLost += _netWriterExtension.CardLost;
	                    result.ConnectionLost += _netWriterExtension.ConnectionLost;
	                    result.ConnectionRecovered += _netWriterExtension.ConnectionRecovered;
	                }
				}
            }
			catch (Exception ex)
			{
				ApplicationLogger.LogError("", ex);
				this.LastAccessEngineException = ex;
			}

			return result;
		}

		/// <summary>
		/// Detaches the card events before CloseDevice, so a card event raised during close does
		/// not reach adapters.
		/// </summary>
		private void TerminateCardReaderTerminal(ICardReader terminal)
		{
			try
			{
				if (terminal != null)
				{
					terminal.CardDetected -= _cardReaderExtension.CardDetected;
					terminal.CardLost -= _cardReaderExtension.CardLost;

					terminal.CloseDevice();

					terminal = null;
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogError("", ex);
				this.LastAccessEngineException = ex;
			}
		}

		/// <summary>
		/// Same steps as TerminateCardReaderTerminal, but with the net writer extension's handlers.
		/// </summary>
		private void TerminateNetWriterTerminal(INetWriter terminal)
		{
			try
			{
				if (terminal != null)
				{
					terminal.CardDetected -= _netWriterExtension.CardDetected;
					terminal.CardLost -= _netWriterExtension.CardLost;

					terminal.CloseDevice();

					terminal = null;
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogError("", ex);
				this.LastAccessEngineException = ex;
			}
		}
        #endregion Card writer

        #region Network writer

        /// <summary>
        /// Builds a network writer descriptor with a NetWriterPropertiesSection.
        /// CreateNetWriterTerminal later reads the password and timeout from that section. The
        /// descriptor is registered only through AddManagedDevice.
        /// </summary>
        public IDeviceInformation CreateNetWriterDevice(ManagedDeviceType deviceType, string ownerClientName,
            string remoteLocation, uint remotePort, string serialNumber = "")
        {
            DeviceInformation result = null;
            lock (this)
            {
                try
                {
                    result = new DeviceInformation();
                    result.DeviceType = deviceType;
                    result.NetWriterPropertiesSection = new NetWriterPropertiesSection(result);
                    result.UniqueId = Guid.NewGuid().ToString();
                    result.OwnerClientName = ownerClientName;

                    result.NetWriterDeviceExtension = new DeviceInformationNetWriter();
                    (result.NetWriterDeviceExtension as DeviceInformationNetWriter).SerialNumber = serialNumber;
                    (result.NetWriterDeviceExtension as DeviceInformationNetWriter).RemoteLocation = remoteLocation;
                    (result.NetWriterDeviceExtension as DeviceInformationNetWriter).RemotePort = remotePort;
                    ApplicationLogger.LogJournal("journal", string.Format("Card writer device of type {0} created", deviceType));
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("", ex);
                    this.LastAccessEngineException = ex;
                }
            }

            return result;
        }
		#endregion Network writer

		/// <summary>
		/// Chooses the constructor by model. LORRIVEXWriter5200 always opens ComPort at 9600.
		/// LORRIVEXWriter5310 opens ComPort at 38400 through a Serial_Client. The other models use
		/// ComPort at 38400 when it is above 0, and otherwise the serial number. Null is returned
		/// for non-card-reader types or when no card reader extension is present.
		/// </summary>
		private ICardReader CreateCardReaderTerminal(IDeviceInformation device)
		{
			ICardReader result = null;
			try
			{
				if (device.CardReaderDeviceExtension != null)
				{
					switch (device.DeviceType)
					{
						case ManagedDeviceType.LORRIVEXWriter5200:
							{
								result = new LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5200(device.CardReaderDeviceExtension.ComPort, 9600);
								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5200).MasterKey = device.CardReaderDeviceExtension.MasterKey;
								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5200).ConnectionLost += CardWriter_ConnectionLost;
								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5200).ConnectionRecovered += CardWriter_ConnectionRecovered;
							}
							break;
						case ManagedDeviceType.LORRIVEXWriter5250:
							{
								// Example: ComPort 3 opens COM-port mode at 38400 baud, while
								// ComPort 0 with serial number "A1" uses the serial-number
								// constructor.
								if (device.CardReaderDeviceExtension.ComPort > 0)
								{
									result = new LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5250(device.CardReaderDeviceExtension.ComPort, 38400);
								}
								else
								{
									result = new LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5250(device.CardReaderDeviceExtension.SerialNumber);
								}

								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5250).MasterKey = device.CardReaderDeviceExtension.MasterKey;
								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5250).ConnectionLost += CardWriter_ConnectionLost;
								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5250).ConnectionRecovered += CardWriter_ConnectionRecovered;
							}
							break;
						case ManagedDeviceType.LORRIVEXWriter5300:
							{
								if (device.CardReaderDeviceExtension.ComPort > 0)
								{
									result = new LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5300(device.CardReaderDeviceExtension.ComPort, 38400);
								}
								else
								{
									result = new LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5300(device.CardReaderDeviceExtension.SerialNumber);
								}
								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5300).MasterKey = device.CardReaderDeviceExtension.MasterKey;
								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5300).ConnectionLost += CardWriter_ConnectionLost;
								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5300).ConnectionRecovered += CardWriter_ConnectionRecovered;
							}
							break;
						case ManagedDeviceType.LORRIVEXWriter5310:
							{
								// LORRIVEXWriter5310 is the only model here without ConnectionLost
								// and ConnectionRecovered handlers, so its connection changes are
								// not forwarded to adapters.
								var client = new Serial_Client();
								client.PortNumber = device.CardReaderDeviceExtension.ComPort;
								client.BaudRate = 38400;
								result = new LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5310(client);
								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5310).MasterKey = device.CardReaderDeviceExtension.MasterKey;
							}
							break;
						case ManagedDeviceType.LORRIVEXWriter5350:
							{
								if (device.CardReaderDeviceExtension.ComPort > 0)
								{
									result = new LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5350(device.CardReaderDeviceExtension.ComPort, 38400);
								}
								else
								{
									result = new LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5350(device.CardReaderDeviceExtension.SerialNumber);
								}
								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5350).MasterKey = device.CardReaderDeviceExtension.MasterKey;
								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5350).ConnectionLost += CardWriter_ConnectionLost;
								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter5350).ConnectionRecovered += CardWriter_ConnectionRecovered;
							}
							break;
						case ManagedDeviceType.LORRIVEXWriter6000F:
							{
								if (device.CardReaderDeviceExtension.ComPort > 0)
								{
									result = new LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter6000F(device.CardReaderDeviceExtension.ComPort, 38400);
								}
								else
								{
									result = new LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter6000F(device.CardReaderDeviceExtension.SerialNumber);
								}
								// An empty master key is not assigned, so the writer keeps
								// whatever key it already had.
								if (!string.IsNullOrEmpty(device.CardReaderDeviceExtension.MasterKey))
								{
									(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter6000F).MasterKey = device.CardReaderDeviceExtension.MasterKey;
								}
                                (result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter6000F).LockerSegmentSector = device.CardReaderDeviceExtension.LockerSegmentBlock;
								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter6000F).ConnectionLost += CardWriter_ConnectionLost;
								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter6000F).ConnectionRecovered += CardWriter_ConnectionRecovered;
							}
							break;
						case ManagedDeviceType.LORRIVEXWriter6000I:
							{
								if (device.CardReaderDeviceExtension.ComPort > 0)
								{
									result = new LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter6000ISO(device.CardReaderDeviceExtension.ComPort, 38400);
								}
								else
								{
									result = new LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter6000ISO(device.CardReaderDeviceExtension.SerialNumber);
								}
								if (!string.IsNullOrEmpty(device.CardReaderDeviceExtension.MasterKey))
								{
									(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter6000ISO).MasterKey = device.CardReaderDeviceExtension.MasterKey;
								}
                                (result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter6000ISO).LockerSegmentBlock = device.CardReaderDeviceExtension.LockerSegmentBlock;
								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter6000ISO).ConnectionLost += CardWriter_ConnectionLost;
								(result as LORRIVEX.Comms.Devices.CardReader.LORRIVEXWriter6000ISO).ConnectionRecovered += CardWriter_ConnectionRecovered;
							}
							break;
					}

					// Shared settings for every model: UniqueId for mapping the sender back, the
					// auto-scan flag and the card events.
					if (result != null)
					{
						result.UniqueId = device.UniqueId;
						result.AutoScanEnabled = device.CardReaderDeviceExtension.AutoScan;
						result.CardDetected += _cardReaderExtension.CardDetected;
						result.CardLost += _cardReaderExtension.CardLost;
					}
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogError("", ex);
				this.LastAccessEngineException = ex;
			}

			return result;
		}

		/// <summary>
		/// Finds the descriptor by comparing each terminal object with the sender. Adapters are
		/// then filtered with the same rule the extensions use. Each adapter call has its own try,
		/// so one failing adapter does not stop the rest.
		/// </summary>
		void CardWriter_ConnectionRecovered(object sender, EventArgs e)
		{
			// SingleOrDefault returns a default pair when nothing matches, and its null Key skips
			// all notifications.
			var device = _cardReaderDevices.SingleOrDefault(x => x.Value == sender).Key;
			if (device != null)
			{
				foreach (var pair in Adapters)
				{
					// An adapter is notified when the device notifies all adapters, when it
					// created the device, or when the device has no recorded creator (Guid.Empty).
					// Example: a device created by adapter A, without the all flag, reaches only
					// A.
					if (device.SendNotificationsToAllAdapters ||
						device.CreatedByAdapter == pair.Key ||
						device.CreatedByAdapter == Guid.Empty)
					{
						try
						{
							pair.Value.CardReaderEventSection.ConnectionRecoveredNotification(device);
							ApplicationLogger.LogJournal("journal", string.Format("Connection recovvered for device Id {0}", device.UniqueId));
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

		void CardWriter_ConnectionLost(object sender, EventArgs e)
		{
			// Same lookup and filter as CardWriter_ConnectionRecovered, but it sends the lost
			// notification instead.
			var device = _cardReaderDevices.SingleOrDefault(x => x.Value == sender).Key;
			if (device != null)
			{
				foreach (var pair in Adapters)
				{
					if (device.SendNotificationsToAllAdapters ||
						device.CreatedByAdapter == pair.Key ||
						device.CreatedByAdapter == Guid.Empty)
					{
						try
						{
							pair.Value.CardReaderEventSection.ConnectionLostNotification(device);
							ApplicationLogger.LogJournal("journal", string.Format("Connection lost for device Id {0}", device.UniqueId));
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

        #region Mobile

	    /// <summary>
	    /// Builds a mobile descriptor with no UniqueId and no properties section. AddManagedDevice
	    /// supplies the id, and CreateMobileTerminal then creates its terminal.
	    /// </summary>
	    public IDeviceInformation CreateMobileDevice(string ownerClientName)
	    {
	        DeviceInformation result = null;

	        lock (this)
	        {
	            try
	            {
	                result = new DeviceInformation
	                {
                        DeviceType = ManagedDeviceType.Mobile,
                        MobileDeviceExtension = new DeviceInformationMobile(),
	                    OwnerClientName = ownerClientName
	                };

	                ApplicationLogger.LogJournal("journal", "Mobile device created");
	            }
	            catch (Exception ex)
	            {
	                ApplicationLogger.LogError("", ex);
	                LastAccessEngineException = ex;
	            }
	        }

	        return result;
	    }

        /// <summary>
        /// Only the DeviceType is checked. Because this is the last factory AddManagedDevice tries,
        /// any Mobile descriptor that no earlier factory claimed gets a MobileTerminal keyed by its
        /// UniqueId.
        /// </summary>
        internal MobileTerminal CreateMobileTerminal(IDeviceInformation device)
        {
            MobileTerminal result = null;

            if (device.DeviceType == ManagedDeviceType.Mobile)
                result = new MobileTerminal(device.UniqueId);

            return result;
        }

        private void TerminateMobileTerminal(MobileTerminal terminal)
        {
            try
            {
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                LastAccessEngineException = ex;
            }
        }
        #endregion Mobile

        #region GATIO055

        /// <summary>
        /// Terminates the GATIO055 terminal.
        /// </summary>
        /// <param name="terminal">The terminal.</param>
        private void TerminateGATIO055Terminal(GATIO055Controller terminal)
        {
            try
            {
                if (terminal != null)
                {
                    // CreateGATIO055Terminal attaches no event handlers, so stopping the
                    // controller is the only teardown.
                    terminal.StopDevice();

                    terminal = null;
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                LastAccessEngineException = ex;
            }
        }

	    /// <summary>
        /// Creates a GATIO055 device.
        /// </summary>
        /// <param name="deviceType">Type of the device.</param>
        /// <param name="ownerClientName">Name of the owner client.</param>
        /// <param name="remoteLocation">The remote location.</param>
        /// <param name="tcpPort">The TCP port.</param>
        /// <returns></returns>
        public IDeviceInformation CreateGATIO055Device(ManagedDeviceType deviceType,
            string ownerClientName, string remoteLocation, uint tcpPort)
        {
            // Builds a GATIO055 descriptor. The properties section created here supplies the
            // password and timeout that CreateGATIO055Terminal reads.
            DeviceInformation result = null;
            lock (this)
            {
                try
                {
                    result = new DeviceInformation();
                    result.DeviceType = deviceType;
                    result.GATIO055PropertiesSection = new GATIO055PropertiesSection(result);
                    result.UniqueId = Guid.NewGuid().ToString();
                    result.OwnerClientName = ownerClientName;

                    result.GATIO055DeviceExtension = new DeviceInformationGATIO055();
                    (result.GATIO055DeviceExtension as DeviceInformationGATIO055).RemoteLocation = remoteLocation;
                    (result.GATIO055DeviceExtension as DeviceInformationGATIO055).RemotePort = tcpPort;
                    ApplicationLogger.LogJournal("journal", string.Format("Card writer device of type {0} created", deviceType));
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("", ex);
                    this.LastAccessEngineException = ex;
                }
            }

            return result;
        }

        /// <summary>
        /// Creates the GATIO055 terminal.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        private GATIO055Controller CreateGATIO055Terminal(IDeviceInformation device)
        {
            // Only ExternalIO_055 is built. No events are attached, so for GATIO055 senders
            // GetDeviceFromTerminal relies on the UniqueId set below.
            GATIO055Controller result = null;
            try
            {
                if (device.GATIO055DeviceExtension != null)
                {
                    switch (device.DeviceType)
                    {
                        case ManagedDeviceType.ExternalIO_055:
                            {
                                result = new GATIO055Controller(device.GATIO055DeviceExtension.RemoteLocation, device.GATIO055DeviceExtension.RemotePort,
                                    device.GATIO055PropertiesSection.AuthenticationPassword, device.GATIO055PropertiesSection.ReadWriteTimeout, this.ConnectionTimeoutInterval);
                            }
                           break;
                    }

                    if (result != null)
                    {
                        result.UniqueId = device.UniqueId;
                        
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                this.LastAccessEngineException = ex;
            }

            return result;
        }
        #endregion GATIO055

        #region Public methods

        #region Miscellaneous methods

        /// <summary>
		/// Stops working.
		/// </summary>
		public void Stop()
		{
			// Disposes every registered adapter that implements IDisposable, but leaves all of
			// them in Adapters and leaves devices running. A failure is logged per adapter, and
			// the loop goes on.
			lock (this)
			{
			    if (Adapters != null)
			    {
			        foreach (var adapter in Adapters)
			        {
			            try
			            {
			                if (adapter.Value is IDisposable)
			                {
			                    (adapter.Value as IDisposable).Dispose();
			                }
			            }
			            catch (Exception ex)
			            {
			                ApplicationLogger.LogError("", ex);
			            }
			        }
			    }
			}
		}

        /// <summary>
        /// Unlike the other lookups, this one matches UniqueId case-insensitively, so "ABC" finds a
        /// terminal registered as "abc". It returns null when there is no match.
        /// </summary>
        public MobileTerminal GetMobileTerminal(string deviceId)
        {
            MobileTerminal result = null;

            lock (this)
            {
                foreach (KeyValuePair<IDeviceInformation, MobileTerminal> pair in _mobileDevices)
                {
                    if (pair.Key.UniqueId.Equals(deviceId, StringComparison.OrdinalIgnoreCase))
                    {
                        result = pair.Value;
                        break;
                    }
                }
            }

            return result;
        }

		/// <summary>
		/// Gets the device information by unique id.
		/// </summary>
		/// <param name="uniqueId">The unique id.</param>
		/// <returns></returns>
		public IDeviceInformation GetDeviceInformationByUniqueId(string uniqueId)
		{
			// Exact ordinal match on UniqueId across all device families. ManagedDevices builds a
			// fresh list on each read, once for Count and once for First.
			IDeviceInformation result = null;
			lock (this)
			{
				try
				{
					if (ManagedDevices.Count(x => x.UniqueId == uniqueId) > 0)
					{
						result = ManagedDevices.First(x => x.UniqueId == uniqueId);
					}
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					LastAccessEngineException = ex;
				}
			}

			return result;
		}

		/// <summary>
		/// Adds a managed device.
		/// </summary>
		/// <param name="adapterId"></param>
		/// <param name="device">The device.</param>
		/// <param name="uniqueId">The unique id.</param>
		/// <returns></returns>
		public bool AddManagedDevice(Guid adapterId, IDeviceInformation device, string uniqueId)
		{
			// Returns true only when one factory builds a terminal. Every failure, including bad
			// arguments and duplicates, is caught, logged and recorded, and false is returned
			// instead of throwing. Factories are tried in this order: funline, access, card
			// reader, net writer, GATIO055, mobile. Example: a LORRIVEXWriter5250 descriptor gets
			// null from the funline and access factories, and then a writer from the card reader
			// factory.
			bool result = false;
			lock (this)
			{
				try
				{
					// Checked before anything else. A null or empty id leaves the descriptor
					// untouched.
					if (string.IsNullOrEmpty(uniqueId))
					{
						throw new ArgumentOutOfRangeException("device", "The unique id is not set to a valid value.");
					}

					// Only adapters already registered through InitializeAdapter or
					// InitializeAdapters may own devices.
					if (!Adapters.ContainsKey(adapterId))
					{
						throw new ArgumentOutOfRangeException("adapterId", "There is no adapter with the provided adapterId loaded.");
					}

					// The stamp is applied before the duplicate check, so a descriptor rejected as
					// already added still has its CreatedByAdapter and UniqueId overwritten.
					device.CreatedByAdapter = adapterId;
					device.UniqueId = uniqueId;

					// Uses the descriptors' own equality against every family at once, so the same
					// descriptor cannot be added to a second family.
					if (!this.ManagedDevices.Contains(device))
					{
						//funline
						if (result == false && !_funlineDevices.ContainsKey(device))
						{
							var funlineTerminal = CreateFunlineTerminal(device);
							if (funlineTerminal != null)
							{
								_funlineDevices.Add(device, funlineTerminal);
								result = true;
							}
						}

						//access
						if (result == false && !_accessDevices.ContainsKey(device))
						{
							var accessTerminal = CreateAccessTerminal(device);
							if (accessTerminal != null)
							{
								_accessDevices.Add(device, accessTerminal);
								result = true;
							}
						}

						//cardwriter
						if (result == false && !_cardReaderDevices.ContainsKey(device))
						{
							var cardReaderTerminal = CreateCardReaderTerminal(device);
							if (cardReaderTerminal != null)
							{
								_cardReaderDevices.Add(device, cardReaderTerminal);
								result = true;
							}
						}

						//netwriter
						if (result == false && !_netWriterDevices.ContainsKey(device))
						{
							var netWriterTerminal = CreateNetWriterTerminal(device);
							if (netWriterTerminal != null)
							{
								_netWriterDevices.Add(device, netWriterTerminal);
								result = true;
							}
						}

                        //gatio055
                        if (result == false && !_lorrivexIo055Devices.ContainsKey(device))
                        {
                            var lorrivexIo055Controller = CreateGATIO055Terminal(device);
                            if (lorrivexIo055Controller != null)
                            {
                                _lorrivexIo055Devices.Add(device, lorrivexIo055Controller);
                                result = true;
                            }
                        }

						//mobile
						if (result == false && !_mobileDevices.ContainsKey(device))
						{
							var terminal = CreateMobileTerminal(device);
							if (terminal != null){
								_mobileDevices.Add(device, terminal);
								result = true;
							}
						}
					}
					else
					{
						throw new ArgumentException("The provided device is already added.", "device");
					}
				   
					// This journal line is written whether or not a factory accepted the
					// descriptor.
					ApplicationLogger.LogJournal("journal", string.Format("Device of type {0} and name {1} added", device.DeviceType, uniqueId));

				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					LastAccessEngineException = ex;
				}
			}

			return result;
		}

		/// <summary>
		/// Removes a managed device.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <returns></returns>
		public bool RemoveManagedDevice(IDeviceInformation device)
		{
			// Checks the families in order and handles only the first one that holds the device. A
			// descriptor found in none of them also returns true. A null device makes ContainsKey
			// throw, which is caught, and false is returned.
			bool result = false;
			lock (this)
			{
				try
				{
					if (_funlineDevices.ContainsKey(device))
					{
						TerminateFunlineTerminal(_funlineDevices[device]);
						_funlineDevices.Remove(device);

						// The key was just removed, so this comparison gives true whenever Remove
						// succeeds.
						result = _funlineDevices.ContainsKey(device) == false;
					}
					else if (_accessDevices.ContainsKey(device))
					{
						TerminateAccessTerminal(_accessDevices[device]);
						_accessDevices.Remove(device);

						result = _accessDevices.ContainsKey(device) == false;
					}
					else if (_cardReaderDevices.ContainsKey(device))
					{
						TerminateCardReaderTerminal(_cardReaderDevices[device]);
						_cardReaderDevices.Remove(device);

						result = _cardReaderDevices.ContainsKey(device) == false;
					}
					else if (_netWriterDevices.ContainsKey(device))
					{
						TerminateNetWriterTerminal(_netWriterDevices[device]);
						_netWriterDevices.Remove(device);

						result = true;
					}
					else if (_mobileDevices.ContainsKey(device))
					{
						TerminateMobileTerminal(_mobileDevices[device]);
						_mobileDevices.Remove(device);

						result = true;
					}
                    else if (_lorrivexIo055Devices.ContainsKey(device))
                    {
                        TerminateGATIO055Terminal(_lorrivexIo055Devices[device]);
                        _lorrivexIo055Devices.Remove(device);

                        result = true;
                    }
                    else
                    {
                        // This journal line is written only on this branch, for a descriptor that
                        // no dictionary holds.
                        ApplicationLogger.LogJournal("journal", string.Format("Device of type {0} and name {1} removed", device.DeviceType, device.UniqueId));
                        result = true;
                    }
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					LastAccessEngineException = ex;
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the device from terminal.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <returns></returns>
		public IDeviceInformation GetDeviceFromTerminal(object sender)
		{
			// The sender's runtime type picks the dictionary. The descriptor whose UniqueId equals
			// the terminal's UniqueId is then returned (DeviceId for mobile). A null or unknown
			// sender returns null. Event handlers call this from device callbacks, and it takes
			// the engine lock.
			IDeviceInformation result = null;
			lock (this)
			{
				try
				{
					if (sender is Terminal)
					{
						foreach (KeyValuePair<IDeviceInformation, Terminal> pair in _funlineDevices)
						{
							if (pair.Key.UniqueId == (sender as Terminal).UniqueId)
							{
								result = pair.Key;
								break;
							}
						}
					}
					else if (sender is LORRIVEX.Comms.Devices.Access.Terminal)
					{
						foreach (KeyValuePair<IDeviceInformation, LORRIVEX.Comms.Devices.Access.Terminal> pair in _accessDevices)
						{
							if (pair.Key.UniqueId == (sender as LORRIVEX.Comms.Devices.Access.Terminal).UniqueId)
							{
								result = pair.Key;
								break;
							}
						}
					}
					else if (sender is ICardReader)
					{
						foreach (KeyValuePair<IDeviceInformation, ICardReader> pair in _cardReaderDevices)
						{
							if (pair.Key.UniqueId == (sender as ICardReader).UniqueId)
							{
								result = pair.Key;
								break;
							}
						}
					}
					else if (sender is INetWriter)
					{
						foreach (KeyValuePair<IDeviceInformation, INetWriter> pair in _netWriterDevices)
						{
							if (pair.Key.UniqueId == (sender as INetWriter).UniqueId)
							{
								result = pair.Key;
								break;
							}
						}
					}
					else if (sender is MobileTerminal)
					{
						foreach (KeyValuePair<IDeviceInformation, MobileTerminal> pair in _mobileDevices)
						{
							if (pair.Key.UniqueId == (sender as MobileTerminal).DeviceId)
							{
								result = pair.Key;
								break;
							}
						}
					}
                    else if (sender is GATIO055Controller)
                    {
                        foreach (KeyValuePair<IDeviceInformation, GATIO055Controller> pair in _lorrivexIo055Devices)
                        {
                            if (pair.Key.UniqueId == (sender as GATIO055Controller).UniqueId)
                            {
                                result = pair.Key;
                                break;
                            }
                        }
                    }
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					LastAccessEngineException = ex;
				}
			}
			return result;

		}

		/// <summary>
		/// Initializes the adapter.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		public void InitializeAdapter(ref IAccessEngineAdapter adapter)
		{
			// Registers one adapter that is already built. An adapter already in Adapters is
			// skipped silently. Unlike InitializeAdapters, failures are thrown to the caller. The
			// adapter is added and started only if Initialize succeeds and the version check
			// passes.
			lock (this)
			{
				if (adapter == null)
				{
					throw new ArgumentNullException("adapter", "The adapter cannot be null.");
				}

				if (!Adapters.ContainsValue(adapter))
				{
					Guid guid = System.Guid.NewGuid();
					// The Guid is given to the adapter before registration. If the version check
					// then fails, that Guid never becomes a key in Adapters.
					AdapterResult result = adapter.Initialize(guid, this);
					if (result != null && result.Success == true)
					{
						if (adapter.SupportsInterfaceVersion(CurrentVersion))
						{
							ApplicationLogger.LogDebug("Initializing adapter of type: " + adapter.GetType().ToString() + " successful.");
							Adapters.Add(guid, adapter);
							adapter.Start();

							ApplicationLogger.LogJournal("journal", string.Format("Adapter of type {0} initialized", adapter.GetType().Name));
						}
						else
						{
							throw new ArgumentException(
								"The provided adapter does not support the version of this access engine: " +
								CurrentVersion.ToString(), "adapter");
						}
					}
					else
					{
						// Thrown when Initialize returns null or reports failure. It carries the
						// adapter's type name and no inner exception.
						throw new TypeInitializationException(adapter.GetType().FullName, null);
					}
				}
			}
		}

		/// <summary>
		/// Initializes the adapters.
		/// </summary>
		/// <param name="adapterLocation">The adapter location.</param>
		public void InitializeAdapters(string adapterLocation)
		{
			// Loads adapters from adapterLocation, taken relative to the folder of this assembly.
			// Every registered adapter is stopped, as Stop does, and the registry cleared first.
			// Folders are walked breadth-first, so DLLs at the top level load before those in
			// subfolders. Failures are logged per type and per file and never thrown.
			lock (this)
			{
				// LoadFile does not look in the adapter folders for dependencies, so the resolver
				// below searches for them. It is registered once, however often this runs.
				AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
				AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

				// Holds folders still to scan. Files in one folder are processed before any of its
				// subfolders.
				Queue<string> directoryQueue = new Queue<string>();
				try
				{
					// Adapters loaded earlier are disposed and forgotten, but devices stay
					// registered. A device created by one of them no longer matches any adapter
					// key, so it reaches adapters only through the all-adapters flag or an empty
					// creator.
					Stop();
					Adapters.Clear();

					// Path.Combine returns adapterLocation unchanged when it is an absolute path,
					// so a rooted location ignores the assembly folder.
					string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					string adapterDirectory = Path.Combine(directory, adapterLocation);

					if (Directory.Exists(adapterDirectory))
					{
						directoryQueue.Enqueue(adapterDirectory);
						while (directoryQueue.Count > 0)
						{
							adapterDirectory = directoryQueue.Dequeue();

							// Only the current folder is listed here; subfolders are reached
							// through the queue.
							foreach (string assemblyPath in Directory.GetFiles(adapterDirectory, "*.dll", SearchOption.TopDirectoryOnly))
							{
								try
								{
									// Load the adapter assembly.
									Assembly assembly = Assembly.LoadFile(assemblyPath);

									// Look for a type or interface that implements "IAccessEngineAdapter." If we find one, create an instance.
									foreach (Type type in assembly.GetTypes())
									{
										// Types are matched by the interface's simple name,
										// ignoring case. Interfaces are abstract, so they are
										// excluded. A type without a public parameterless
										// constructor makes GetConstructor return null, and the
										// resulting exception is logged for that type only.
										if (type.IsAbstract == false && type.GetInterface(typeof(IAccessEngineAdapter).Name, true) != null)
										{
											ApplicationLogger.LogDebug("Loading adapter of type: " + type.Name + "...");
											try
											{
												IAccessEngineAdapter adapter = type.GetConstructor(new Type[] { }).Invoke(new object[] { }) as IAccessEngineAdapter;
												Guid guid = System.Guid.NewGuid();
												// A fresh Guid is created for each type.
												// Initialization, the version check and Start happen
												// in the same order as in InitializeAdapter.
												AdapterResult result = adapter.Initialize(guid, this);
												if (result != null && result.Success == true)
												{
													if (adapter.SupportsInterfaceVersion(CurrentVersion))
													{
														ApplicationLogger.LogDebug("Initializing adapter of type: " + type.Name + " successful.");
														Adapters.Add(guid, adapter);
														adapter.Start();
														ApplicationLogger.LogJournal("journal", string.Format("Adapter of type {0} initialized", type.Name));
													}
													else
													{
														// An unsupported version is logged, and the adapter
														// is not registered or started, even though
														// Initialize already ran.
														ApplicationLogger.LogError("The adapter does not support the version of this access engine: " + type.Name + " / " + CurrentVersion.ToString());
													}
												}
												else
												{
													ApplicationLogger.LogDebug("Initializing adapter of type: " + type.Name + " failed.");
												}
											}
											catch (Exception ex)
											{
												ApplicationLogger.LogError("Error loading adapter of type: " + type.Name + "...", ex);
												this.LastAccessEngineException = ex;
											}
										}
									}
								}
								catch (ReflectionTypeLoadException ex)
								{
									// GetTypes failed, so no type from this file is tried. Each
									// loader exception is logged on its own. This path does not
									// set LastAccessEngineException.
									ApplicationLogger.LogError("Error loading assembly {" + assemblyPath + "}.", ex);
									if (ex.LoaderExceptions != null)
									{
										foreach (var loaderException in ex.LoaderExceptions)
										{
											ApplicationLogger.LogError("Loader exception", loaderException);
										}
									}

								}
								catch (Exception ex)
								{
									ApplicationLogger.LogError("Error loading assembly {" + assemblyPath + "}.", ex);
									this.LastAccessEngineException = ex;
								}
							}

							foreach (string subDirectory in Directory.EnumerateDirectories(adapterDirectory))
							{
								directoryQueue.Enqueue(subDirectory);
							}
						}
					}
					else
					{
						// A missing folder leaves Adapters empty after the Clear above. Nothing is
						// thrown.
						ApplicationLogger.LogDebug("The adapter folder does not exist.");
					}
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					this.LastAccessEngineException = ex;
				}
			}
		}

		/// <summary>
		/// Handles AssemblyResolve for dependencies of the adapters. A cached name is returned at
		/// once. Otherwise every DLL below the requesting assembly's folder, or below this
		/// assembly's folder when the requester is unknown, is checked by exact full name. If
		/// nothing matches, null is returned and not cached, so the next request scans again.
		/// </summary>
		private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			Assembly result;

			if (!_assemblyCache.TryGetValue(args.Name, out result))
			{
				// Loop through all files below the requesting assembly's folder
				try
				{
					var path = Path.GetDirectoryName((args.RequestingAssembly ?? Assembly.GetExecutingAssembly()).Location);
					foreach (var dllPath in Directory.EnumerateFiles(path, "*.dll", SearchOption.AllDirectories))
					{
						// Lookup the assembly name
						AssemblyName possibleAssemblyMatch = null;

						try
						{
							// Files that are not readable assemblies throw here. The throw is
							// ignored, and the file is skipped.
							possibleAssemblyMatch = AssemblyName.GetAssemblyName(dllPath);
						}
						catch
						{
						}

						if (possibleAssemblyMatch != null && possibleAssemblyMatch.FullName == args.Name)
						{
							// The scan continues after a match, so if several files carry the same
							// full name, the last one loaded stays in the cache and is returned.
							result = Assembly.LoadFrom(dllPath);
							if (result != null)
							{
								_assemblyCache[args.Name] = result;
							}
						}
					}
				}
				catch
				{
				}
			}

			return result;
		}

		/// <summary>
		/// Stops devices without removing them, so RestartOwnedDevices can bring them back. Only
		/// descriptors with WasDeviceStarted are touched. Only a null owner selects everyone; an
		/// empty string matches only owners named "". Mobile devices are not stopped. ToArray takes
		/// a snapshot before each loop.
		/// </summary>
		public void StopOwnedDevices(string ownerClientName)
		{
			lock (this)
			{
				try
				{
					foreach (var pair in _funlineDevices.ToArray())
					{
						//only stop running
						if (pair.Key.WasDeviceStarted)
						{
							//is owned
							if (ownerClientName == null || pair.Key.OwnerClientName.Equals(ownerClientName, StringComparison.OrdinalIgnoreCase))
							{
								pair.Value.Stop();
							}
						}
					}

					foreach (var pair in _accessDevices.ToArray())
					{
						//only stop running
						if (pair.Key.WasDeviceStarted)
						{
							//is owned
							if (ownerClientName == null || pair.Key.OwnerClientName.Equals(ownerClientName, StringComparison.OrdinalIgnoreCase))
							{
								pair.Value.Stop();
							}
						}
					}

					foreach (var pair in _cardReaderDevices.ToArray())
					{
						//only stop running
						if (pair.Key.WasDeviceStarted)
						{
							//is owned
							if (ownerClientName == null || pair.Key.OwnerClientName.Equals(ownerClientName, StringComparison.OrdinalIgnoreCase))
							{
								pair.Value.CloseDevice();
							}
						}
					}

					foreach (var pair in _netWriterDevices.ToArray())
					{
						//only stop running
						if (pair.Key.WasDeviceStarted)
						{
							//is owned
							if (ownerClientName == null || pair.Key.OwnerClientName.Equals(ownerClientName, StringComparison.OrdinalIgnoreCase))
							{
								pair.Value.CloseDevice();
							}
						}
					}

                    foreach (var pair in _lorrivexIo055Devices.ToArray())
                    {
                        //only stop running
                        if (pair.Key.WasDeviceStarted)
                        {
                            //is owned
                            if (ownerClientName == null || pair.Key.OwnerClientName.Equals(ownerClientName, StringComparison.OrdinalIgnoreCase))
                            {
                                pair.Value.StopDevice();
                            }
                        }
                    }

					// A throw from any device ends the whole method, so devices later in the order
					// are not stopped. The error is recorded instead.
					ApplicationLogger.LogJournal("journal", string.Format("Stopped all devices owned by client with name {0}", ownerClientName));
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					LastAccessEngineException = ex;
				}
			}
        }
        #endregion Miscellaneous methods

        /// <summary>
		/// Restarts the owned devices.
		/// </summary>
		/// <param name="ownerClientName">Name of the owner client set to NULL to stop all devices,
		/// including externally registered terminals.</param>
		public void RestartOwnedDevices(string ownerClientName)
		{
			// Reverses StopOwnedDevices with each family's own start call: StartReconnecting for
			// funline, Start for access, OpenDevice for card and net writers, StartDevice for
			// GATIO055. It uses the same ownership and started filters. A throw from one device
			// skips the devices after it.
			lock (this)
			{
				try
				{
					foreach (var pair in _funlineDevices.ToArray())
					{
						//only restart running
						if (pair.Key.WasDeviceStarted)
						{
							//is owned
							if (ownerClientName == null || pair.Key.OwnerClientName.Equals(ownerClientName, StringComparison.OrdinalIgnoreCase))
							{
								pair.Value.StartReconnecting();
							}
						}
					}

					foreach (var pair in _accessDevices.ToArray())
					{
						//only restart running
						if (pair.Key.WasDeviceStarted)
						{
							//is owned
							if (ownerClientName == null || pair.Key.OwnerClientName.Equals(ownerClientName, StringComparison.OrdinalIgnoreCase))
							{
								pair.Value.Start();
							}
						}
					}

					foreach (var pair in _cardReaderDevices.ToArray())
					{
						//only restart running
						if (pair.Key.WasDeviceStarted)
						{
							//is owned
							if (ownerClientName == null || pair.Key.OwnerClientName.Equals(ownerClientName, StringComparison.OrdinalIgnoreCase))
							{
								pair.Value.OpenDevice();
							}
						}
					}

					foreach (var pair in _netWriterDevices.ToArray())
					{
						//only restart running
						if (pair.Key.WasDeviceStarted)
						{
							//is owned
							if (ownerClientName == null || pair.Key.OwnerClientName.Equals(ownerClientName, StringComparison.OrdinalIgnoreCase))
							{
								pair.Value.OpenDevice();
							}
						}
					}

                    foreach (var pair in _lorrivexIo055Devices.ToArray())
                    {
                        //only restart running
                        if (pair.Key.WasDeviceStarted)
                        {
                            //is owned
                            if (ownerClientName == null || pair.Key.OwnerClientName.Equals(ownerClientName, StringComparison.OrdinalIgnoreCase))
                            {
                                pair.Value.StartDevice();
                            }
                        }
                    }

					ApplicationLogger.LogJournal("journal", string.Format("Restarted all devices owned by client with name {0}", ownerClientName));
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					LastAccessEngineException = ex;
				}
			}
		}

		/// <summary>
		/// This terminates all running devices regardless of whether they were
		/// started by another client, external or not.
		/// I.e. owner client name = * (asterisk).
		/// </summary>
		/// <param name="alsoRemove">if set to <c>true</c> [also remove].</param>
		/// <param name="ownerClientName">Name of the owner client, or "*"
		/// to terminate all regardless of who owns them.</param>
		public void TerminateAll(bool alsoRemove, string ownerClientName)
		{
			// Only a null or empty ownerClientName selects every device. Any other value,
			// including an asterisk, is compared case-insensitively with each owner.
			// WasDeviceStarted is not checked here, and mobile devices are not included.
			lock (this)
			{
				try
				{
					if (alsoRemove)
					{
						// The matching descriptors are copied into a list first, because
						// RemoveManagedDevice changes the dictionaries during the loop below.
						var devicesToRemove = _accessDevices.Keys.Union(_funlineDevices.Keys).Union(_cardReaderDevices.Keys).Union(_netWriterDevices.Keys)
                            .Union(_lorrivexIo055Devices.Keys).ToList().Where(x => string.IsNullOrEmpty(ownerClientName) || x.OwnerClientName.Equals(ownerClientName, StringComparison.OrdinalIgnoreCase)).ToList();

						devicesToRemove.ForEach(x =>
						{
							RemoveManagedDevice(x);
						});
					}
					else
					{
						foreach (var pair in _funlineDevices)
						{
							if (string.IsNullOrEmpty(ownerClientName) || pair.Key.OwnerClientName.Equals(ownerClientName, StringComparison.OrdinalIgnoreCase))
							{
								pair.Value.Stop();
							}
						}

						foreach (var pair in _accessDevices)
						{
							if (string.IsNullOrEmpty(ownerClientName) || pair.Key.OwnerClientName.Equals(ownerClientName, StringComparison.OrdinalIgnoreCase))
							{
								pair.Value.Stop();
							}
						}

						foreach (var pair in _cardReaderDevices)
						{
							if (string.IsNullOrEmpty(ownerClientName) || pair.Key.OwnerClientName.Equals(ownerClientName, StringComparison.OrdinalIgnoreCase))
							{
								pair.Value.CloseDevice();
							}
						}

						foreach (var pair in _netWriterDevices)
						{
							if (string.IsNullOrEmpty(ownerClientName) || pair.Key.OwnerClientName.Equals(ownerClientName, StringComparison.OrdinalIgnoreCase))
							{
								pair.Value.CloseDevice();
							}
						}

						foreach (var pair in _lorrivexIo055Devices)
						{
                            if (string.IsNullOrEmpty(ownerClientName) || pair.Key.OwnerClientName.Equals(ownerClientName, StringComparison.OrdinalIgnoreCase))
							{
								pair.Value.StopDevice();
							}
						}

						// Written only on the stop-only branch. The removal branch logs through
						// RemoveManagedDevice.
						ApplicationLogger.LogJournal("journal", string.Format("Terminated all devices owned by client with name {0}", ownerClientName));
					}
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					LastAccessEngineException = ex;
				}
			}
		}

		/// <summary>
		/// Disposes the engine and removes all managed devices.
		/// </summary>
		public void Dispose()
		{
			// Removes every non-mobile device through TerminateAll(true, null). Adapters are
			// neither disposed nor cleared here.
			Dispose(true);
		}

		/// <summary>
		/// Gets the general configuration.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <returns></returns>
		public string GetGeneralConfiguration(IAccessEngineAdapter adapter)
		{
			// Returns an empty string for a null adapter or one that disallows general
			// configuration. Unlike the device methods, errors are logged and rethrown.
			string result = string.Empty;
			lock (this)
			{
				try
				{
					if (adapter != null && adapter.AllowsGeneralConfiguration)
					{
						result = adapter.GeneralConfiguration;
						ApplicationLogger.LogJournal("journal", string.Format("Retrieving general configuration for adapter of type {0}", adapter.GetType().Name));
					}
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					throw ex;
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the terminal configuration.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <returns></returns>
		public string GetTerminalConfiguration(IAccessEngineAdapter adapter)
		{
			// Same rules as GetGeneralConfiguration, for terminal configuration.
			string result = string.Empty;
			lock (this)
			{
				try
				{
					if (adapter != null && adapter.AllowsTerminalConfiguration)
					{
						result = adapter.TerminalConfiguration;
						ApplicationLogger.LogJournal("journal", string.Format("Retrieving terminal configuration for adapter of type {0}", adapter.GetType().Name));
					}
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					throw ex;
				}
			}

			return result;
		}

		/// <summary>
		/// Updates the general configuration.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <param name="settings">The settings.</param>
		/// <returns></returns>
		public bool UpdateGeneralConfiguration(IAccessEngineAdapter adapter, string settings)
		{
			// Returns false when the adapter disallows general configuration or returns a null or
			// failed result. A null adapter is not checked first, so the resulting exception is
			// logged and rethrown.
			bool result = false;
			AdapterResult adapterResult = null;
			lock (this)
			{
				try
				{
					if (adapter.AllowsGeneralConfiguration)
					{
						adapterResult = adapter.UpdateGeneralConfiguration(settings);
						result = adapterResult != null && adapterResult.Success;
						ApplicationLogger.LogJournal("journal", string.Format("Updating general configuration for adapter of type {0}", adapter.GetType().Name));
					}
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					throw ex;
				}
			}

			return result;
		}

		/// <summary>
		/// Updates the terminal configuration.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <param name="settings">The settings.</param>
		/// <returns></returns>
		public bool UpdateTerminalConfiguration(IAccessEngineAdapter adapter, string settings)
		{
			// Same rules as UpdateGeneralConfiguration, for terminal settings.
			bool result = false;
			AdapterResult adapterResult = null;
			lock (this)
			{
				try
				{
					if (adapter.AllowsTerminalConfiguration)
					{
						adapterResult = adapter.UpdateTerminalConfiguration(settings);
						result = adapterResult != null && adapterResult.Success;
						ApplicationLogger.LogJournal("journal", string.Format("Updating terminal configuration for adapter of type {0}", adapter.GetType().Name));
					}
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					throw ex;
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the terminal configuration prototypes.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <returns></returns>
		public Dictionary<string, string> GetTerminalConfigurationPrototypes(IAccessEngineAdapter adapter)
		{
			// Returns an empty dictionary when terminal configuration is disallowed. Otherwise it
			// returns whatever TerminalPrototypes returns.
			Dictionary<string, string> result = new Dictionary<string, string>();
			lock (this)
			{
				try
				{
					if (adapter.AllowsTerminalConfiguration)
					{
						result = adapter.TerminalPrototypes;
						ApplicationLogger.LogJournal("journal", string.Format("Retrieving terminal configuration prototypes for adapter of type {0}", adapter.GetType().Name));
					}
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogError("", ex);
					throw ex;
				}
			}

			return result;
		}

		/// <summary>
		/// Looks the device up by key only, without the UniqueId fallback of GetFunlineTerminal.
		/// The same message is thrown for an unknown device and for a terminal that is not
		/// LORRIVEXAccess. A null device makes TryGetValue throw ArgumentNullException.
		/// </summary>
		public void SetOpenedMode(IDeviceInformation device, LORRIVEX.Comms.Devices.FunLine.OpenedMode openedMode)
		{
			lock (this)
			{
			    Terminal terminal;
			    // Unlike the funline extension's SetOpenedMode, failures here are neither logged
			    // nor stored in LastCommandException.
			    if (_funlineDevices.TryGetValue(device, out terminal))
				{
                    var lorrivexAccess = terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXAccess;
					if (lorrivexAccess != null)
					{
                        lorrivexAccess.OpenedMode = openedMode;
						return;
					}

					throw new Exception("OpenedMode can be set only to LORRIVEXAccess funline terminal");
				}

				throw new Exception("OpenedMode can be set only to LORRIVEXAccess funline terminal");
			}
		}

		/// <summary>
		/// Returns the mode last read from the device. When the device is unknown or not
		/// LORRIVEXAccess it returns default(OpenedMode), which the caller cannot tell apart from a
		/// real default value.
		/// </summary>
		public OpenedMode GetOpenedMode(IDeviceInformation device)
		{
		    Terminal terminal;
			var result = new LORRIVEX.Comms.Devices.FunLine.OpenedMode();
			lock (this)
			{
				if (_funlineDevices.TryGetValue(device, out terminal))
				{
                    var lorrivexAccess = terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXAccess;
					if (lorrivexAccess != null)
					{
                        result = lorrivexAccess.OpenedModeReadFromDevice;
					}
				}
			}

			return result;
		}

        /// <summary>
        /// Returns the mode last set by a client. Null means the device is unknown or not
        /// LORRIVEXAccess, so unlike GetOpenedMode a missing terminal is visible to the caller.
        /// </summary>
        public OpenedMode? GetOpenedModeSetByClient(IDeviceInformation device)
        {
            Terminal terminal;
            OpenedMode? result = null;
            lock (this)
            {
                if (_funlineDevices.TryGetValue(device, out terminal))
                {
                    var lorrivexAccess = terminal as LORRIVEX.Comms.Devices.FunLine.LORRIVEXAccess;
                    if (lorrivexAccess != null)
                    {
                        result = lorrivexAccess.OpenedMode;
                    }
                }
            }

            return result;
        }
		#endregion Public methods

		#region Protected methods


		/// <summary>
		/// With disposing false, only the flag is set and no device is touched.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (!this._disposed)
			{
				if (disposing)
				{
					this.TerminateAll(true, null);
				}

				this._disposed = true;
			}
		}
		#endregion Protected methods

	}
}

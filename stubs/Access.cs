// Stand-in for the GATSTX70 access terminal library (LORRIVEX.Comms.Devices.Access); it is not
// that library and speaks no terminal protocol. Start connects the terminal's endpoint through
// TCP_Client, commands are recorded in ReceivedCommands, fingerprint commands answer from the
// templates the terminal keeps, and events are public delegate fields a test can invoke.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using LORRIVEX.Comms.Data;
using LORRIVEX.Comms.Devices.Access.EventArguments;
using LORRIVEX.Comms.Devices.Access.Results;
using LORRIVEX.Comms.TCPIP;

namespace LORRIVEX.Comms.Data
{
    public enum TerminalOperationModes
    {
        Standalone,
        IO
    }
}

namespace LORRIVEX.Comms.Devices.Access
{
    public enum TerminalDeviceTypes
    {
        STX
    }

    public enum FingerprintDatabaseClearResultState
    {
        Success
    }

    public enum FingerprintUpdateResultState
    {
        Success
    }

    public enum FingerprintDeletePersonResultState
    {
        Success,
        Failed
    }

    public delegate void CommunicationDebugHandler(object sender, bool incoming, string data);

    public delegate void ConnectionClosedHandler(object sender);

    public delegate void DeviceInformationReceivedHandler(object sender, string data);

    public delegate void TerminalConnectionHandler(object sender, string terminalName, string terminalIPAddress);

    public delegate VerifyInfoGATSTX70Result VerifyInfoGATSTX70Handler(object sender, VerifyInfoGATSTX70EventArgs args);

    public delegate FingerprintRequestGATSTX70Result FingerprintRequestGATSTX70Handler(object sender, FingerprintRequestGATSTX70EventArgs args);

    public delegate FingerprintEnrollmentGATSTX70Result FingerprintEnrollmentGATSTX70Handler(object sender, FingerprintEnrollmentGATSTX70EventArgs args);

    public delegate BookingRequestGATSTX70Result BookingRequestGATSTX70Handler(object sender, BookingRequestGATSTX70EventArgs args);

    public delegate BookingGATSTX70Result BookingGATSTX70Handler(object sender, BookingGATSTX70EventArgs args);

    public delegate BalancesRequestGATSTX70Result BalancesRequestGATSTX70Handler(object sender, BalancesRequestGATSTX70EventArgs args);

    public class TerminalDefinition
    {
        public TerminalDeviceTypes TerminalDeviceType { get; set; }

        public IPAddress TerminalIPAddress { get; set; }

        public int TerminalPort { get; set; }

        public byte TerminalAddress { get; set; }

        public bool UseFIUIdentification { get; set; }

        public string TerminalName { get; set; }

        public string TerminalIdentification { get; set; }
    }

    /// <summary>
    /// Base access terminal. Not related to the funline Terminal.
    /// </summary>
    public abstract class Terminal
    {
        /// <summary>Templates per personal ID, as FingerprintUpdate stored them.</summary>
        private readonly Dictionary<string, string[]> _fingerprints = new Dictionary<string, string[]>();
        private TCP_Client _client;

        public CommunicationDebugHandler CommunicationDebug;
        public ConnectionClosedHandler ConnectionClosed;
        public DeviceInformationReceivedHandler DeviceInformationReceived;
        public TerminalConnectionHandler TerminalConnectionLost;
        public TerminalConnectionHandler TerminalConnectionReopened;

        protected Terminal(TerminalDefinition terminalDefinition)
        {
            TerminalDefinition = terminalDefinition;
            DataEncoding = Encoding.Default;
            ReceivedCommands = new List<string>();
        }

        public TerminalDefinition TerminalDefinition { get; private set; }

        public string UniqueId { get; set; }

        public Encoding DataEncoding { get; set; }

        public bool AutoReconnect { get; set; }

        public uint AutoReconnectIntervall { get; set; }

        public uint ConnectionTestIntervall { get; set; }

        public uint ResponseTimeout { get; set; }

        public Exception LastException { get; set; }

        public bool IsConnected
        {
            get { return _client != null && _client.IsOpen; }
        }

        public List<string> ReceivedCommands { get; private set; }

        public bool Start()
        {
            Stop();
            IPAddress address = TerminalDefinition.TerminalIPAddress;
            _client = new TCP_Client(address == null ? null : address.ToString(), TerminalDefinition.TerminalPort);
            if (!_client.Open())
            {
                LastException = new InvalidOperationException(string.Format("Cannot connect to {0}:{1}", address, TerminalDefinition.TerminalPort));
            }

            return _client.IsOpen;
        }

        public bool Stop()
        {
            if (_client != null)
            {
                _client.Close();
            }

            return !IsConnected;
        }

        public void GetDeviceInformation()
        {
            Record("GetDeviceInformation");
        }

        public void BeginSendTerminalEventInfo(byte[] cardNumber, string customerMessage, GrantStatus lorrivexStatus, bool extended)
        {
            Record("BeginSendTerminalEventInfo", cardNumber, customerMessage, lorrivexStatus, extended);
        }

        public void BeginUpgrade()
        {
            Record("BeginUpgrade");
        }

        public void BeginModeChanged(TerminalOperationModes terminalOperationModes)
        {
            Record("BeginModeChanged", terminalOperationModes);
        }

        public void BeginTemperatureRequest()
        {
            Record("BeginTemperatureRequest");
        }

        public void BeginTerminalInformationRequest()
        {
            Record("BeginTerminalInformationRequest");
        }

        public FingerprintDatabaseClearResultState ClearOrInitializeFingerprintDatabase()
        {
            _fingerprints.Clear();
            Record("ClearOrInitializeFingerprintDatabase");
            return FingerprintDatabaseClearResultState.Success;
        }

        public FingerprintUpdateResultState FingerprintUpdate(string personalID, string fiuTemplate1, string fiuTemplate2, string fiuTemplate3, string fiuTemplate4)
        {
            _fingerprints[personalID] = new[] { fiuTemplate1, fiuTemplate2, fiuTemplate3, fiuTemplate4 };
            Record("FingerprintUpdate", personalID, fiuTemplate1, fiuTemplate2, fiuTemplate3, fiuTemplate4);
            return FingerprintUpdateResultState.Success;
        }

        public FingerprintDeletePersonResultState FingerprintDeletePerson(string personalID)
        {
            Record("FingerprintDeletePerson", personalID);
            return _fingerprints.Remove(personalID) ? FingerprintDeletePersonResultState.Success : FingerprintDeletePersonResultState.Failed;
        }

        private void Record(string command, params object[] arguments)
        {
            var parts = new[] { command }.Concat(arguments.Select(x => x is byte[] ? BitConverter.ToString((byte[])x) : (x ?? "null").ToString()));
            ReceivedCommands.Add(string.Join(" ", parts));
        }
    }

    public class GATSTX70 : Terminal
    {
        public BalancesRequestGATSTX70Handler BalancesRequest;
        public BookingGATSTX70Handler Booking;
        public BookingRequestGATSTX70Handler BookingRequest;
        public FingerprintEnrollmentGATSTX70Handler FingerprintEnrollment;
        public FingerprintRequestGATSTX70Handler FingerprintRequest;
        public VerifyInfoGATSTX70Handler VerifyInfo;

        public GATSTX70(TerminalDefinition terminalDefinition) : base(terminalDefinition)
        {
        }
    }
}

namespace LORRIVEX.Comms.Devices.Access.EventArguments
{
    public class VerifyInfoGATSTX70EventArgs : EventArgs
    {
        public string ID { get; set; }

        public string Error { get; set; }
    }

    public class FingerprintRequestGATSTX70EventArgs : EventArgs
    {
        public string ItemID { get; set; }
    }

    public class FingerprintEnrollmentGATSTX70EventArgs : EventArgs
    {
        public string ItemID { get; set; }

        public string Threshold { get; set; }
    }

    public class BookingRequestGATSTX70EventArgs : EventArgs
    {
        public DateTime DateTime { get; set; }

        public string ItemID { get; set; }

        public string BookingCode { get; set; }

        public string ReasonCode { get; set; }
    }

    public class BookingGATSTX70EventArgs : EventArgs
    {
        public DateTime DateTime { get; set; }

        public string CardNo { get; set; }

        public string BookingCode { get; set; }

        public string ReasonCode { get; set; }
    }

    public class BalancesRequestGATSTX70EventArgs : EventArgs
    {
        public string ItemID { get; set; }
    }
}

namespace LORRIVEX.Comms.Devices.Access.Results
{
    public enum FingerprintRequestResultState
    {
    }

    public enum FingerprintEnrollmentResultState
    {
    }

    public enum BookingRequestResultState
    {
    }

    public enum BalancesRequestResultState
    {
    }

    public class VerifyInfoGATSTX70Result
    {
        public string ID { get; set; }

        public string Info1 { get; set; }
    }

    public class FingerprintRequestGATSTX70Result
    {
        public FingerprintRequestResultState State { get; set; }

        public string PersonalID { get; set; }
    }

    public class FingerprintEnrollmentGATSTX70Result
    {
        public FingerprintEnrollmentResultState State { get; set; }
    }

    public class BookingRequestGATSTX70Result
    {
        public BookingRequestResultState State { get; set; }

        public string ID { get; set; }
    }

    public class BookingGATSTX70Result
    {
        public bool Success { get; set; }
    }

    public class BalancesRequestGATSTX70Result
    {
        public BalancesRequestResultState State { get; set; }

        public string DisplayText { get; set; }
    }
}

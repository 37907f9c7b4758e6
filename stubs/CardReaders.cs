// Stand-in for the LORRIVEX card readers/writers library (LORRIVEX.Comms.Devices.CardReader and
// .CardReadersHelper); it is not that library and drives no reader. A writer on a COM port or a
// serial number records its opening with how it is reached (the 5310 also opens the communication
// it was given), commands are recorded in ReceivedCommands, and events are public delegates a test
// can invoke.
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIVEX.Comms.Devices.CardReadersHelper;
using LORRIVEX.Comms.Serial;

namespace LORRIVEX.Comms.Devices.CardReadersHelper
{
    public class CardDetectedEventArgs : EventArgs
    {
        public string CardUniqueNumber { get; set; }
    }
}

namespace LORRIVEX.Comms.Devices.CardReader
{
    public delegate void CardLostHandler(object sender);

    public interface ICardReader
    {
        string UniqueId { get; set; }

        bool AutoScanEnabled { get; set; }

        EventHandler<CardDetectedEventArgs> CardDetected { get; set; }

        CardLostHandler CardLost { get; set; }

        void OpenDevice();

        void CloseDevice();

        void BeginFindCard(string key, byte[] sector, byte[] blockZero);

        void ModuleChanged();

        void SendUpgrade(byte[] stxTerminalBytes);
    }

    /// <summary>
    /// What every writer model of this stand-in shares.
    /// </summary>
    public abstract class LORRIVEXWriter : ICardReader
    {
        private readonly string _connection;

        public EventHandler ConnectionLost;
        public EventHandler ConnectionRecovered;

        protected LORRIVEXWriter(string connection)
        {
            _connection = connection;
            ReceivedCommands = new List<string>();
        }

        public List<string> ReceivedCommands { get; private set; }

        /// <summary>How the writer was built to be reached: "COM{port} {baud}" or "SN {serial number}".</summary>
        public string Connection
        {
            get { return _connection; }
        }

        public string UniqueId { get; set; }

        public bool AutoScanEnabled { get; set; }

        public string MasterKey { get; set; }

        public EventHandler<CardDetectedEventArgs> CardDetected { get; set; }

        public CardLostHandler CardLost { get; set; }

        public virtual void OpenDevice()
        {
            Record("OpenDevice", _connection);
        }

        public virtual void CloseDevice()
        {
            Record("CloseDevice");
        }

        public void BeginFindCard(string key, byte[] sector, byte[] blockZero)
        {
            Record("BeginFindCard", key, sector, blockZero);
        }

        public void ModuleChanged()
        {
            Record("ModuleChanged");
        }

        public void SendUpgrade(byte[] stxTerminalBytes)
        {
            Record("SendUpgrade", stxTerminalBytes);
        }

        protected static string DescribeComPort(int comPort, int baud)
        {
            return string.Format("COM{0} {1}", comPort, baud);
        }

        protected static string DescribeSerialNumber(string serialNumber)
        {
            return "SN " + serialNumber;
        }

        private void Record(string command, params object[] arguments)
        {
            var parts = new[] { command }.Concat(arguments.Select(x => x is byte[] ? BitConverter.ToString((byte[])x) : (x ?? "null").ToString()));
            ReceivedCommands.Add(string.Join(" ", parts));
        }
    }

    public class LORRIVEXWriter5200 : LORRIVEXWriter
    {
        public LORRIVEXWriter5200(byte comPort, int baud) : base(DescribeComPort(comPort, baud))
        {
        }
    }

    public class LORRIVEXWriter5250 : LORRIVEXWriter
    {
        public LORRIVEXWriter5250(byte comPort, int baud) : base(DescribeComPort(comPort, baud))
        {
        }

        public LORRIVEXWriter5250(string serialNumber) : base(DescribeSerialNumber(serialNumber))
        {
        }
    }

    public class LORRIVEXWriter5300 : LORRIVEXWriter
    {
        public LORRIVEXWriter5300(byte comPort, int baud) : base(DescribeComPort(comPort, baud))
        {
        }

        public LORRIVEXWriter5300(string serialNumber) : base(DescribeSerialNumber(serialNumber))
        {
        }
    }

    /// <summary>
    /// Works through the communication it is given, which it opens and closes.
    /// </summary>
    public class LORRIVEXWriter5310 : LORRIVEXWriter
    {
        private readonly ICommunication _communication;

        public LORRIVEXWriter5310(ICommunication communication)
            : base(communication is Serial_Client ? DescribeComPort((communication as Serial_Client).PortNumber, (communication as Serial_Client).BaudRate) : communication.GetType().Name)
        {
            _communication = communication;
        }

        public override void OpenDevice()
        {
            base.OpenDevice();
            _communication.Open();
        }

        public override void CloseDevice()
        {
            _communication.Close();
            base.CloseDevice();
        }
    }

    public class LORRIVEXWriter5350 : LORRIVEXWriter
    {
        public LORRIVEXWriter5350(byte comPort, int baud) : base(DescribeComPort(comPort, baud))
        {
        }

        public LORRIVEXWriter5350(string serialNumber) : base(DescribeSerialNumber(serialNumber))
        {
        }
    }

    public class LORRIVEXWriter6000F : LORRIVEXWriter
    {
        public LORRIVEXWriter6000F(byte comPort, int baud) : base(DescribeComPort(comPort, baud))
        {
        }

        public LORRIVEXWriter6000F(string serialNumber) : base(DescribeSerialNumber(serialNumber))
        {
        }

        public byte LockerSegmentSector { get; set; }
    }

    public class LORRIVEXWriter6000ISO : LORRIVEXWriter
    {
        public LORRIVEXWriter6000ISO(byte comPort, int baud) : base(DescribeComPort(comPort, baud))
        {
        }

        public LORRIVEXWriter6000ISO(string serialNumber) : base(DescribeSerialNumber(serialNumber))
        {
        }

        public byte LockerSegmentBlock { get; set; }
    }
}

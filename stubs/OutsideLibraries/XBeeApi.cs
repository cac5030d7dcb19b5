// Stand-in for the outside library MFToolkit.Net.XBee (no registry serves it): the XBee API frames,
// addresses and AT commands that LaunchPad.Core sends and reads, written from its callers and from
// Digi's public API frame format (802.15.4 modules). Only the members the callers use are here.
using System;
using System.Text;
using System.Threading;

namespace MFToolkit.Net.XBee
{
    /// <summary>
    /// A 64-bit serial number. A class with a settable Value, so Node can be saved as XML.
    /// </summary>
    public class XBeeAddress64
    {
        public XBeeAddress64()
        {
        }

        public XBeeAddress64(ulong value)
        {
            Value = value;
        }

        public ulong Value { get; set; }

        public override string ToString()
        {
            return Value.ToString("X16");
        }
    }

    /// <summary>
    /// A 16-bit network address (MY).
    /// </summary>
    public class XBeeAddress16
    {
        public XBeeAddress16()
        {
        }

        public XBeeAddress16(ushort value)
        {
            Value = value;
        }

        public ushort Value { get; set; }

        public override string ToString()
        {
            return Value.ToString("X4");
        }
    }

    internal static class BigEndian
    {
        public static void Write(byte[] buffer, int offset, ulong value, int size)
        {
            for (int i = size - 1; i >= 0; i--, value >>= 8)
                buffer[offset + i] = (byte)value;
        }

        public static ulong Read(byte[] buffer, int offset, int size)
        {
            ulong value = 0;
            for (int i = 0; i < size; i++)
                value = (value << 8) | buffer[offset + i];
            return value;
        }
    }

    /// <summary>
    /// A request frame. Its frame ID (1 to 255, never 0, so every request gets an answer) is
    /// taken when it is made.
    /// </summary>
    public abstract class XBeeRequest
    {
        private static int _lastFrameID;

        protected XBeeRequest()
        {
            int id = Interlocked.Increment(ref _lastFrameID);
            FrameID = (byte)((id - 1) % 255 + 1);
        }

        public byte FrameID { get; private set; }

        /// <summary>
        /// The frame data: the API identifier, then the frame's fields.
        /// </summary>
        public abstract byte[] GetFrameData();
    }

    /// <summary>
    /// A local AT command (API 0x08): frame ID, the two command letters, the parameter.
    /// </summary>
    public class AtCommand : XBeeRequest
    {
        protected internal AtCommand(string command, byte[] parameter)
        {
            Command = command;
            Parameter = parameter ?? new byte[0];
        }

        public string Command { get; private set; }

        public byte[] Parameter { get; private set; }

        public override byte[] GetFrameData()
        {
            var data = new byte[4 + Parameter.Length];
            data[0] = 0x08;
            data[1] = FrameID;
            Encoding.ASCII.GetBytes(Command, 0, 2, data, 2);
            Parameter.CopyTo(data, 4);
            return data;
        }
    }

    public class NodeDiscoverCommand : AtCommand
    {
        public NodeDiscoverCommand()
            : base("ND", null)
        {
        }
    }

    /// <summary>
    /// DIOn configuration values of the D0 to D8 commands.
    /// </summary>
    public enum DIOnMode : byte
    {
        /// <summary>The pin disabled, as it leaves the factory.</summary>
        Default = 0,
        /// <summary>The pin a digital output, driven high.</summary>
        Pullup = 5
    }

    public class DIOnCommand : AtCommand
    {
        public DIOnCommand(uint pin, DIOnMode mode)
            : base("D" + pin, new[] { (byte)mode })
        {
        }
    }

    public class NodeIdentifierCommand : AtCommand
    {
        public NodeIdentifierCommand(string identifier)
            : base("NI", Encoding.ASCII.GetBytes(identifier))
        {
        }
    }

    public class ApplyChangesCommand : AtCommand
    {
        public ApplyChangesCommand()
            : base("AC", null)
        {
        }
    }

    /// <summary>
    /// An AT command for a remote module (API 0x17): frame ID, 64-bit and 16-bit destination,
    /// options (0x02 applies the change at once), the command letters and parameter.
    /// </summary>
    public class RemoteAtRequest : XBeeRequest
    {
        private readonly XBeeAddress64 _address;
        private readonly XBeeAddress16 _shortAddress;
        private readonly bool _applyChanges;
        private readonly AtCommand _command;

        public RemoteAtRequest(XBeeAddress64 address, XBeeAddress16 shortAddress, bool applyChanges, AtCommand command)
        {
            _address = address;
            _shortAddress = shortAddress;
            _applyChanges = applyChanges;
            _command = command;
        }

        public override byte[] GetFrameData()
        {
            byte[] parameter = _command.Parameter;
            var data = new byte[15 + parameter.Length];
            data[0] = 0x17;
            data[1] = FrameID;
            BigEndian.Write(data, 2, _address.Value, 8);
            BigEndian.Write(data, 10, _shortAddress.Value, 2);
            data[12] = (byte)(_applyChanges ? 0x02 : 0x00);
            Encoding.ASCII.GetBytes(_command.Command, 0, 2, data, 13);
            parameter.CopyTo(data, 15);
            return data;
        }
    }

    /// <summary>
    /// Data for a remote module by its 64-bit address (API 0x00): frame ID, destination, options,
    /// the data.
    /// </summary>
    public class TxRequest64 : XBeeRequest
    {
        private readonly XBeeAddress64 _address;
        private readonly byte[] _data;

        public TxRequest64(XBeeAddress64 address, byte[] data)
        {
            _address = address;
            _data = data;
        }

        public override byte[] GetFrameData()
        {
            var data = new byte[11 + _data.Length];
            data[0] = 0x00;
            data[1] = FrameID;
            BigEndian.Write(data, 2, _address.Value, 8);
            _data.CopyTo(data, 11);
            return data;
        }
    }

    /// <summary>
    /// A received frame. Frames of other API identifiers than the three below stay of this type.
    /// </summary>
    public class XBeeResponse
    {
        internal static XBeeResponse Parse(byte[] frameData)
        {
            switch (frameData[0])
            {
                case 0x88:
                    return new AtCommandResponse(frameData, 2);
                case 0x97:
                    return new AtCommandResponse(frameData, 12);
                case 0x89:
                    return new TxStatusResponse(frameData);
                default:
                    return new XBeeResponse();
            }
        }
    }

    public interface IAtCommandResponse
    {
        /// <summary>The two command letters.</summary>
        string Command { get; }

        /// <summary>The data bytes after the status.</summary>
        byte[] Value { get; }
    }

    /// <summary>
    /// A local (0x88) or remote (0x97) AT command response: frame ID, for a remote one its 64-bit
    /// and 16-bit source, the command letters, the status and the data.
    /// </summary>
    public class AtCommandResponse : XBeeResponse, IAtCommandResponse
    {
        internal AtCommandResponse(byte[] frameData, int commandOffset)
        {
            FrameID = frameData[1];
            Command = Encoding.ASCII.GetString(frameData, commandOffset, 2);
            Value = new byte[frameData.Length - commandOffset - 3];
            Array.Copy(frameData, commandOffset + 3, Value, 0, Value.Length);
        }

        public byte FrameID { get; private set; }

        public string Command { get; private set; }

        public byte[] Value { get; private set; }
    }

    public enum TxStatusType : byte
    {
        Success = 0,
        NoAck = 1,
        CcaFailure = 2,
        Purged = 3
    }

    /// <summary>
    /// The TX status (0x89) of a request: frame ID and status.
    /// </summary>
    public class TxStatusResponse : XBeeResponse
    {
        internal TxStatusResponse(byte[] frameData)
        {
            FrameID = frameData[1];
            Status = (TxStatusType)frameData[2];
        }

        public byte FrameID { get; private set; }

        public TxStatusType Status { get; private set; }
    }

    /// <summary>
    /// One node of a node discovery: the 802.15.4 ND record MY (2 bytes), SH and SL (4 each),
    /// DB (1, the signal strength) and NI (text up to a 0 byte).
    /// </summary>
    public class NodeDiscover
    {
        public XBeeAddress16 ShortAddress { get; private set; }

        public XBeeAddress64 SerialNumber { get; private set; }

        public byte SignalStrength { get; private set; }

        public string NodeIdentifier { get; private set; }

        public static NodeDiscover Parse(IAtCommandResponse response)
        {
            byte[] value = response.Value;
            int end = Array.IndexOf(value, (byte)0, 11);
            return new NodeDiscover
            {
                ShortAddress = new XBeeAddress16((ushort)BigEndian.Read(value, 0, 2)),
                SerialNumber = new XBeeAddress64(BigEndian.Read(value, 2, 8)),
                SignalStrength = value[10],
                NodeIdentifier = Encoding.ASCII.GetString(value, 11, (end < 0 ? value.Length : end) - 11)
            };
        }
    }
}

// Stand-in for the XBee radio network (these machines have no radios): the coordinator modem and
// the remote field units, each with its XBee pins and its SC18IM700 bridge. It reads API frames
// from the radio end of a serial line and answers as the radios would, and reports each change of a
// node's state as one line of text. Written from Digi's public API frame format and NXP's public
// SC18IM700 datasheet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MFToolkit.Net.XBee;

namespace XBeeRadio
{
    /// <summary>
    /// One remote field unit as the network sees it.
    /// </summary>
    public class RadioNode
    {
        public RadioNode(ulong serialNumber, ushort shortAddress, byte signalStrength, string name)
        {
            SerialNumber = serialNumber;
            ShortAddress = shortAddress;
            SignalStrength = signalStrength;
            Name = name;
        }

        public ulong SerialNumber { get; private set; }

        public ushort ShortAddress { get; private set; }

        public byte SignalStrength { get; private set; }

        /// <summary>
        /// The node identifier (NI).
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// The configuration byte of each XBee pin D0 to D8.
        /// </summary>
        public readonly byte[] PinModes = new byte[9];

        /// <summary>
        /// The bridge's port configuration registers: PortConf1 (GPIO0 to 3), PortConf2 (GPIO4 to 7).
        /// </summary>
        public byte PortConf1 { get; internal set; }

        public byte PortConf2 { get; internal set; }

        /// <summary>
        /// The bridge's eight GPIO outputs, GPIO0 on bit 0.
        /// </summary>
        public byte Outputs { get; internal set; }
    }

    public class Radio
    {
        private const byte AtResponse = 0x88, TxStatus = 0x89, RemoteAtResponse = 0x97;
        private const byte Ok = 0, RemoteCommandFailed = 4, NoAck = 1;
        private const byte PortConf1Register = 0x02, PortConf2Register = 0x03;

        private Stream _output;

        public Radio(IEnumerable<RadioNode> nodes)
        {
            Nodes = nodes.ToList();
        }

        public IList<RadioNode> Nodes { get; private set; }

        /// <summary>
        /// One line per change of a node's state, such as "Alpha: outputs 00000100".
        /// </summary>
        public event Action<string> Changed;

        /// <summary>
        /// Reads a nodes file: one node a line, its serial (hex), address (hex), signal strength
        /// and name; blank lines and lines starting with # are skipped.
        /// </summary>
        public static List<RadioNode> ReadNodes(string path)
        {
            var nodes = new List<RadioNode>();
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] fields = line.Split(new[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);
                nodes.Add(new RadioNode(
                    ulong.Parse(fields[0], NumberStyles.HexNumber),
                    ushort.Parse(fields[1], NumberStyles.HexNumber),
                    byte.Parse(fields[2]),
                    fields[3].Trim()));
            }
            return nodes;
        }

        /// <summary>
        /// Answers frames until the line closes.
        /// </summary>
        public void Run(Stream input, Stream output)
        {
            _output = output;
            try
            {
                byte[] frame;
                while ((frame = ApiFrame.Read(input)) != null)
                    Handle(frame);
            }
            catch (IOException)
            {
            }
        }

        private void Handle(byte[] frame)
        {
            switch (frame[0])
            {
                case 0x08:
                    LocalCommand(frame[1], Encoding.ASCII.GetString(frame, 2, 2));
                    break;
                case 0x17:
                    RemoteCommand(frame);
                    break;
                case 0x00:
                    Transmit(frame);
                    break;
            }
        }

        /// <summary>
        /// ND answers with one record per node, then with no data; other commands just get OK.
        /// </summary>
        private void LocalCommand(byte frameId, string command)
        {
            if (command == "ND")
            {
                foreach (RadioNode node in Nodes)
                {
                    var record = new List<byte>();
                    record.AddRange(BigEndian(node.ShortAddress, 2));
                    record.AddRange(BigEndian(node.SerialNumber, 8));
                    record.Add(node.SignalStrength);
                    record.AddRange(Encoding.ASCII.GetBytes(node.Name));
                    record.Add(0);
                    Send(Frame(AtResponse, frameId, Encoding.ASCII.GetBytes(command), new[] { Ok }, record));
                }
            }
            Send(Frame(AtResponse, frameId, Encoding.ASCII.GetBytes(command), new[] { Ok }));
        }

        /// <summary>
        /// Frame ID, 64-bit and 16-bit address, options, command, parameter.
        /// </summary>
        private void RemoteCommand(byte[] frame)
        {
            RadioNode node = Find(frame);
            string command = Encoding.ASCII.GetString(frame, 13, 2);
            byte[] parameter = frame.Skip(15).ToArray();

            if (node != null)
            {
                int pin;
                if (command[0] == 'D' && int.TryParse(command.Substring(1), out pin) && pin < node.PinModes.Length && parameter.Length == 1)
                {
                    if (node.PinModes[pin] != parameter[0])
                    {
                        node.PinModes[pin] = parameter[0];
                        Report(node, String.Format("D{0} mode {1}", pin, parameter[0]));
                    }
                }
                else if (command == "NI")
                {
                    string name = Encoding.ASCII.GetString(parameter);
                    if (node.Name != name)
                    {
                        Report(node, "name " + name);
                        node.Name = name;
                    }
                }
                else if (command == "AC")
                {
                    Report(node, "changes applied");
                }
            }

            Send(Frame(RemoteAtResponse, frame[1], frame.Skip(2).Take(10), Encoding.ASCII.GetBytes(command),
                new[] { node != null ? Ok : RemoteCommandFailed }));
        }

        /// <summary>
        /// Frame ID, 64-bit address, options, data. The data goes to the node's bridge.
        /// </summary>
        private void Transmit(byte[] frame)
        {
            RadioNode node = Find(frame);
            if (node != null)
                Bridge(node, frame.Skip(11).ToArray());
            Send(Frame(TxStatus, frame[1], new[] { node != null ? Ok : NoAck }));
        }

        /// <summary>
        /// The bridge's UART commands: 'W' register value [register value ...] 'P' writes
        /// registers, 'O' state 'P' writes the GPIO outputs.
        /// </summary>
        private void Bridge(RadioNode node, byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == 'W')
                {
                    for (i++; i + 1 < data.Length && data[i] != 'P'; i += 2)
                        WriteRegister(node, data[i], data[i + 1]);
                }
                else if (data[i] == 'O' && i + 1 < data.Length)
                {
                    byte outputs = data[++i];
                    if (node.Outputs != outputs)
                    {
                        node.Outputs = outputs;
                        Report(node, "outputs " + Convert.ToString(outputs, 2).PadLeft(8, '0'));
                    }
                }
            }
        }

        private void WriteRegister(RadioNode node, byte register, byte value)
        {
            if (register == PortConf1Register && node.PortConf1 != value)
            {
                node.PortConf1 = value;
                Report(node, String.Format("PortConf1 0x{0:X2}", value));
            }
            else if (register == PortConf2Register && node.PortConf2 != value)
            {
                node.PortConf2 = value;
                Report(node, String.Format("PortConf2 0x{0:X2}", value));
            }
        }

        private RadioNode Find(byte[] frame)
        {
            ulong address = 0;
            for (int i = 2; i < 10; i++)
                address = (address << 8) | frame[i];
            return Nodes.FirstOrDefault(n => n.SerialNumber == address);
        }

        private void Report(RadioNode node, string change)
        {
            var changed = Changed;
            if (changed != null)
                changed(node.Name + ": " + change);
        }

        private static IEnumerable<byte> BigEndian(ulong value, int size)
        {
            return Enumerable.Range(0, size).Select(i => (byte)(value >> (8 * (size - 1 - i))));
        }

        private static byte[] Frame(byte apiId, byte frameId, params IEnumerable<byte>[] fields)
        {
            return new[] { apiId, frameId }.Concat(fields.SelectMany(f => f)).ToArray();
        }

        private void Send(byte[] frameData)
        {
            byte[] frame = ApiFrame.Build(frameData);
            _output.Write(frame, 0, frame.Length);
            _output.Flush();
        }
    }
}

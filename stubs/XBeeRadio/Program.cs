// Stand-in for the XBee radio network (these machines have no radios); see Radio.cs.
// Usage: mono XBeeRadio.exe <radio end of the serial line> <nodes file>
using System;
using System.IO;

namespace XBeeRadio
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: XBeeRadio.exe <serial line> <nodes file>");
                return 2;
            }

            var radio = new Radio(Radio.ReadNodes(args[1]));
            foreach (RadioNode node in radio.Nodes)
                Console.WriteLine("{0}: serial {1:X16}, address {2:X4}, signal {3}", node.Name, node.SerialNumber, node.ShortAddress, node.SignalStrength);
            radio.Changed += Console.WriteLine;

            // One stream to read and another to write: under Mono a single read-write stream on a
            // pseudo-terminal sends back out what it reads.
            using (var input = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var output = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
            {
                Console.WriteLine("Radio network on {0}: {1} nodes", args[0], radio.Nodes.Count);
                radio.Run(input, output);
            }
            return 0;
        }
    }
}

// The library's short example: it does the host program's part. It points XBeeIO at the modem,
// makes a show, discovers the nodes, assigns the tracks to them, arms, fires one effect on and off,
// disarms, writes the product library and the show to one XML file, reads that file back and
// prints what it holds.
// Usage: mono Example.exe <serial port of the modem> <show file>
using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using LaunchPad.Core;

namespace LaunchPad.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example.exe <serial port> <show file>");
                return 2;
            }

            // XBeeIO raises discovery events on the dispatcher of the thread that makes it; under
            // Mono that thread's dispatcher must be read first.
            Dispatcher.CurrentDispatcher.ToString();
            XBeeIO.Instance.SerialPortName = args[0];

            var comet = new Product("Comet") { LeadIn = TimeSpan.FromSeconds(1.5), LeadOut = TimeSpan.FromSeconds(2) };
            var mine = new Product("Mine") { LeadIn = TimeSpan.FromSeconds(0.5), LeadOut = TimeSpan.FromSeconds(1) };
            ProductFactory.Instance.AddProduct(comet);
            ProductFactory.Instance.AddProduct(mine);

            var field = new Field();
            EffectTrack cometTrack = comet.CreateEffect(), mineTrack = mine.CreateEffect();
            cometTrack.AddEvent(TimeSpan.FromSeconds(10));
            cometTrack.AddEvent(TimeSpan.FromSeconds(25));
            mineTrack.AddEvent(TimeSpan.FromSeconds(15));
            field.Tracks.Add(cometTrack);
            field.Tracks.Add(mineTrack);
            field.Inventory.Single(line => line.Product == comet).Total = 10;
            field.Inventory.Single(line => line.Product == mine).Total = 4;

            if (XBeeIO.Instance.IsAvailable)
            {
                Discover(field);
                var nodes = field.Nodes.Where(n => n.ConnectionState == ConnectionState.Connected).ToList();
                if (nodes.Any())
                {
                    mineTrack.Port = EffectPort.P3;
                    nodes.First().Effects.Add(cometTrack);
                    nodes.Last().Effects.Add(mineTrack);

                    field.IsArmed = true;
                    Console.WriteLine("Armed; firing {0}", cometTrack.Address);
                    cometTrack.IsHot = true;
                    Thread.Sleep(1000);
                    cometTrack.IsHot = false;
                    field.IsArmed = false;
                    Console.WriteLine("Disarmed");
                }
            }
            else
            {
                Console.WriteLine("No XBee modem answers on {0}; the show is written without a network.", args[0]);
            }

            using (XmlWriter writer = XmlWriter.Create(args[1], new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartElement("LaunchPadShow");
                new XmlSerializer(typeof(ProductCollection)).Serialize(writer, ProductFactory.Products);
                new XmlSerializer(typeof(Field)).Serialize(writer, field);
                writer.WriteEndElement();
            }

            // The products are registered before the show is read, so its tracks find them.
            Field loaded;
            using (XmlReader reader = XmlReader.Create(args[1]))
            {
                reader.ReadToDescendant("ArrayOfProduct");
                ProductFactory.Products = (ProductCollection)new XmlSerializer(typeof(ProductCollection)).Deserialize(reader);
                reader.MoveToContent();
                loaded = (Field)new XmlSerializer(typeof(Field)).Deserialize(reader);
            }
            Discover(loaded);

            Console.WriteLine("Read back from {0}:", args[1]);
            foreach (Node node in loaded.Nodes)
                Console.WriteLine("  Node {0}: serial {1}, address {2}, signal {3}, {4}",
                    node.Name, node.SerialNumber, node.ShortAddress, node.SignalStrength, node.ConnectionState);
            foreach (EffectTrack track in loaded.Tracks.OfType<EffectTrack>())
                Console.WriteLine("  Track {0}: events at {1}", track.Description,
                    String.Join(", ", track.Timeline.Select(e => e.Time.TotalSeconds + " s")));
            foreach (ProductInfo line in loaded.Inventory)
                Console.WriteLine("  Inventory {0}: total {1}, in show {2}, in stock {3}", line.Product.Name, line.Total, line.InShow, line.InStock);
            return 0;
        }

        /// <summary>
        /// Resets the field and, when a modem answers, pumps the dispatcher until discovery ends.
        /// </summary>
        private static void Discover(Field field)
        {
            bool complete = !XBeeIO.Instance.IsAvailable;
            EventHandler onComplete = (sender, e) => complete = true;
            XBeeIO.Instance.NodeDiscoveryComplete += onComplete;
            field.Reset();
            DateTime deadline = DateTime.UtcNow.AddSeconds(10);
            while (!complete && DateTime.UtcNow < deadline)
            {
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(10);
            }
            XBeeIO.Instance.NodeDiscoveryComplete -= onComplete;
        }
    }
}

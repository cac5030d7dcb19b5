using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using LaunchPad.Core;
using MFToolkit.Net.XBee;
using XBeeRadio;
using Xunit;

namespace LaunchPad.Core.Tests
{
    /// <summary>
    /// The node jobs through Field, Node, EffectTrack and XBeeIO against the XBee radio stand-in.
    /// </summary>
    public class NetworkTests
    {
        private const ulong AlphaSerial = 0x0013A20040A1B201, BravoSerial = 0x0013A20040A1B202;

        private static StandIn StartNetwork()
        {
            // Each RadioNode takes a serial, a short address, a value that discovery reports back
            // as SignalStrength, and a name.
            var network = new StandIn(new RadioNode(AlphaSerial, 0x1001, 40, "Alpha"), new RadioNode(BravoSerial, 0x1002, 52, "Bravo"));
            XBeeIO.Instance.SerialPortName = network.HostPath;
            return network;
        }

        private static void Discover(Field field)
        {
            // Discovery runs on the dispatcher, so this flag is only ever set while PumpUntil
            // pumps.
            bool complete = false;
            EventHandler onComplete = (sender, e) => complete = true;
            XBeeIO.Instance.NodeDiscoveryComplete += onComplete;
            try
            {
                // Resetting the field starts a node discovery, which raises NodeDiscoveryComplete
                // when it is done.
                field.Reset();
                DispatcherThread.PumpUntil(() => complete);
            }
            finally
            {
                // The handler is removed because XBeeIO outlives each test; a leftover handler
                // would fire in later tests.
                XBeeIO.Instance.NodeDiscoveryComplete -= onComplete;
            }
        }

        /// <summary>
        /// Runs the test on a new field whose nodes were discovered on a new stand-in network.
        /// </summary>
        private static void OnDiscoveredField(Action<StandIn, Field> test)
        {
            DispatcherThread.Run(() =>
            {
                // The network is disposed after the test body, which stops socat and leaves XBeeIO
                // on no modem.
                using (StandIn network = StartNetwork())
                {
                    var field = new Field();
                    Discover(field);
                    test(network, field);
                }
            });
        }

        /// <summary>
        /// This is the POSIX readlink call. It returns the byte count written, or −1 on failure,
        /// and does not add a terminating NUL.
        /// </summary>
        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>
        /// Where a symbolic link points, or null.
        /// </summary>
        private static string LinkTarget(string path)
        {
            var buffer = new byte[4096];
            int length = readlink(path, buffer, buffer.Length);
            // Decoding exactly length bytes is needed because the buffer has no terminator.
            return length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, length);
        }

        private static Node NodeOf(Field field, ulong serial)
        {
            // Single fails if discovery produced no node with this serial, or more than one.
            return field.Nodes.Single(n => n.SerialNumber.Value == serial);
        }

        [Fact]
        public void ChoosingThePortFindsTheModemOnlyWhereOneAnswers()
        {
            DispatcherThread.Run(() =>
            {
                // No device exists at this path, so no modem answers there.
                XBeeIO.Instance.SerialPortName = "/tmp/launchpad-tests-nothing-here";
                Assert.False(XBeeIO.Instance.IsAvailable);

                using (StandIn network = StartNetwork())
                {
                    Assert.True(XBeeIO.Instance.IsAvailable);

                    // Another choice closes the modem's port: no file of this process is open on it.
                    string modem = LinkTarget(network.HostPath);
                    XBeeIO.Instance.SerialPortName = StandIn.NoModem;
                    // Choosing NoModem must have closed the port, so no open descriptor still
                    // resolves to the modem's device.
                    Assert.DoesNotContain(modem, Directory.GetFileSystemEntries("/proc/self/fd").Select(LinkTarget));
                }
            });
        }

        [Fact]
        public void DiscoveryAddsNetworkNodesDropsMissingOnesAndBindsTracks()
        {
            DispatcherThread.Run(() =>
            {
                using (StartNetwork())
                {
                    var field = new Field();
                    var stale = new Node { Name = "Gone", SerialNumber = new XBeeAddress64(0x42), ShortAddress = new XBeeAddress16(0x42) };
                    stale.ConnectionState = ConnectionState.Connected;
                    field.Nodes.Add(stale);
                    // The track names its node by the serial's decimal text; discovery binds it to
                    // the matching node.
                    var track = new EffectTrack { NodeId = AlphaSerial.ToString() };
                    field.Tracks.Add(track);

                    Discover(field);

                    Node alpha = NodeOf(field, AlphaSerial);
                    Assert.Equal(0x1001, alpha.ShortAddress.Value);
                    Assert.Equal("Alpha", alpha.NodeIdentifier);
                    Assert.Equal("Alpha", alpha.Name);
                    Assert.Equal(40, alpha.SignalStrength);
                    Assert.Equal(ConnectionState.Connected, alpha.ConnectionState);
                    Assert.Equal(52, NodeOf(field, BravoSerial).SignalStrength);
                    Assert.Equal(ConnectionState.Disconnected, stale.ConnectionState);
                    // The track is bound to the very node object discovery produced.
                    Assert.Same(alpha, track.Node);
                }
            });
        }

        [Fact]
        public void FiringAnEffectSwitchesItsOutputAndTheStatusSetsTheConnection()
        {
            OnDiscoveredField((network, field) =>
            {
                Node alpha = NodeOf(field, AlphaSerial);
                // Each port is one bit of the node's outputs: P2 gives 0x04 and P5 gives 0x20.
                var track = new EffectTrack { Port = EffectPort.P2 };
                field.Tracks.Add(track);
                alpha.Effects.Add(track);
                // Marking the node Updating lets the later status reply prove it is set back to
                // Connected.
                alpha.ConnectionState = ConnectionState.Updating;

                track.IsHot = true;
                DispatcherThread.PumpUntil(() => network["Alpha"].Outputs == 0x04);
                // Switching an output also writes both port configuration registers on the radio.
                Assert.Equal(0xAA, network["Alpha"].PortConf1);
                Assert.Equal(0xAA, network["Alpha"].PortConf2);
                DispatcherThread.PumpUntil(() => alpha.ConnectionState == ConnectionState.Connected);

                track.Port = EffectPort.P5;
                DispatcherThread.PumpUntil(() => network["Alpha"].Outputs == 0x20);

                track.IsHot = false;
                DispatcherThread.PumpUntil(() => network["Alpha"].Outputs == 0x00);
                Assert.Contains("Alpha: outputs 00100000", network.Lines);

                // Sending to a node that is not on the network fails, and that failure turns its
                // state to Disconnected.
                var unknown = new Node { Name = "Unknown", SerialNumber = new XBeeAddress64(0x42), ShortAddress = new XBeeAddress16(0x42) };
                unknown.ConnectionState = ConnectionState.Connected;
                unknown.SetEffectState(EffectPort.P0, true);
                DispatcherThread.PumpUntil(() => unknown.ConnectionState == ConnectionState.Disconnected);

                // With the modem's port closed and no port answering the scan, nothing is sent.
                XBeeIO.Instance.Dispose();
                // No assertion follows; the test only needs this change not to throw with no
                // modem.
                track.IsHot = true;
            });
        }

        [Fact]
        public void ArmingSetsEachNodesArmPinAndTheNodeReportsArmed()
        {
            OnDiscoveredField((network, field) =>
            {
                var changed = new List<string>();
                NodeOf(field, AlphaSerial).PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

                field.IsArmed = true;
                // Arming sets every node's arm pin to pull-up.
                DispatcherThread.PumpUntil(() => network.Radio.Nodes.All(n => n.PinModes[(int)AuxPort.Arm] == (byte)DIOnMode.Pullup));
                Assert.All(field.Nodes, node => Assert.Equal(ConnectionState.Armed, node.ConnectionState));
                // The node raised PropertyChanged for both its armed flag and its connection
                // state.
                Assert.Contains("IsArmed", changed);
                Assert.Contains("ConnectionState", changed);

                field.IsArmed = false;
                // Disarming puts the arm pin back to the default mode.
                DispatcherThread.PumpUntil(() => network.Radio.Nodes.All(n => n.PinModes[(int)AuxPort.Arm] == (byte)DIOnMode.Default));
                Assert.All(field.Nodes, node => Assert.Equal(ConnectionState.Connected, node.ConnectionState));
            });
        }

        [Fact]
        public void SelectingANodeLightsItsIdentityPin()
        {
            OnDiscoveredField((network, field) =>
            {
                RadioNode bravo = network["Bravo"];

                NodeOf(field, BravoSerial).IsSelected = true;
                // Only the selected node's identity pin changes; Alpha's identity pin stays at 0.
                DispatcherThread.PumpUntil(() => bravo.PinModes[(int)AuxPort.Identity] == (byte)DIOnMode.Pullup);
                Assert.Equal(0, network["Alpha"].PinModes[(int)AuxPort.Identity]);

                NodeOf(field, BravoSerial).IsSelected = false;
                DispatcherThread.PumpUntil(() => bravo.PinModes[(int)AuxPort.Identity] == (byte)DIOnMode.Default);
            });
        }

        [Fact]
        public void RenamingANodeSendsTheNameAndAppliesIt()
        {
            OnDiscoveredField((network, field) =>
            {
                RadioNode alpha = network["Alpha"];

                // The name is sent trimmed, so the radio stores "Rocket".
                NodeOf(field, AlphaSerial).Name = "  Rocket ";
                DispatcherThread.PumpUntil(() => network.Lines.Contains("Rocket: changes applied"));
                Assert.Equal("Rocket", alpha.Name);
                var lines = network.Lines;
                Assert.Contains("Alpha: name Rocket", lines);
                Assert.Equal(lines.IndexOf("Alpha: name Rocket") + 1, lines.IndexOf("Rocket: changes applied"));
            });
        }

        [Fact]
        public void InitializeDisarmsSetsUpPortsAndCyclesAllOutputsOnConnectedNodes()
        {
            OnDiscoveredField((network, field) =>
            {
                Node alpha = NodeOf(field, AlphaSerial);
                // P1 is bit 1, so the outputs read 0x02 once it is on.
                alpha.SetEffectState(EffectPort.P1, true);
                DispatcherThread.PumpUntil(() => network["Alpha"].Outputs == 0x02);
                field.IsArmed = true;
                DispatcherThread.PumpUntil(() => network.Radio.Nodes.All(n => n.PinModes[(int)AuxPort.Arm] == (byte)DIOnMode.Pullup));

                // Initialize must disarm, configure the ports and switch all outputs on and then
                // off on each connected node.
                field.Initialize();

                foreach (string name in new[] { "Alpha", "Bravo" })
                {
                    RadioNode node = network[name];
                    DispatcherThread.PumpUntil(() => network.Lines.Contains(name + ": outputs 00000000"));
                    var lines = network.Lines.Where(l => l.StartsWith(name + ": ")).ToList();
                    // The all-on line must exist and come before the all-off line; if it were
                    // missing, IndexOf would give −1 and fail the range check.
                    Assert.InRange(lines.IndexOf(name + ": outputs 11111111"), 0, lines.IndexOf(name + ": outputs 00000000") - 1);
                    Assert.Equal(0xAA, node.PortConf1);
                    Assert.Equal(0xAA, node.PortConf2);
                    Assert.Equal((byte)DIOnMode.Default, node.PinModes[(int)AuxPort.Arm]);
                }

                // The outputs are all off now, so switching P1 on again is sent.
                alpha.SetEffectState(EffectPort.P1, true);
                // A repeated on-state is only resent if the node's outputs changed in between,
                // which is why this shows the off cycle reset them.
                DispatcherThread.PumpUntil(() => network["Alpha"].Outputs == 0x02);
            });
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using XBeeRadio;

namespace LaunchPad.Core.Tests
{
    /// <summary>
    /// A socat pair of pseudo-terminals with the XBee radio stand-in on its radio end, run in this
    /// process. Disposing it stops socat and leaves XBeeIO on no modem.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        public const string NoModem = "/tmp/launchpad-tests-no-modem";
        private static int _count;
        private readonly Process _socat;
        private readonly FileStream _input;
        private readonly FileStream _output;
        private readonly Thread _radioThread;
        private readonly List<string> _lines = new List<string>();

        public StandIn(params RadioNode[] nodes)
        {
            string name = String.Format("/tmp/launchpad-tests-{0}-{1}", Process.GetCurrentProcess().Id, Interlocked.Increment(ref _count));
            HostPath = name + "-host";
            string radioPath = name + "-radio";
            _socat = Process.Start(new ProcessStartInfo("socat",
                String.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", HostPath, radioPath)) { UseShellExecute = false });
            DateTime deadline = DateTime.UtcNow.AddSeconds(10);
            while (!File.Exists(HostPath) || !File.Exists(radioPath))
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("socat made no pseudo-terminals.");
                Thread.Sleep(10);
            }

            Radio = new Radio(nodes);
            Radio.Changed += line => { lock (_lines) _lines.Add(line); };
            _input = new FileStream(radioPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _output = new FileStream(radioPath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            _radioThread = new Thread(() => Radio.Run(_input, _output)) { IsBackground = true };
            _radioThread.Start();
        }

        public string HostPath { get; private set; }

        public Radio Radio { get; private set; }

        public RadioNode this[string name]
        {
            get { return Radio.Nodes.Single(n => n.Name == name); }
        }

        /// <summary>
        /// The lines the stand-in printed so far.
        /// </summary>
        public List<string> Lines
        {
            get { lock (_lines) return _lines.ToList(); }
        }

        public void Dispose()
        {
            XBeeIO.Instance.SerialPortName = NoModem;
            if (!_socat.HasExited)
                _socat.Kill();
            _socat.WaitForExit();
            _socat.Dispose();
            // With socat gone the radio's reads fail and it stops; its streams are closed only
            // then, so no write of its is cut off by the close.
            _radioThread.Join(TimeSpan.FromSeconds(10));
            _input.Dispose();
            _output.Dispose();
        }
    }
}

// Stand-in for the outside library MFToolkit.Net.XBee (no registry serves it): the XBee modem
// driver that LaunchPad.Core's XBeeIO, Node and Field use. Written from those callers and from
// Digi's public XBee API frame format, with only the members they call. It talks to the modem
// through two FileStreams opened on the port's path (one to read, one to write), because Mono's
// SerialPort cannot open the pseudo-terminals this project is run and tested with. The reader
// waits for input with libc's poll, so it can be stopped before the port is closed.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace MFToolkit.Net.XBee
{
    public delegate void FrameReceivedEventHandler(object sender, FrameReceivedEventArgs e);

    public class FrameReceivedEventArgs : EventArgs
    {
        public FrameReceivedEventArgs(XBeeResponse response)
        {
            Response = response;
        }

        public XBeeResponse Response { get; private set; }
    }

    /// <summary>
    /// The serial port the modem is on; only its name is needed here.
    /// </summary>
    public class XBeeSerialPort
    {
        public XBeeSerialPort(string portName)
        {
            PortName = portName;
        }

        public string PortName { get; private set; }
    }

    /// <summary>
    /// The local XBee modem in API mode (AP=1, no escaping).
    /// </summary>
    public class XBee : IDisposable
    {
        private static readonly TimeSpan PingTimeout = TimeSpan.FromSeconds(1);
        private readonly object _writeLock = new object();
        private FileStream _input;
        private FileStream _output;
        private Thread _reader;
        private volatile bool _closing;

        public XBee(string portName)
        {
            SerialPort = new XBeeSerialPort(portName);
        }

        public XBeeSerialPort SerialPort { get; private set; }

        public bool IsOpen
        {
            get { return _output != null; }
        }

        /// <summary>
        /// Raised on the reader thread for each complete frame whose checksum is right.
        /// </summary>
        public event FrameReceivedEventHandler FrameReceived;

        /// <summary>
        /// Opens the port; a path with nothing there throws an IOException.
        /// </summary>
        public void Open()
        {
            _input = new FileStream(SerialPort.PortName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _output = new FileStream(SerialPort.PortName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            _reader = new Thread(ReadFrames) { IsBackground = true, Name = "XBee " + SerialPort.PortName };
            _reader.Start(new PolledInput(_input, () => _closing));
        }

        /// <summary>
        /// Sends a local AT command and tells whether the modem answered it in time.
        /// </summary>
        public bool Ping()
        {
            var command = new AtCommand("VR", null);
            var answered = new ManualResetEvent(false);
            FrameReceivedEventHandler onFrame = (sender, e) =>
            {
                var response = e.Response as AtCommandResponse;
                if (response != null && response.FrameID == command.FrameID)
                    answered.Set();
            };
            FrameReceived += onFrame;
            try
            {
                ExecuteNonQuery(command);
                return answered.WaitOne(PingTimeout);
            }
            finally
            {
                FrameReceived -= onFrame;
            }
        }

        /// <summary>
        /// Writes the request as one API frame and returns without waiting for an answer.
        /// </summary>
        public void ExecuteNonQuery(XBeeRequest request)
        {
            byte[] frame = ApiFrame.Build(request.GetFrameData());
            lock (_writeLock)
            {
                _output.Write(frame, 0, frame.Length);
                _output.Flush();
            }
        }

        public void Dispose()
        {
            // The reader stops before the port closes. Under Mono a read left waiting on a closed
            // handle is restarted after each garbage collection, on whatever file has the number now.
            _closing = true;
            if (_reader != null)
                _reader.Join();
            if (_output != null)
                _output.Dispose();
            if (_input != null)
                _input.Dispose();
            _output = null;
            _input = null;
        }

        private void ReadFrames(object input)
        {
            try
            {
                byte[] frameData;
                while ((frameData = ApiFrame.Read((Stream)input)) != null)
                {
                    var handler = FrameReceived;
                    if (handler != null)
                        handler(this, new FrameReceivedEventArgs(XBeeResponse.Parse(frameData)));
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// The port's input, read only once poll says it has bytes; it ends when the modem closes.
        /// </summary>
        private sealed class PolledInput : Stream
        {
            private const short PollIn = 1;
            private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(100);
            private readonly FileStream _file;
            private readonly PollFd[] _poll;
            private readonly Func<bool> _closing;

            public PolledInput(FileStream file, Func<bool> closing)
            {
                _file = file;
                _closing = closing;
                // Taking the handle leaves the stream unbuffered, so poll sees every unread byte.
                _poll = new[] { new PollFd { Fd = (int)file.SafeFileHandle.DangerousGetHandle(), Events = PollIn } };
            }

            public override bool CanRead
            {
                get { return true; }
            }

            public override bool CanSeek
            {
                get { return false; }
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override long Length
            {
                get { throw new NotSupportedException(); }
            }

            public override long Position
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                while (!_closing())
                {
                    if (poll(_poll, (UIntPtr)1, (int)PollInterval.TotalMilliseconds) > 0)
                        return _file.Read(buffer, offset, count);
                }
                return 0;
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }

            [StructLayout(LayoutKind.Sequential)]
            private struct PollFd
            {
                public int Fd;
                public short Events;
                public short Revents;
            }

            [DllImport("libc")]
            private static extern int poll([In, Out] PollFd[] fds, UIntPtr count, int timeout);
        }
    }

    /// <summary>
    /// The API frame: 0x7E, the length of the frame data (big-endian), the frame data (API
    /// identifier first) and a checksum that makes the frame data's byte sum 0xFF.
    /// </summary>
    public static class ApiFrame
    {
        public const byte StartDelimiter = 0x7E;

        public static byte[] Build(byte[] frameData)
        {
            var frame = new byte[frameData.Length + 4];
            frame[0] = StartDelimiter;
            frame[1] = (byte)(frameData.Length >> 8);
            frame[2] = (byte)frameData.Length;
            Array.Copy(frameData, 0, frame, 3, frameData.Length);
            frame[frame.Length - 1] = Checksum(frameData);
            return frame;
        }

        /// <summary>
        /// Returns the frame data of the next frame whose checksum is right, or null at the end of
        /// the stream. Bytes before a start delimiter and frames with a wrong checksum are skipped.
        /// </summary>
        public static byte[] Read(Stream stream)
        {
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                if (b != StartDelimiter)
                    continue;

                int high = stream.ReadByte();
                int low = stream.ReadByte();
                if (low < 0)
                    return null;
                var frameData = new byte[(high << 8) | low];
                for (int read = 0, n; read < frameData.Length; read += n)
                {
                    n = stream.Read(frameData, read, frameData.Length - read);
                    if (n <= 0)
                        return null;
                }
                int checksum = stream.ReadByte();
                if (checksum < 0)
                    return null;
                if (checksum == Checksum(frameData))
                    return frameData;
            }
        }

        private static byte Checksum(byte[] frameData)
        {
            int sum = 0;
            foreach (byte b in frameData)
                sum += b;
            return (byte)(0xFF - (sum & 0xFF));
        }
    }
}

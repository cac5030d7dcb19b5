// Stand-in for the outside library SC18IM700 (no registry serves it): the UART commands of the NXP
// SC18IM700 UART-to-I2C/GPIO bridge on each field unit, written from Node's calls and the public
// datasheet. A command is its ASCII letter, its bytes and the stop letter 'P'.
using System;

namespace SC18IM700
{
    /// <summary>
    /// The bridge's eight GPIO pins, GPIO0 on bit 0 to GPIO7 on bit 7 (the IOState register).
    /// </summary>
    [Flags]
    public enum GpioPorts : byte
    {
        None = 0,
        Port0 = 1 << 0,
        Port1 = 1 << 1,
        Port2 = 1 << 2,
        Port3 = 1 << 3,
        Port4 = 1 << 4,
        Port5 = 1 << 5,
        Port6 = 1 << 6,
        Port7 = 1 << 7
    }
}

namespace SC18IM700.Commands
{
    /// <summary>
    /// Write to GPIO port: 'O', the state of the eight pins, 'P'.
    /// </summary>
    public class GpioWrite
    {
        private readonly GpioPorts _ports;

        public GpioWrite(GpioPorts ports)
        {
            _ports = ports;
        }

        public byte[] GetPacket()
        {
            return new[] { (byte)'O', (byte)_ports, (byte)'P' };
        }
    }

    /// <summary>
    /// Write to internal register: 'W', the register, its value, 'P'.
    /// </summary>
    public abstract class RegisterWrite
    {
        /// <summary>
        /// PortConf1 and PortConf2 give each pin two bits; 10b makes it a push-pull output.
        /// </summary>
        protected const byte AllPushPull = 0xAA;

        private readonly byte _register;
        private readonly byte _value;

        protected RegisterWrite(byte register, byte value)
        {
            _register = register;
            _value = value;
        }

        public byte[] GetPacket()
        {
            return new[] { (byte)'W', _register, _value, (byte)'P' };
        }
    }

    /// <summary>
    /// Sets PortConf1 (register 0x02, GPIO0 to GPIO3) to push-pull outputs.
    /// </summary>
    public class PortConf1RegisterWrite : RegisterWrite
    {
        public PortConf1RegisterWrite()
            : base(0x02, AllPushPull)
        {
        }
    }

    /// <summary>
    /// Sets PortConf2 (register 0x03, GPIO4 to GPIO7) to push-pull outputs.
    /// </summary>
    public class PortConf2RegisterWrite : RegisterWrite
    {
        public PortConf2RegisterWrite()
            : base(0x03, AllPushPull)
        {
        }
    }
}

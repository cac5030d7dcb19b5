namespace LaunchPad.Core
{
    /// <summary>
    /// The node's own XBee pins; each value is the DIO pin number (D0 to D8) it is on.
    /// </summary>
    public enum AuxPort
    {
        Arm = 0,
        Identity = 1
    }
}

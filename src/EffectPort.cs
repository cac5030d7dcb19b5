namespace LaunchPad.Core
{
    /// <summary>
    /// The firing outputs of a node, P0 to P7 on the bridge's GPIO0 to GPIO7.
    /// </summary>
    public enum EffectPort
    {
        P0,
        P1,
        P2,
        P3,
        P4,
        P5,
        P6,
        P7
    }
}

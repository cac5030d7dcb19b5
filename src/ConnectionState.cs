namespace LaunchPad.Core
{
    /// <summary>
    /// How a node was last heard from on the XBee network.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,
        Updating,
        Connected,
        Armed
    }
}

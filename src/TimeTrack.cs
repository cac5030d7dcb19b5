namespace LaunchPad.Core
{
    /// <summary>
    /// A track that carries only time events; it adds nothing to Track.
    /// </summary>
    public class TimeTrack : Track
    {
    }
}

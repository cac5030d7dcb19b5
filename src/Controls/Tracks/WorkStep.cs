namespace LaunchPad.Core.Controls.Tracks
{
    /// <summary>
    /// Work amounts per audio snippet: reading it, processing it, and the unit completed once it
    /// is laid out, which make the 10 that VirtualSampleProvider counts per snippet.
    /// </summary>
    public static class WorkStep
    {
        public const int Initialize = 3;
        public const int Process = 6;
    }
}

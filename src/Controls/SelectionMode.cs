namespace LaunchPad.Core.Controls
{
    /// <summary>
    /// How a click or a box changes the map's selection: Single replaces it, Extended adds to it,
    /// Inverted takes from it.
    /// </summary>
    public enum SelectionMode
    {
        Single,
        Extended,
        Inverted
    }
}

namespace LaunchPad.Core
{
    /// <summary>
    /// An item that the map control places and selects.
    /// </summary>
    public interface IMappable
    {
        bool IsSelected { get; set; }
    }
}

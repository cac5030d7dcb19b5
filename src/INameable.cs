namespace LaunchPad.Core
{
    /// <summary>
    /// An item with a name for people to read.
    /// </summary>
    public interface INameable
    {
        string Name { get; }
    }
}

using System;

namespace LaunchPad.Core
{
    /// <summary>
    /// An item with a unique id, so a saved document can refer to it through an IdRef.
    /// </summary>
    public interface IIdentifiable
    {
        Guid Id { get; }
    }
}

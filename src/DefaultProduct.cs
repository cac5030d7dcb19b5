using System;

namespace LaunchPad.Core
{
    /// <summary>
    /// A default implementation of the product.
    /// </summary>
    public class DefaultProduct : Product
    {
        public DefaultProduct()
            : base("Default")
        {
            LeadIn = TimeSpan.Zero;
            LeadOut = TimeSpan.FromMilliseconds(500);

            // A fixed Id means every instance equals the one the factory registers, so saved
            // references resolve to it.
            Id = new Guid("6E9CD5C2-F139-11DF-A44F-ECD4DFD72085");
        }
    }
}

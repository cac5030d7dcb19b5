using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace LaunchPad.Core
{
    /// <summary>
    /// The product library. DefaultProduct is declared so that the library, which always holds
    /// it, is written and read back as XML.
    /// </summary>
    [XmlInclude(typeof(DefaultProduct))]
    public class ProductCollection : ObservableCollection<Product>
    {
    }
}

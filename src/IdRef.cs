using System;
using System.Xml.Serialization;

namespace LaunchPad.Core
{
    /// <summary>
    /// An IdRef is a reference object, which can be used to reference objects from a serialized
    /// document.  It has an ID which can be used to uniquely identify those items.
    /// </summary>
    /// <typeparam name="T">The type of item being referenced</typeparam>
    public class IdRef<T> : IIdentifiable where T : IIdentifiable
    {
        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public IdRef()
        { }

        public IdRef(T referencedItem)
        {
            Id = referencedItem.Id;

            // NameHint only aids reading the saved document. Lookups match on Id alone.
            if (referencedItem is INameable)
                NameHint = (referencedItem as INameable).Name;
        }

        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public string NameHint { get; set; }
    }
}

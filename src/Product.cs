/*
 * Describes a product by name and Guid, with its lead-in, lead-out, time to reset, maximum uses
 * and characterization. Every setter raises PropertyChanged only when the value really changes;
 * EffectTrack listens for LeadIn and LeadOut to copy them onto its events. TimeSpan values are
 * hidden from XmlSerializer and written through string proxies as XML durations. Equality and
 * hashing use the Id alone.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace LaunchPad.Core
{
    public class Product : INotifyPropertyChanged, IIdentifiable, INameable
    {
        public Product()
            : this(String.Empty)
        { }

        /// <summary>
        /// Positive infinity until MaxUses is set.
        /// </summary>
        double _maxUses = Double.PositiveInfinity;

        public Product(string name)
        {
            Name = name;
            // Each instance gets a fresh Guid; a subclass such as DefaultProduct can replace it
            // with a fixed one afterwards.
            _id = Guid.NewGuid();
            // Characterization starts non-null for every constructed product.
            Characterization = new ProductCharacterization();
        }

        string _description;
        [XmlAttribute]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        TimeSpan _leadIn;
        /// <summary>
        /// XmlSerializer skips the TimeSpan itself; LeadInXml writes it instead.
        /// </summary>
        [XmlIgnore]
        public TimeSpan LeadIn
        {
            get { return _leadIn; }
            set
            {
                if (_leadIn != value)
                {
                    _leadIn = value;
                    OnPropertyChanged("LeadIn");
                }
            }
        }

        [XmlAttribute("LeadIn", DataType = "duration")]
        public string LeadInXml
        {
            // XmlConvert produces an ISO 8601 duration, for example 500 ms becomes PT0.5S.
            get { return XmlConvert.ToString(LeadIn); }
            // Parsing goes through the LeadIn setter, so loading raises the change event; a
            // malformed string throws FormatException.
            set { LeadIn = XmlConvert.ToTimeSpan(value); }
        }

        TimeSpan _leadOut;
        [XmlIgnore]
        public TimeSpan LeadOut
        {
            get { return _leadOut; }
            set
            {
                if (_leadOut != value)
                {
                    _leadOut = value;
                    OnPropertyChanged("LeadOut");
                }
            }
        }

        [XmlAttribute("LeadOut", DataType = "duration")]
        public string LeadOutXml
        {
            get { return XmlConvert.ToString(LeadOut); }
            set { LeadOut = XmlConvert.ToTimeSpan(value); }
        }

        [XmlAttribute]
        public double MaxUses
        {
            get { return _maxUses; }
            set
            {
                if (_maxUses != value)
                {
                    _maxUses = value;
                    OnPropertyChanged("MaxUses");
                }
            }
        }

        TimeSpan _timeToReset;
        [XmlIgnore]
        public TimeSpan TimeToReset
        {
            get { return _timeToReset; }
            set
            {
                if (_timeToReset != value)
                {
                    _timeToReset = value;
                    OnPropertyChanged("TimeToReset");
                }
            }
        }
        ProductCharacterization _characterization;
        /// <summary>
        /// With no XmlIgnore, this public property is serialized by XmlSerializer as a child
        /// element.
        /// </summary>
        public ProductCharacterization Characterization
        {
            get { return _characterization; }
            set
            {
                if (_characterization != value)
                {
                    _characterization = value;
                    OnPropertyChanged("Characterization");
                }
            }
        }

        [XmlAttribute("TimeToReset", DataType = "duration")]
        public string TimeToResetXml
        {
            get { return XmlConvert.ToString(TimeToReset); }
            set { TimeToReset = XmlConvert.ToTimeSpan(value); }
        }

        Guid _id;
        [XmlAttribute]
        public Guid Id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged("Id");
                }
            }
        }

        string _name;
        [XmlAttribute]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public EffectTrack CreateEffect()
        {
            // The new track subscribes to this product and copies its lead times onto its events.
            return new EffectTrack(this);
        }

        protected void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        public override string ToString()
        {
            return Name;
        }

        public override int GetHashCode()
        {
            // Hashing on Id alone matches Equals, so copies with the same Id land in the same
            // bucket.
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Two products with the same Id are equal even if their names or timings differ;
            // ProductFactory also treats the Id as the identity.
            return obj is Product && Id == (obj as Product).Id;
        }
    }
}

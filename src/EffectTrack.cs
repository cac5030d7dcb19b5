using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace LaunchPad.Core
{
    /// <summary>
    /// An effect on the show timeline, mapped to a port on a Node. Port and IsHot changes are
    /// pushed to that node as they happen.
    /// </summary>
    public class EffectTrack : Track, IIdentifiable, IMappable
    {
        /// <summary>
        /// The new DefaultProduct carries the fixed default Id, so it compares equal to the
        /// factory's default product.
        /// </summary>
        public EffectTrack()
            : this(new DefaultProduct())
        { }

        public EffectTrack(Product product)
        {
            Id = Guid.NewGuid();

            this.Product = product;

            // Subscribed in the constructor so every event added later gets its Effect
            // back-reference.
            Timeline.CollectionChanged += new NotifyCollectionChangedEventHandler(TimelineCollectionChanged);

            this.Location = new ObservablePoint();
            this.Enabled = true;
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

        /// <summary>
        /// Unlike Description, this assumes Product is set and throws when it is null.
        /// </summary>
        public String Name
        {
            get { return Product.Name; }
        }

        string _group;
        /// <summary>
        /// User specified string which contains category information for the sake of grouping effects logically.
        /// </summary>
        [XmlAttribute]
        public string Group
        {
            get { return _group; }
            set
            {
                if (_group != value)
                {
                    _group = value;
                    
                    OnPropertyChanged("Group");
                }
            }
        }

        /// <summary>
        /// Human readable description - for UI clarification and general debugging convenience only.
        /// </summary>
        [XmlIgnore]
        public String Description
        {
            get
            {
                if (Product == null)
                {
                    return String.Format("Unknown, {0}", Address);
                } 

                return String.Format("{0} Effect, {1}", Product.Name, Address);
            }
        }

        [XmlIgnore]
        public bool IsAssigned
        {
            get { return this.Node != null; }
        }

        Product _product;
        [XmlIgnore]
        public Product Product
        {
            get { return _product; }
            // A new product is subscribed, and the old one left, so later LeadIn/LeadOut edits
            // reach the events. Its current lead times are then copied onto every existing event.
            set
            {
                if (_product != value)
                {
                    if (_product != null)
                    {
                        _product.PropertyChanged -= ProductPropertyChanged;
                    }

                    _product = value;

                    if (_product != null)
                    {
                        _product.PropertyChanged += ProductPropertyChanged;
                    }
                    
                    OnPropertyChanged("Product");

                    UpdateTimeline();
                }
            }
        }

        /// <summary>
        /// Stores the product as an id reference. On load the id is resolved through
        /// ProductFactory, so products must be registered before tracks are read. An unknown id
        /// leaves Product unchanged and raises no notification.
        /// </summary>
        [XmlElement("ProductRef")]
        public IdRef<Product> ProductReference
        {
            get 
            {
                if (this.Product == null)
                {
                    return null;
                }
                return new IdRef<Product>(this.Product); 
            }
            set
            {
                Product p;

                if (value != null)
                {
                    if (ProductFactory.Instance.TryGetProduct(value, out p))
                    {
                        this.Product = p;
                        OnPropertyChanged("ProductReference");
                    }
                }
            }
        }

        /// <summary>
        /// Holds the serialized serial number until a live Node is resolved. The getter prefers the
        /// live node's serial.
        /// </summary>
        string _nodeId;

        [XmlAttribute]
        public string NodeId
        {
            get { return (_node != null && _node.SerialNumber != null) ? (_node.SerialNumber.Value.ToString()) : _nodeId; }
            set
            {
                if (_nodeId != value)
                {
                    _nodeId = value;

                    // A node is resolved only when Field is set, matched by serial number text.
                    // Otherwise the id is kept as-is.
                    if (Field != null)
                    {
                        var node = Field.Nodes.FirstOrDefault(n => n.SerialNumber != null && n.SerialNumber.Value.ToString() == value);
                        if (node != null && node != this._node)
                            this.Node = node;
                    }

                    OnPropertyChanged("NodeId");
                }
            }

        }

        Node _node;
        /// <summary>
        /// The Node object which receives messages to play this effect.  This can be set to null to indicate 
        /// that the effect is unassigned/unmapped.
        /// </summary>
        [XmlIgnore]
        public Node Node
        {
            get { return _node; }
            set 
            {
                if (_node != value)
                {
                    _node = value;

                    // Keeps _nodeId in step so NodeId reports the same serial as the node. A node
                    // added by hand has no serial until a discovery reports it, and so no NodeId.
                    _nodeId = (_node != null && _node.SerialNumber != null) ? _node.SerialNumber.Value.ToString() : null;
                    
                    // Address, Description and IsAssigned are all derived from Node, so bindings
                    // are refreshed too.
                    OnPropertyChanged("Node");
                    OnPropertyChanged("Name");
                    OnPropertyChanged("Address");
                    OnPropertyChanged("Description");
                    OnPropertyChanged("IsAssigned");
                }
            }
        }

        ObservablePoint _location;
        /// <summary>
        /// Used for mapping effects in a two-dimensional sense on a virtual drawing surface.
        /// Useful in testing and simulation but probably not in actual production.
        /// </summary>
        public ObservablePoint Location
        {
            get { return _location; }
            set
            {
                if (_location != value)
                {
                    _location = value;

                    OnPropertyChanged("Location");
                }
            }
        }

        EffectPort _port;
        /// <summary>
        /// The physical port (on the node's control board) responsible for playing this effect.
        /// </summary>
        [XmlAttribute]
        public EffectPort Port
        {
            get { return _port; }
            set
            {
                if (_port != value)
                {
                    // The old port is switched off before the new one takes the current hot state,
                    // so only one port on the node carries this effect.
                    if (Node != null)
                        Node.SetEffectState(_port, false);

                    _port = value;

                    if (Node != null)
                        Node.SetEffectState(_port, IsHot);

                    OnPropertyChanged("Port");
                    OnPropertyChanged("Address");
                }
            }
        }

        bool _hot;
        /// <summary>
        /// Indicates whether the effect is "hot" for the sake of manual stepping and testing.
        /// Influences actual hardware/machine control communication.
        /// </summary>
        [XmlIgnore]
        public bool IsHot
        {
            get { return _hot; }
            set
            {
                if (_hot != value)
                {
                    // The node is told using the new value before _hot is stored.
                    if (Node != null)
                        Node.SetEffectState(Port, value);

                    _hot = value;

                    OnPropertyChanged("IsHot");
                }
            }
        }

        bool _enabled;
        /// <summary>
        /// Specifies whether the effect is part of normal show activity.
        /// Allows to unmap (set null node) an effect without removing it from the show data structure.
        /// Used as a replacement for implicit IsAssigned state.
        /// </summary>
        [XmlAttribute]
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;

                    OnPropertyChanged("Enabled");
                }
            }
        }

        bool _hovered;
        /// <summary>
        /// Indicates whether this effect is under the mouse cursor in some visual context (for UI feedback purposes).
        /// </summary>
        [XmlIgnore]
        public bool IsHovered
        {
            get { return _hovered; }
            set
            {
                if (_hovered != value)
                {
                    _hovered = value;

                    OnPropertyChanged("IsHovered");
                }
            }
        }

        /// <summary>
        /// Events copy the product's lead times when created. UpdateTimeline keeps them in step
        /// afterwards.
        /// </summary>
        private EffectTrackEvent CreateEvent(TimeSpan time)
        {
            // Time goes last, so that it is clamped against the product's lead-in.
            EffectTrackEvent ev = new EffectTrackEvent
            {
                LeadIn = this.Product.LeadIn,
                LeadOut = this.Product.LeadOut,
                Time = time
            };

            return ev;
        }

        public void AddEvent(TimeSpan time)
        {
            EffectTrackEvent ev = CreateEvent(time);
            Timeline.Add(ev);
        }

        /// <summary>
        /// Returns the result of the base TryAddEvent for the built event.
        /// </summary>
        public bool TryAddEvent(TimeSpan time)
        {
            EffectTrackEvent ev = CreateEvent(time);
            return TryAddEvent(ev);
        }

        [XmlIgnore]
        public String Address
        {
            get
            {
                if (Node == null)
                {
                    return "Unassigned";
                }

                // Formatted as "<Port>@<node name>", with the node's Name after the @.
                return String.Format("{0}@{1}", Port, Node.Name);
            }
        }

        public override String ToString()
        {
            return Description;
        }

        void ProductPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "LeadIn":
                case "LeadOut":
                    UpdateTimeline();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// With no product, the events keep their lead times.
        /// </summary>
        void UpdateTimeline()
        {
            if (Product == null)
            {
                return;
            }

            foreach (TrackEvent ev in Timeline)
            {
                ev.LeadIn = Product.LeadIn;
                ev.LeadOut = Product.LeadOut;
            }
        }

        /// <summary>
        /// Added events point back at this track. Removed events lose the reference, and a replace
        /// does both.
        /// </summary>
        void TimelineCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (EffectTrackEvent ev in e.NewItems)
                    ev.Effect = this;
            }

            if (e.OldItems != null)
            {
                foreach (EffectTrackEvent ev in e.OldItems)
                    ev.Effect = null;
            }
        }
    }
}

/*
 * Keeps a show's layout in step with its radio units and product stock. Effect tracks are tied to
 * nodes by matching each track's NodeId against the text of a node's 64-bit serial. Discovery
 * events from XBeeIO add or refresh nodes and mark them Updating, Connected or Disconnected, and
 * tracks are relinked when a pass completes. Inventory is rebuilt from the factory's product list
 * whenever tracks or products change, and it counts how many effect tracks use each product. Reset
 * is the entry point after loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using MFToolkit.Net.XBee;

namespace LaunchPad.Core
    {
   
    /// <summary>
    /// Holds the show's nodes, tracks and product inventory. The constructor subscribes to the
    /// ProductFactory and XBeeIO singletons, and those handlers are never removed.
    /// </summary>
    public class Field : INotifyPropertyChanged
        {
        /// <summary>
        /// Inventory is assigned through its setter so that InventoryCollectionChanged gets
        /// attached, while _tracks is assigned directly, so its handler is attached here by hand.
        /// </summary>
        public Field()
            {
            _nodes = new ObservableCollection<Node>();
            _tracks = new ObservableCollection<Track>();
            Inventory = new ObservableCollection<ProductInfo>();
            _tracks.CollectionChanged += TracksCollectionChanged;
            ProductFactory.Instance.PropertyChanged += ProductFactoryPropertyChanged;
            ProductFactory.Products.CollectionChanged += ProductsCollectionChanged;
            XBeeIO.Instance.NodeDiscoveryStarting += InstanceNodeDiscoveryStarting;
            XBeeIO.Instance.NodeDiscovered += InstanceNodeDiscovered;
            XBeeIO.Instance.NodeDiscoveryComplete += InstanceNodeDiscoveryComplete;
            }

        public ObservableCollection<Node> Nodes
            {
            get { return _nodes; }
            set
                {
                if (_nodes != value)
                    {
                    _nodes = value;
                    OnPropertyChanged("Nodes");
                    }
                }
            }

        /// <summary>
        /// Every node receives the value even when it equals the stored flag. Node.IsArmed sends a
        /// remote port command on each assignment, so setting this on a field of five nodes issues
        /// five commands.
        /// </summary>
        [XmlIgnore]
        public bool IsArmed
            {
            get { return _armed; }
            set
                {
                foreach (var node in Nodes)
                    {
                    node.IsArmed = value;
                    }
                _armed = value;
                }
            }

        public String AudioFile { get; set; }

        public ObservableCollection<ProductInfo> Inventory
            {
            get { return _inventory; }
            set
                {
                if (_inventory != value)
                    {
                    _inventory = value;
                    _inventory.CollectionChanged += InventoryCollectionChanged;
                    OnPropertyChanged("Inventory");
                    }
                }
            }

        /// <summary>
        /// Removing a line from Inventory also removes its product from the factory.
        /// UpdateInventory's own removals pass through here as well, and lines without a
        /// ProductReference are skipped.
        /// </summary>
        private static void InventoryCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
            if (e.OldItems != null)
                {
                //Make sure that products are removed from the inventory as well.
                foreach (ProductInfo oldInfo in e.OldItems)
                    {
                    if (oldInfo != null && oldInfo.ProductReference != null)
                        {
                        ProductFactory.Instance.RemoveProduct(oldInfo.ProductReference.Id);
                        }
                    }
                }
            }

        /// <summary>
        /// XmlSerializer needs each concrete track type listed here to write and read back the
        /// mixed list.
        /// </summary>
        [XmlArrayItem(typeof(EffectTrack))]
        [XmlArrayItem(typeof(TimeTrack))]
        public ObservableCollection<Track> Tracks
            {
            get { return _tracks; }
            set
                {
                if (_tracks != value)
                    {
                    // The handler follows the collection, as the constructor attaches it.
                    _tracks.CollectionChanged -= TracksCollectionChanged;
                    _tracks = value;
                    _tracks.CollectionChanged += TracksCollectionChanged;
                    OnPropertyChanged("Tracks");
                    }
                }
            }

        [XmlIgnore]
        public IEnumerable<TrackEvent> Events
            {
            get { return Tracks.SelectMany(t => t.Timeline); }
            }

        [XmlIgnore]
        public bool IsFullyAssigned
            {
            get { return Tracks.OfType<EffectTrack>().All(e => e.IsAssigned); }
            }

        /// <summary>
        /// An empty Nodes collection reads as fully connected. A connected node that is armed
        /// reports Armed, so any armed node makes this false.
        /// </summary>
        [XmlIgnore]
        public bool IsFullyConnected
            {
            get { return Nodes.All(n => n.ConnectionState == ConnectionState.Connected); }
            }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// UpdateNodes first points effects at nodes by NodeId. UpdateEffectReferences then
        /// rebuilds each node's Effects from its stored references and sets effect.Node again, so
        /// where both apply, the node holding the reference wins. Discovery starts last, and its
        /// completion handler runs UpdateNodes again for nodes found on the network.
        /// </summary>
        public void Reset()
            {
            UpdateNodes();
            UpdateEffectReferences();
            ResetEvents();
            UpdateInventory();
            XBeeIO.Instance.BeginNodeDiscovery();
            }

        private void UpdateEffectReferences()
            {
            foreach (var node in Nodes)
                {
                node.UpdateEffects(Tracks.OfType<EffectTrack>());
                }
            }

        /// <summary>
        /// An effect is linked only if a node's serial Value text equals its NodeId exactly.
        /// Effects with no match keep whatever Node they had, and nodes without a serial never
        /// match.
        /// </summary>
        private void UpdateNodes()
            {
            foreach (var effect in Tracks.OfType<EffectTrack>())
                {
                String nodeId = effect.NodeId;
                var node = Nodes.FirstOrDefault(n => n.SerialNumber != null && (n.SerialNumber.Value.ToString() == nodeId));
                if (node != null)
                    {
                    effect.Node = node;
                    }
                }
            }

        /// <summary>
        /// Disarming first matters for the check below, because a connected node that is armed
        /// reports Armed rather than Connected and would be skipped. Disarming reaches every node,
        /// but only connected ones are reinitialized.
        /// </summary>
        public void Initialize()
            {
            IsArmed = false;
            foreach (Node node in Nodes)
                {
                if (node.ConnectionState == ConnectionState.Connected)
                    {
                    node.Initialize();
                    }
                }
            }

        /// <summary>
        /// The factory's Products may be replaced by a new collection, so the handler is attached
        /// to the one it now holds. Any property change refreshes the inventory.
        /// </summary>
        private void ProductFactoryPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
            if (e.PropertyName == "Products")
                {
                ProductFactory.Products.CollectionChanged += ProductsCollectionChanged;
                }

            UpdateInventory();
            }

        private void ProductsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
            UpdateInventory();
            }

        /// <summary>
        /// Worked example: the factory holds A and B, Inventory has lines for B and C, and two
        /// effect tracks use A while one uses B. C is removed, a line for A is added, and InShow
        /// becomes 2 for A and 1 for B. Lines no effect track uses get 0. All matching relies on
        /// ProductInfo equality between freshly built wrappers and existing lines.
        /// </summary>
        public void UpdateInventory()
            {
            IEnumerable<ProductInfo> inventory = ProductFactory.Products.Select(product => new ProductInfo(product));
            IEnumerable<ProductInfo> deltasToBeProcessed = inventory.Except(Inventory);
            // This is materialized so the loop below can remove from Inventory without enumerating
            // it at the same time.
            List<ProductInfo> removables = Inventory.Except(inventory).ToList();
            IEnumerable<ProductInfo> inShow = (from effect in Tracks.OfType<EffectTrack>() 
                                              where effect.Product != null
                                              group effect by effect.Product into products 
                                              select new ProductInfo {
                                                  Product = products.Key, 
                                                  InShow = products.Count()
                                              });

            IOrderedEnumerable<ProductInfo> showInventory = inShow.OrderBy(product => product.Product.Name);

            foreach (ProductInfo removable in removables)
                {
                Inventory.Remove(removable);
                }

            // New lines are added first, so they get their InShow in the loop below.
            foreach (ProductInfo delta in deltasToBeProcessed)
                {
                // The Except query buffered Inventory into a set before yielding its first item,
                // so adding here does not disturb that enumeration.
                Inventory.Add(delta);
                }

            foreach (ProductInfo product in Inventory)
                {
                ProductInfo delta = showInventory.FirstOrDefault(p => p.Equals(product));
                product.InShow = delta != null ? delta.InShow : 0;
                }
            }

        /// <summary>
        /// Added tracks get a back-reference to this field and removed ones lose it. The inventory
        /// is refreshed because the in-show counts depend on which effect tracks exist.
        /// </summary>
        private void TracksCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
            if (e.NewItems != null)
                {
                foreach (Track track in e.NewItems.OfType<Track>())
                    {
                    track.Field = this;
                    }
                }
            if (e.OldItems != null)
                {
                foreach (Track track in e.OldItems.OfType<Track>())
                    {
                    track.Field = null;
                    }
                }

            UpdateInventory();
            }

        /// <summary>
        /// The loop variable's type casts each event, so every timeline item is expected to be an
        /// EffectTrackEvent; any other TrackEvent type throws InvalidCastException.
        /// </summary>
        public void ResetEvents()
            {
            foreach (EffectTrackEvent trackEvent in Events)
                {
                trackEvent.State = TrackEventState.Waiting;
                }
            }

        protected void OnPropertyChanged(string property)
            {
            if (PropertyChanged != null)
                {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }

        private void InstanceNodeDiscoveryStarting(object sender, EventArgs e)
            {
            foreach (Node node in Nodes)
                {
                node.ConnectionState = ConnectionState.Updating;
                }
            }

        /// <summary>
        /// Arguments that are not NodeDiscoverEventArgs are ignored. A node is matched by the Value
        /// of its 64-bit serial, and with no match a new node is created and added.
        /// </summary>
        private void InstanceNodeDiscovered(object sender, EventArgs e)
            {
            var nde = e as NodeDiscoverEventArgs;

            if (nde != null)
                {
                NodeDiscover nd = nde.NodeDiscover;
                IEnumerable<Node> matchingNodes = (from n in Nodes where n.SerialNumber != null
                                                  where n.SerialNumber.Value == nd.SerialNumber.Value
                                                  select n);
                Node discoveredNode;
                if (matchingNodes.Any())
                    {
                    discoveredNode = matchingNodes.First();
                    }
                else
                    {
                    discoveredNode = new Node();
                    Nodes.Add(discoveredNode);
                    }
                // Order matters for the remote name push. For a new node both addresses are still
                // null here, so SyncRemoteUnitName in the NodeIdentifier setter returns early.
                // Once the addresses are copied, setting Name below pushes it to the unit. A null
                // identifier throws on Trim.
                discoveredNode.NodeIdentifier = nd.NodeIdentifier;
                discoveredNode.SerialNumber = nd.SerialNumber;
                discoveredNode.ShortAddress = nd.ShortAddress;
                discoveredNode.SignalStrength = nd.SignalStrength;

                if (String.IsNullOrWhiteSpace(discoveredNode.Name))
                    {
                    discoveredNode.Name = discoveredNode.NodeIdentifier;
                    }
                discoveredNode.ConnectionState = ConnectionState.Connected;
                }
            }

        /// <summary>
        /// Relinking here attaches tracks whose NodeId matches a node added during this pass.
        /// </summary>
        private void InstanceNodeDiscoveryComplete(object sender, EventArgs e)
            {
            foreach (Node node in Nodes)
                {
                if (node.ConnectionState != ConnectionState.Connected)
                    {
                    node.ConnectionState = ConnectionState.Disconnected;
                    }
                }
            UpdateNodes();
            }

        private ObservableCollection<Node> _nodes;
        private bool _armed;
        private ObservableCollection<ProductInfo> _inventory;
        private ObservableCollection<Track> _tracks;
        }
    }

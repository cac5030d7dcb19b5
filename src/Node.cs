/*
 * Models one remote radio unit and the effect tracks wired to its eight outputs. SetEffectState
 * keeps the last-sent bit mask. When the mask changes, it configures the unit's registers once and
 * sends a GpioWrite packet through XBeeIO, and transmit results come back through
 * HandleRemoteResponse to set the connection state. After loading, UpdateEffects restores effects
 * saved as id references. Live additions pass through EffectsCollectionChanged, which subscribes
 * to each effect, keeps ports distinct and sets the back-link. Arming, selection and name changes
 * also send commands addressed by serial and short address.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using MFToolkit.Net.XBee;
using SC18IM700;
using SC18IM700.Commands;

namespace LaunchPad.Core
    {
    public class Node : INotifyPropertyChanged, INameable, IMappable
        {
        /// <summary>
        /// This matches the eight EffectPort values and the eight bits Initialize writes, and
        /// EffectsCollectionChanged throws once a ninth effect is added.
        /// </summary>
        public const int MaxEffects = 8;
        private const byte MaxSignalStrength = 64;
        private const int MaxIdentifierLength = 20;

        /// <summary>
        /// Effects is assigned through its setter so that EffectsCollectionChanged is attached to
        /// the starting collection. _effectReferences stays empty unless XmlSerializer fills it
        /// through EffectRefXml.
        /// </summary>
        public Node()
            {
            Effects = new ObservableCollection<EffectTrack>();
            _effectReferences = new List<IdRef<EffectTrack>>();
            }

        [XmlIgnore]
        public Field Field
            {
            get { return _field; }
            set
                {
                if (_field != value)
                    {
                    _field = value;
                    OnPropertyChanged("Field");
                    }
                }
            }

        public XBeeAddress64 SerialNumber
            {
            get { return _address64; }
            set
                {
                if (_address64 != value)
                    {
                    _address64 = value;
                    OnPropertyChanged("SerialNumber");
                    }
                }
            }

        public XBeeAddress16 ShortAddress
            {
            get { return _address16; }
            set
                {
                if (_address16 != value)
                    {
                    _address16 = value;
                    OnPropertyChanged("ShortAddress");
                    }
                }
            }

        /// <summary>
        /// Armed is never stored; the getter derives it when the stored state is Connected and the
        /// node is armed. The setter compares against the stored state, so setting Connected on an
        /// armed, connected node raises nothing even though the getter reads Armed.
        /// </summary>
        [XmlIgnore]
        public ConnectionState ConnectionState
            {
            get
                {
                if (_connectionState == ConnectionState.Connected && IsArmed)
                    {
                    return ConnectionState.Armed;
                    }
                return _connectionState;
                }
            set
                {
                if(_connectionState != value)
                    {
                    _connectionState = value;
                    OnPropertyChanged("ConnectionState");
                    }
                }
            }

        /// <summary>
        /// Readings are clamped to MaxSignalStrength, so a reading of 200 is stored as 64.
        /// </summary>
        [XmlIgnore]
        public Byte SignalStrength
            {
            get { return _lastFinalHopSignalStrength; }
            set
                {
                byte dB = Math.Min(MaxSignalStrength, value);
                if (_lastFinalHopSignalStrength != dB)
                    {
                    _lastFinalHopSignalStrength = dB;
                    OnPropertyChanged("SignalStrength");
                    }
                }
            }

        [XmlIgnore]
        public ObservableCollection<EffectTrack> Effects
            {
            get { return _effects; }
            set
                {
                if (_effects != value)
                    {
                    _effects = value;
                    _effects.CollectionChanged += EffectsCollectionChanged;
                    OnPropertyChanged("Effects");
                    }
                }
            }

        /// <summary>
        /// With no setter, XmlSerializer takes the list from the getter on load and adds to it.
        /// Effects is empty then, so the serializer fills _effectReferences. Saving a node that has
        /// effects builds a fresh reference list from Effects, while a loaded node not yet passed
        /// to UpdateEffects writes its loaded references back.
        /// </summary>
        [XmlArray("EffectRefs")]
        [XmlArrayItem("EffectRef")]
        public List<IdRef<EffectTrack>> EffectRefXml
            {
            get
                {
                if (Effects.Count == 0)
                    {
                    return _effectReferences;
                    }
                return Effects.Select(effect => new IdRef<EffectTrack>(effect)).ToList();
                }
            }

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

        [XmlIgnore]
        public bool IsVisible
            {
            get { return _visible; }
            set
                {
                if (_visible != value)
                    {
                    _visible = value;
                    OnPropertyChanged("IsVisible");
                    }
                }
            }

        [XmlIgnore]
        public bool IsArmed
            {
            get { return _armed; }
            set
                {
                // The remote arm port is set on every assignment, even when the value has not
                // changed, and this happens before the flag is stored. ConnectionState derives
                // from the flag, so it is announced too.
                DIOnMode setting = (value) ? DIOnMode.Pullup : DIOnMode.Default;
                SetXBeePorts(AuxPort.Arm, setting);
                _armed = value;
                OnPropertyChanged("IsArmed");
                OnPropertyChanged("ConnectionState");
                }
            }

        /// <summary>
        /// This is recomputed on each read. Its change notification comes from
        /// EffectPropertyChanged when an effect announces IsHot.
        /// </summary>
        [XmlIgnore]
        public bool IsHot
            {
            get
                {
                if (Effects == null)
                    {
                    return false;
                    }

                return Effects.Any(effect => effect.IsHot);
                }
            }

        [XmlIgnore]
        public String Description
            {
            get { return "Node " + Name; }
            }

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

        /// <summary>
        /// The flag is stored and announced either way, but the identity port command is sent only
        /// when both addresses are known.
        /// </summary>
        [XmlIgnore]
        public bool IsSelected
            {
            get { return _selected; }
            set
                {
                if (_selected != value)
                    {
                    _selected = value;
                    if (SerialNumber != null && ShortAddress != null)
                        {
                        DIOnMode setting = (value) ? DIOnMode.Pullup : DIOnMode.Default;
                        SetXBeePorts(AuxPort.Identity, setting);
                        }
                    OnPropertyChanged("IsSelected");
                    }
                }
            }

        /// <summary>
        /// The identifier is trimmed and then cut to MaxIdentifierLength, so a 25-character
        /// identifier keeps its first 20. A null value throws on Trim. A change pushes Name, not
        /// this identifier, to the unit.
        /// </summary>
        public string NodeIdentifier
            {
            get { return _nodeIdentifier; }
            set
                {
                var maxTrimmed = value.Trim();
                if (maxTrimmed.Length > MaxIdentifierLength)
                    {
                    maxTrimmed = maxTrimmed.Remove(MaxIdentifierLength);
                    }
                if (_nodeIdentifier != maxTrimmed)
                    {
                    _nodeIdentifier = maxTrimmed;
                    SyncRemoteUnitName();
                    OnPropertyChanged("NodeIdentifier");
                    }
                }
            }

        /// <summary>
        /// The value is stored trimmed, so "  Pump  " and "Pump" count as the same name, and a null
        /// value throws on Trim. Description depends on Name, hence the second notification.
        /// </summary>
        [XmlAttribute]
        public string Name
            {
            get { return _name; }
            set
                {
                var trimmed = value.Trim();
                if (_name != trimmed)
                    {
                    _name = trimmed;
                    SyncRemoteUnitName();
                    OnPropertyChanged("Name");
                    OnPropertyChanged("Description");
                    }
                }
            }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Effects are rebuilt from the stored references, matched by Id, in the order of
        /// availableEffects. Items passed to the new collection's constructor raise no
        /// CollectionChanged, so the loop does what EffectsCollectionChanged does for an added
        /// effect: the property handler (attached once, however often this runs), port
        /// deconfliction and Node. A node with no stored references (its effects were added live)
        /// keeps its Effects.
        /// </summary>
        public void UpdateEffects(IEnumerable<EffectTrack> availableEffects)
            {
            // A reference whose Id matches no available effect drops out of the join.
            // _effectReferences is kept, so a later call with more effects can still match it.
            if (_effectReferences != null && _effectReferences.Count > 0)
                {
                var newEffects = availableEffects.Join(_effectReferences, effect => effect.Id, effectRef => effectRef.Id,
                                                       (effect, effectRef) => effect);
                Effects = new ObservableCollection<EffectTrack>(newEffects);
                foreach (EffectTrack effect in Effects)
                    {
                    effect.PropertyChanged -= EffectPropertyChanged;
                    effect.PropertyChanged += EffectPropertyChanged;
                    DeconflictEffectPort(effect);
                    effect.Node = this;
                    }
                }
            }

        /// <summary>
        /// Activates the node's port associated with an effect.
        /// </summary>
        /// <param name="port">The effect's port on the node</param>
        /// <param name="on">True to activation, false to deactive</param>
        public void SetEffectState(EffectPort port, bool on)
            {
            // An EffectPort outside P0 to P7 leaves the bit at None, so the mask stays the same
            // and nothing is sent.
            var state = GpioPorts.None;
            switch (port)
                {
                case EffectPort.P0:
                    state = GpioPorts.Port0;
                    break;
                case EffectPort.P1:
                    state = GpioPorts.Port1;
                    break;
                case EffectPort.P2:
                    state = GpioPorts.Port2;
                    break;
                case EffectPort.P3:
                    state = GpioPorts.Port3;
                    break;
                case EffectPort.P4:
                    state = GpioPorts.Port4;
                    break;
                case EffectPort.P5:
                    state = GpioPorts.Port5;
                    break;
                case EffectPort.P6:
                    state = GpioPorts.Port6;
                    break;
                case EffectPort.P7:
                    state = GpioPorts.Port7;
                    break;
                }

            // Worked example: with Port0 and Port2 set, switching P1 on gives Port0|Port1|Port2
            // and sends one packet. Switching P1 on again leaves the mask equal and sends nothing.
            GpioPorts ports = _effectPortStates;
            if (on)
                {
                ports |= state;
                }
            else
                {
                ports &= ~state;
                }

            if (_effectPortStates != ports)
                {
                SetEffectPorts(ports);
                // The mask is stored once the send is issued, whatever the unit later reports;
                // HandleRemoteResponse only changes ConnectionState.
                _effectPortStates = ports;
                }
            }

        /// <summary>
        /// The AuxPort member's numeric value is passed as the remote port number, addressed by
        /// both the 64-bit and 16-bit address.
        /// </summary>
        private void SetXBeePorts(AuxPort port, DIOnMode mode)
            {
            XBeeIO.Instance.BeginRemotePortSet(SerialNumber, ShortAddress, (int) port, mode);
            }

        /// <summary>
        /// Register setup runs before the first write, and later writes skip it while
        /// _portsConfigured stays true. The packet is addressed only by the 64-bit serial.
        /// </summary>
        private void SetEffectPorts(GpioPorts ports)
            {
            SetupPorts();
            var gpio = new GpioWrite(ports);

            XBeeIO.Instance.BeginRemoteTx(SerialNumber, gpio.GetPacket(), HandleRemoteResponse);
            }

        public void SetupPorts()
            {
            // The two register writes go out in order, with the calling thread blocked for 100 ms
            // between them. The flag is set once both sends are issued, without waiting for
            // results, so only Initialize causes a resend.
            if (!_portsConfigured)
                {
                var portConf1 = new PortConf1RegisterWrite();
                XBeeIO.Instance.BeginRemoteTx(SerialNumber, portConf1.GetPacket(), HandleRemoteResponse);
                System.Threading.Thread.Sleep(100);
                var portConf2 = new PortConf2RegisterWrite();
                XBeeIO.Instance.BeginRemoteTx(SerialNumber, portConf2.GetPacket(), HandleRemoteResponse);
                _portsConfigured = true;
                }
            }

        /// <summary>
        /// Success marks the node Connected and NoAck marks it Disconnected; any other status
        /// leaves the state unchanged.
        /// </summary>
        private void HandleRemoteResponse(TxStatusType statusType)
            {
            if (statusType == TxStatusType.Success)
                {
                ConnectionState = ConnectionState.Connected;
                }
            else if (statusType == TxStatusType.NoAck)
                {
                ConnectionState = ConnectionState.Disconnected;
                }
            }

        /// <summary>
        /// To be called by the Field
        /// </summary>
        public void Initialize()
            {
            // This disarms the node and forces the registers to be rewritten. It then switches all
            // eight outputs on and back off. These writes bypass _effectPortStates, which is then
            // cleared to match the outputs, all off.
            IsArmed = false;
            _portsConfigured = false;
            SetupPorts();

            // The second SetEffectPorts call finds _portsConfigured already true, so the registers
            // are written only once here.
            SetEffectPorts((GpioPorts)0xFF);
            SetEffectPorts(GpioPorts.None);
            _effectPortStates = GpioPorts.None;

            }

        public void SyncRemoteUnitName()
            {
            // Nothing is sent until both addresses are known, and a blank Name is never pushed.
            if (_address16 == null || _address64 == null)
                {
                return;
                }

            if (!String.IsNullOrWhiteSpace(Name))
                {
                XBeeIO.Instance.SetNodeId(SerialNumber, ShortAddress, Name);
                }
            }

        /// <summary>
        /// Added effects are subscribed, deconflicted against the others and linked to this node,
        /// while removed ones are unsubscribed and unlinked. EffectsChanged fires before the size
        /// check, so a ninth effect is already in the collection and linked when the exception is
        /// thrown.
        /// </summary>
        private void EffectsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
            if (e.NewItems != null)
                {
                foreach (EffectTrack track in e.NewItems)
                    {
                    track.PropertyChanged += EffectPropertyChanged;
                    DeconflictEffectPort(track);
                    track.Node = this;
                    }
                }
            if (e.OldItems != null)
                {
                foreach (EffectTrack track in e.OldItems)
                    {
                    track.PropertyChanged -= EffectPropertyChanged;
                    track.Node = null;
                    }
                }

            OnEffectsChanged();

            if (Effects.Count > MaxEffects)
                {
                throw new InvalidOperationException(String.Format(
                    "Nodes cannot support than {0} effects", MaxEffects));
                }
            }

        /// <summary>
        /// When DeconflictEffectPort moves an effect and that effect announces its Port change,
        /// this handler deconflicts it in turn. Example: with effects on P0 and P1, a new one on P0
        /// moves the old P0 effect to P1, which then moves the old P1 effect to P2.
        /// </summary>
        private void EffectPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
            var effect = sender as EffectTrack;
            switch (e.PropertyName)
                {
                case "Port":
                    DeconflictEffectPort(effect);
                    break;

                // The node takes the hover value of whichever effect changed last.
                case "IsHovered":
                    if (effect != null)
                        {
                        IsHovered = effect.IsHovered;
                        }
                    break;

                case "IsHot":
                    OnPropertyChanged("IsHot");
                    break;
                }
            }

        public event EventHandler EffectsChanged;

        private void OnEffectsChanged()
            {
            if (EffectsChanged != null)
                {
                EffectsChanged(this, EventArgs.Empty);
                }
            }

        /// <summary>
        /// Only the first other effect sharing the port is moved, up by one; the effect passed in
        /// keeps its port.
        /// </summary>
        private void DeconflictEffectPort(EffectTrack effect)
            {
            EffectTrack next = Effects.FirstOrDefault(e => (e.Port == effect.Port) && (e != effect));
            if (next != null)
                {
                next.Port = next.Port + 1;
                }
            }

        protected void OnPropertyChanged(string property)
            {
            if (PropertyChanged != null)
                {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }

        private XBeeAddress16 _address16;
        private XBeeAddress64 _address64;
        private bool _armed;
        private readonly List<IdRef<EffectTrack>> _effectReferences;
        private ConnectionState _connectionState;
        /// <summary>
        /// This is the last output mask sent to the unit, one bit per effect port, and
        /// SetEffectState compares against it to skip redundant writes.
        /// </summary>
        private GpioPorts _effectPortStates;
        private ObservableCollection<EffectTrack> _effects;
        private Field _field;
        private bool _hovered;
        private ObservablePoint _location = new ObservablePoint();
        private byte _lastFinalHopSignalStrength;
        private string _name;
        /// <summary>
        /// This is set once the register writes have been issued and cleared only by Initialize.
        /// </summary>
        private bool _portsConfigured;
        private bool _selected;
        private bool _visible;
        private string _nodeIdentifier;
        }
    }

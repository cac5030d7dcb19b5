/*
 * Wraps one XBee radio modem behind a single shared instance and offers node discovery, remote pin
 * setting, transmit and node renaming to WPF bindings. Setting SerialPortName or calling
 * TryFindXBee opens a modem and keeps it only if it answers a ping. While no modem is held, the
 * Begin methods and SetNodeId return without sending anything. Replies come back through
 * XbeeFrameReceived. Discovery replies are passed to the owning dispatcher as events, and transmit
 * statuses are matched by frame ID to callbacks in a locked static table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Threading;
using MFToolkit.Net.XBee;


namespace LaunchPad.Core
{
	public sealed class XBeeIO : DispatcherObject, IDisposable, INotifyPropertyChanged
	{
		#region Members

		#region Locks
		/// <summary>
		/// Holds callbacks waiting for a transmit status, keyed by the frame ID of their request.
		/// Each entry is removed when its status arrives. Reusing an ID that is still pending
		/// replaces the earlier callback.
		/// </summary>
		private static readonly Dictionary<int, Action<TxStatusType>> PendingCompleteFrameActions = new Dictionary<int, Action<TxStatusType>>( );
		private static readonly object PendingCompleteFrameActionsLock = new object();
		#endregion
		#region Private Fields
		private static XBee _xbee;
		private static String _serialPortName;
		#endregion
		#endregion


		#region Singleton Constructor
		private XBeeIO()
		{
		}

		/// <summary>
		/// Thread-safe Singleton Instance
		/// </summary> 
		public static XBeeIO Instance
		{
			get
			{
				// Nested's static field is set once by the runtime's type initializer, which gives
				// a single instance without an explicit lock.
				return Nested.instance;
			}
		}

		/// <summary>
		/// Gets or Sets the serial port name.
		/// </summary>
		public String SerialPortName
		{
			get
			{
				return _serialPortName;
			}
			set
			{
				if( _serialPortName != value )
				{
					_serialPortName = value;
					// The modem on the previous port is closed first. On failure TryCreateXBee sets
					// _xbee to null, so choosing a port with no answering modem makes IsAvailable
					// false.
					if( _xbee != null )
						_xbee.Dispose();
					TryCreateXBee( value, out _xbee );
					OnPropertyChanged( "SerialPortName" );
				}
			}
		}

		public static IEnumerable<String> SerialPortNames {
			get {
				return SerialPort.GetPortNames();
			}
		}

		public void Dispose() {
			if (_xbee != null) {
				_xbee.Dispose();
			}
		}
		#endregion

		#region Events
		public event EventHandler NodeDiscoveryStarting;
		public event EventHandler NodeDiscovered;
		public event EventHandler NodeDiscoveryComplete;
		#endregion

		#region Methods
		public void BeginNodeDiscovery()
		{
			// With no modem at all, discovery does nothing. A modem that is held but closed
			// triggers a search of the ports first.
			if( _xbee == null )
				return;

			if( !_xbee.IsOpen )
				TryFindXBee();

			if( NodeDiscoveryStarting != null )
				NodeDiscoveryStarting( this, null );

			if( _xbee != null)
				_xbee.ExecuteNonQuery( new NodeDiscoverCommand( ) );
		}
		public void BeginRemotePortSet( XBeeAddress64 address, XBeeAddress16 shortAddress , Int32 port, DIOnMode mode ) {
			if (_xbee == null)
				return;

			if (!_xbee.IsOpen && !TryFindXBee())
				return;

			var diOnCommand = new DIOnCommand((UInt32)port, mode);
			_xbee.ExecuteNonQuery( new RemoteAtRequest( address, shortAddress, true, diOnCommand ) );
		}
		public void BeginRemoteTx(XBeeAddress64 address, byte[] data, Action<TxStatusType> onComplete) {
			if (_xbee == null)
				return;

			if (!_xbee.IsOpen && !TryFindXBee())
				return;

			TxRequest64 txRequest = new TxRequest64( address, data );
			// The callback is stored before the request is sent, so a status that returns quickly
			// still finds it. A null callback leaves no entry.
			if (onComplete != null)
				lock (PendingCompleteFrameActionsLock)
					PendingCompleteFrameActions[txRequest.FrameID] = onComplete;

			_xbee.ExecuteNonQuery( txRequest );
		}

		public void SetNodeId( XBeeAddress64 address, XBeeAddress16 shortAddress, String id ) {
			if (_xbee == null)
				return;

			if (!_xbee.IsOpen && !TryFindXBee())
				return;

			var nodeIdentifier = new NodeIdentifierCommand(id);
			_xbee.ExecuteNonQuery( new RemoteAtRequest( address, shortAddress, true, nodeIdentifier ) );
			// Apply-changes is sent second, after the identifier command whose change it applies
			// on the remote node.
			var applyChanges = new ApplyChangesCommand();
			_xbee.ExecuteNonQuery( new RemoteAtRequest( address, shortAddress, true, applyChanges ) );
		}

		/// <summary>
		/// The handler is attached before Open, so frames arriving as soon as the port opens reach
		/// XbeeFrameReceived. IOException, UnauthorizedAccessException or an unanswered ping closes
		/// the modem and returns false with xbee null. Other exceptions pass to the caller.
		/// </summary>
		private Boolean TryCreateXBee( string portName, out XBee xbee ) {
			xbee = new XBee( portName );
			try {
				xbee.FrameReceived += new FrameReceivedEventHandler( XbeeFrameReceived );
				xbee.Open();
				if (xbee.Ping())
					return true;
			} catch( IOException ) {
			} catch( UnauthorizedAccessException ) {

			}
			xbee.Dispose();
			xbee = null;
			return false;
		}

		public Boolean TryFindXBee() {
			// Stops at the first port whose modem answers a ping. If none answers, the held modem
			// and name stay as they were.
			foreach( String portName in SerialPortNames ) {
				XBee xbee;
				if( TryCreateXBee( portName, out xbee ) ) {
					// Sets the field directly, so the port is not opened a second time, and tells
					// bindings of the new name.
					_serialPortName = xbee.SerialPort.PortName;
					_xbee = xbee;
					OnPropertyChanged( "SerialPortName" );
					return true;
				}
			}
			return false;
		}

		public Boolean IsAvailable {
			get {
				return _xbee != null;
			}
		}

		private void XbeeFrameReceived( object sender, FrameReceivedEventArgs e ) {
			// Among AT responses only ND is handled. Frame types other than AT responses and
			// transmit statuses are ignored.
			if (e.Response is IAtCommandResponse) {
				var atResponse = e.Response as IAtCommandResponse;
				switch (atResponse.Command) {
					case "ND":
						ProcessNodeDiscover(atResponse);
						break;
				}
			} else if (e.Response is TxStatusResponse) {
				TxStatusResponse txResponse = e.Response as TxStatusResponse;
				lock (PendingCompleteFrameActionsLock) {
					Action<TxStatusType> onComplete;
					if (PendingCompleteFrameActions.TryGetValue(txResponse.FrameID, out onComplete)) {
						// The callback runs asynchronously through the delegate's BeginInvoke, so
						// it does not run under the lock or on the receiving thread.
						onComplete.BeginInvoke( txResponse.Status, null, null );
						PendingCompleteFrameActions.Remove(txResponse.FrameID);
					}
				}
			}
		}

		private delegate void NodeDiscoveredDelegate( NodeDiscover node );
		private delegate void NodeDiscoveryCompleteDelegate();

		private void ProcessNodeDiscover(IAtCommandResponse response) {
			// Each discovered node arrives as a reply carrying a value, and a closing reply with a
			// null or empty value marks the end of discovery. Both are queued to the dispatcher of
			// the thread that created the instance, so event handlers run there.
			if (response.Value != null && response.Value.Length > 0) {
				NodeDiscover nodeDiscover = NodeDiscover.Parse( response );
				Dispatcher.BeginInvoke( DispatcherPriority.Normal, new NodeDiscoveredDelegate( OnNodeDiscovered ), nodeDiscover );
			} else {
				Dispatcher.BeginInvoke( DispatcherPriority.Normal, new NodeDiscoveryCompleteDelegate(OnNodeDiscoveryComplete) );
			}
		}

		private void OnNodeDiscovered(NodeDiscover nodeDiscover) {
			if (NodeDiscovered != null)
				NodeDiscovered( this, new NodeDiscoverEventArgs( nodeDiscover ) );
		}

		private void OnNodeDiscoveryComplete() {
			if( NodeDiscoveryComplete != null )
				NodeDiscoveryComplete( this, null );
		}

		#endregion

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Raises when a property is changed
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Callback for a property changed event
		/// </summary>
		private void OnPropertyChanged( String propertyName )
		{
			if( PropertyChanged != null )
				PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
		}
		#endregion

		#region Nested Classes
		class Nested
		{
			internal static readonly XBeeIO instance = new XBeeIO();
		}
		#endregion

	}
}

/*
 * Lists the nodes of a Field and acts on them. The discover button makes sure the XBeeIO
 * controller is available and starts node discovery. A double-click opens, or re-activates, one
 * NodeDialog per node. Dragging a selected node past the system drag distance starts a move drag.
 * The add button appends a node under the first free NodeN name. Open dialogs are kept in
 * _nodeDialogs until each one closes, and all of them are closed when the control unloads.
 * _mouseStartPoint carries the press position from the button-down handler to the mouse-move
 * handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LaunchPad.Core.Dialogs;
using System.Collections.Generic;

namespace LaunchPad.Core.Controls
{
    /// <summary>
    /// Interaction logic for NetworkControl.xaml
    /// </summary>
    public partial class NetworkControl : UserControl
    {
        /// <summary>
        /// One entry per open dialog: it is added when the dialog is shown and removed in
        /// DialogClosed, so a node never has two dialogs at once.
        /// </summary>
        readonly List<NodeDialog> _nodeDialogs = new List<NodeDialog>();
        
        public NetworkControl()
        {
            InitializeComponent();

            this.Unloaded += NetworkControlUnloaded;
        }

        void NetworkControlUnloaded(object sender, RoutedEventArgs e)
        {
            // Over a copy, since each Close removes its dialog from the list (DialogClosed).
            _nodeDialogs.ToList().ForEach(dialog => dialog.Close());
        }

        void DiscoverButtonClick(object sender, RoutedEventArgs e)
        {
            if (!XBeeIO.Instance.IsAvailable)
            {
                // The controller is searched for only when it is not already available; a failed
                // search returns before discovery is attempted.
                if (!XBeeIO.Instance.TryFindXBee())
                {
                    MessageBox.Show("Sorry, no XBee controller found (or possibly inaccessible)");
                    return;
                }
            }

            try
            {
                XBeeIO.Instance.BeginNodeDiscovery();
            }
            catch(Exception ex)
            {
                // Formatting the exception object itself puts its type, message and stack trace
                // into the message box.
                MessageBox.Show(String.Format("Sorry, couldn't connect to network.  {0}", ex));
            }
        }

        void NodeListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null)
            {
                // Mirrors the list's selection onto each Node's IsSelected flag, for items gained
                // and for items lost.
                foreach (Node node in e.AddedItems)
                    node.IsSelected = true;
            }

            if (e.RemovedItems != null)
            {
                foreach (Node node in e.RemovedItems)
                    node.IsSelected = false;
            }
        }

        void NodeListViewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var node = nodeListView.SelectedItem as Node;
            if (node != null)
            {
                // Dialogs are matched to nodes by reference through their DataContext, so a second
                // double-click on the same node finds the existing dialog.
                NodeDialog dialog = _nodeDialogs.Find(item => item.DataContext == node);

                if (dialog == null)
                {
                    var owner = Window.GetWindow(this);

                    dialog = new NodeDialog()
                    {
                        DataContext = node,
                        Title = String.Format("Node {0}", node.Name),
                        Owner = owner
                    };
                    dialog.Closed += DialogClosed;
                    dialog.Show();

                    _nodeDialogs.Add(dialog);
                }
                else
                {
                    // Activate raises the window and gives it focus; Focus alone would not bring
                    // it forward.
                    dialog.Activate();
                }
            }
        }

        void DialogClosed(object sender, EventArgs e)
        {
            _nodeDialogs.Remove(sender as NodeDialog);
        }

        Point _mouseStartPoint;
        
        void NodeListViewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                // Taken relative to the same null element as e.GetPosition(null) in the move
                // handler, so the two points can be subtracted.
                _mouseStartPoint = Mouse.GetPosition(null);
                e.Handled = true;
            }
        }

        void NodeListViewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var node = nodeListView.SelectedItem as Node;
                if (node != null)
                {
                    Point currentMousePoint = e.GetPosition(null);
                    Vector deltaMousePosition = _mouseStartPoint - currentMousePoint;
                    // Example: press at (100,100), move to (103,110), with both minimum distances
                    // at 4. The X difference of 3 is under 4, but the Y difference of 10 is over,
                    // so the drag starts.
                    bool dragThresholdMet = (Math.Abs(deltaMousePosition.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(deltaMousePosition.Y) > SystemParameters.MinimumVerticalDragDistance);

                    if (e.LeftButton == MouseButtonState.Pressed && dragThresholdMet)
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            // Drop targets must ask for the same "nodeFormat" key to get the Node
                            // back.
                            var data = new DataObject("nodeFormat", node);
                            DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
                        }));
                }
            }
        }

        private void AddNodeButtonClick(object sender, RoutedEventArgs e)
        {
            var field = DataContext as Field;
            if (field == null)
                return;

            // The sequence is lazy: Except streams Node0, Node1 and so on, skipping names already
            // used, and First stops at the first gap. With Node0 and Node2 present it yields
            // Node1.
            var allNames = Enumerable.Range(0, Int32.MaxValue).Select(i => String.Format("Node{0}", i));
            var nodeNames = field.Nodes.Select(n => n.Name);
            var unusedNames = allNames.Except(nodeNames);
            string firstUnusedName = unusedNames.First();
            field.Nodes.Add(new Node()
            {
                Name = firstUnusedName
            });
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using LaunchPad.Core.Maths;
using NotifyCollectionChangedEventArgs = System.Collections.Specialized.NotifyCollectionChangedEventArgs;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace LaunchPad.Core.Controls
{
    /// <summary>
    /// Interaction logic for MapControl.xaml. This enables the user to move nodes and effects, and it manages the
    /// conversion between "relative" positions, in [0,100], and the UI.
    /// </summary>
    public partial class MapControl
    {
        // Gets the source collection of items that should be displayed on the map.
        #region Nodes, ItemsSource property (Observable Collection)

        /// <summary>
        /// Indentifies the <see cref="Nodes"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NodesProperty =
            DependencyProperty.Register("Nodes", typeof(ObservableCollection<Node>),
            typeof(MapControl), new PropertyMetadata(OnNodesChanged));

        /// <summary>
        /// Gets or sets a collection used to generate the content of the map.
        /// This is a dependency property.
        /// </summary>
        /// <returns>
        /// A collection that is used to generate the content of the map. The default is null.
        /// </returns>
        public ObservableCollection<Node> Nodes
        {
            get { return (ObservableCollection<Node>)GetValue(NodesProperty); }
            set { SetValue(NodesProperty, value); }
        }

        #endregion

        #region Effects, ItemsSource property (Observable Collection)

        /// <summary>
        /// Identifies the <see cref="Effects"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EffectsProperty =
            DependencyProperty.Register("Effects", typeof(ObservableCollection<Track>),
            typeof(MapControl), new PropertyMetadata(OnEffectsChanged));

        /// <summary>
        /// Gets or sets a collection used to generate the content of the map.
        /// This is a dependency property.
        /// </summary>
        /// <returns>
        /// A collection that is used to generate the content of the map. The default is null.
        /// </returns>
        public ObservableCollection<Track> Effects
        {
            get { return (ObservableCollection<Track>)GetValue(EffectsProperty); }
            set { SetValue(EffectsProperty, value); }
        }

        #endregion

        /// <summary>
        /// Converts between relative map positions in [0,100] and canvas pixels; the constructor
        /// points it at this control so it can read ActualWidth.
        /// </summary>
        private readonly XPositionConverter xConverter = new XPositionConverter();
        private readonly YPositionConverter yConverter = new YPositionConverter();
        /// <summary>
        /// Drag-selection anchor in canvas coordinates, set on left button down and used as the
        /// fixed corner of the selection rectangle.
        /// </summary>
        private Point _clickPos;
        /// <summary>
        /// Snapshot of every selected item's rectangle taken when a drag starts; each move offsets
        /// these originals rather than the current positions, so small corrections do not
        /// accumulate.
        /// </summary>
        private Dictionary<MapItemControl, Rect> _initialItemPositions;
        /// <summary>
        /// Items that were selected before a box selection began; Extended and Inverted modes
        /// combine the box result with this list.
        /// </summary>
        private List<IMappable> _selectedItems;
        private SelectionMode SelectionMode { get; set; }

        public MapControl()
        {
            InitializeComponent();
            // The converters are created in field initializers before "this" can be passed, so the
            // control is assigned here; Convert reads MapControl.ActualWidth and ActualHeight.
            xConverter.MapControl = this;
            yConverter.MapControl = this;
            SizeChanged += MapControlSizeChanged;
            MouseUp += MapControlMouseUp;
            MouseLeftButtonDown += MapControlMouseLeftButtonDown;
            MouseMove += MapControlMouseMove;
            selectionRect.SizeChanged += SelectionRectSizeChanged;
        }

        // Returns a reference to the MapControl that the Nodes property was explicitly set on.
        #region OnNodesChanged

        private static void OnNodesChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var mapControl = sender as MapControl;
            if (mapControl != null)
                mapControl.OnNodesChanged(e);
        }

        private static void OnEffectsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var mapControl = sender as MapControl;
            if (mapControl != null)
                mapControl.OnEffectsChanged(e);
        }

        #endregion

        // Called when the Nodes property changes, and removes the old change handlers and add new change handlers if the "old value" and "new value" are not null, respectively.
        #region OnNodesChanged(e.OldValue != null), OnNodesChanged(e.NewValue != null)

        /// <summary>
        /// Called when the Nodes property changes and updates the node controls accordingly.
        /// </summary>
        /// <param name="e"></param>
        protected void OnNodesChanged(DependencyPropertyChangedEventArgs e)
        {
            // If collection value previously set, unregister change handler and remove all item controls.
            if (e.OldValue != null)
            {
                (e.OldValue as ObservableCollection<Node>).CollectionChanged -= NodesCollectionChanged;

                // Controls for the old collection are removed so that switching collections does
                // not leave stale controls on the canvas.
                var nodes = e.OldValue as ObservableCollection<Node>;
                foreach (var node in nodes)
                    Remove(node);
            }

            // If collection value being changed to, register change handler and add item controls.
            if (e.NewValue != null)
            {
                (e.NewValue as ObservableCollection<Node>).CollectionChanged += NodesCollectionChanged;

                var collection = e.NewValue as ObservableCollection<Node>;
                foreach (var node in collection)
                    AddNode(node);
            }
        }

        #endregion

        protected void OnEffectsChanged(DependencyPropertyChangedEventArgs e)
        {
            // If collection value previously set, unregister change handler and remove all item controls.
            if (e.OldValue != null)
            {
                (e.OldValue as ObservableCollection<Track>).CollectionChanged -= EffectsCollectionChanged;

                // Only EffectTrack entries get map controls; other Track types in the collection
                // are ignored both when adding and when removing.
                var effects = (e.OldValue as ObservableCollection<Track>).OfType<EffectTrack>();
                foreach (var effect in effects)
                    Remove(effect);
            }

            // If collection value being changed to, register change handler and add item controls.
            if (e.NewValue != null)
            {
                (e.NewValue as ObservableCollection<Track>).CollectionChanged += EffectsCollectionChanged;

                var collection = (e.NewValue as ObservableCollection<Track>).OfType<EffectTrack>();
                foreach (var effect in collection)
                    AddEffect(effect);
            }
        }

        // Adds or removes an item from the map, when an item is added or removed (obviously) from the Items (and hence, ItemsSource) property.
        #region ItemsCollectionChanged

        private void NodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Replace notification carries both NewItems and OldItems, so both are handled. A
            // Reset (Clear) carries neither, so every node control is removed.
            if (e.NewItems != null)
                foreach (Node node in e.NewItems)
                    AddNode(node);
            if (e.OldItems != null)
                foreach (Node node in e.OldItems)
                    Remove(node);
            if (e.Action == NotifyCollectionChangedAction.Reset)
                foreach (var control in GetItemControls().OfType<MapNodeControl>().ToList())
                    Remove((IMappable)control.DataContext);
        }

        private void EffectsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (var effect in e.NewItems.OfType<EffectTrack>())
                    AddEffect(effect);
            if (e.OldItems != null)
                foreach (var effect in e.OldItems.OfType<EffectTrack>())
                    Remove(effect);
            if (e.Action == NotifyCollectionChangedAction.Reset)
                foreach (var control in GetItemControls().OfType<MapEffectControl>().ToList())
                    Remove((IMappable)control.DataContext);
        }

        /// <summary>
        /// Adds a new item to the map.
        /// </summary>
        /// <param name="node">The new item added.</param>
        private void AddNode(Node node)
        {
            var control = new MapNodeControl();
            // A new node takes the current state of the "Show nodes" check box so that it matches
            // nodes that are already shown or hidden.
            node.IsVisible = nodeVisibilityCheckBox.IsChecked.Value;
            AddMappable(node, control);
        }

        private void AddEffect(EffectTrack effect)
        {
            var control = new MapEffectControl();
            AddMappable(effect, control);
        }

        private void AddMappable(IMappable item, MapItemControl control)
        {
            var posXBinding = new Binding("Location.X") { Converter = xConverter };
            var posYBinding = new Binding("Location.Y") { Converter = yConverter };
            // The bindings are TwoWay so that dragging a control writes the converted relative
            // position back to Location.
            posYBinding.Mode = posXBinding.Mode = BindingMode.TwoWay;
            control.SetBinding(MapItemControl.PositionXProperty, posXBinding);
            control.SetBinding(MapItemControl.PositionYProperty, posYBinding);

            var visibilityBinding = new Binding("IsVisible") { Converter = new VisibilityConverter() };
            control.SetBinding(UIElement.VisibilityProperty, visibilityBinding);

            mapCanvas.Children.Add(control);
            // DataContext is set after the bindings are made; the bindings resolve against the
            // item from this point on.
            control.DataContext = item;

            control.Selected += ItemSelected;
            control.PositionChanging += ItemPositionChanging;
            control.PositionChanged += ItemPositionChanged;

            // line between an effect and its node
            if (item is EffectTrack)
            {
                System.Windows.Shapes.Line link = new System.Windows.Shapes.Line();
                // A ZIndex of -1 draws the link under the item controls so it does not cover them
                // or catch their clicks.
                link.SetValue(Panel.ZIndexProperty, -1);
                link.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                link.StrokeThickness = 1;

                // The link runs from the effect's own position (X1/Y1) to its node's position
                // (X2/Y2). The same converters are used, so both ends follow the canvas size.
                var v2PxBinding = new Binding("Node.Location.X") { Converter = xConverter };
                var v2PyBinding = new Binding("Node.Location.Y") { Converter = yConverter };
                // While the effect has no node, the Node path cannot resolve, and FallbackValue
                // hides the link.
                var visibilityBinding2 = new Binding("Node.IsVisible")
                {
                    Converter = new VisibilityConverter(),
                    FallbackValue = Visibility.Collapsed
                };

                link.SetBinding(System.Windows.Shapes.Line.X1Property, posXBinding);
                link.SetBinding(System.Windows.Shapes.Line.Y1Property, posYBinding);
                link.SetBinding(System.Windows.Shapes.Line.X2Property, v2PxBinding);
                link.SetBinding(System.Windows.Shapes.Line.Y2Property, v2PyBinding);
                link.SetBinding(UIElement.VisibilityProperty, visibilityBinding2);

                link.DataContext = item;

                mapCanvas.Children.Add(link);
            }

            // keep the item from being placed at negative coordinates
            control.PositionX = Math.Max(control.PositionX, 0);
            // Clamping after the bindings exist pushes any negative start position back through
            // the TwoWay binding into Location.
            control.PositionY = Math.Max(control.PositionY, 0);
        }

        private void ItemPositionChanging(object sender, EventArgs e)
        {
            // Records every selected control, not only the one being dragged, so that the whole
            // selection moves together.
            _initialItemPositions = GetItemControls()
                .Where(control => ((IMappable)control.DataContext).IsSelected)
                .ToDictionary(control => control, control => control.Rect);
        }

        /// <summary>
        /// Returns the shift needed to move rect back inside container. The Right and Bottom checks
        /// run last and overwrite Left and Top, so a rect larger than the container is aligned to
        /// the right and bottom edges.
        /// </summary>
        private static Vector UncontainedBy(Rect rect, Rect container)
        {
            var correction = new Vector();
            if (rect.Left < container.Left)
                correction.X = container.Left - rect.Left;
            if (rect.Top < container.Top)
                correction.Y = container.Top - rect.Top;

            if (rect.Right > container.Right)
                correction.X = container.Right - rect.Right;

            if (rect.Bottom > container.Bottom)
                correction.Y = container.Bottom - rect.Bottom;
            return correction;
        }

        private void ItemPositionChanged(object sender, MapItemControl.PositionChangedEventArgs e)
        {
            if (_initialItemPositions != null && _initialItemPositions.Any())
            {
                var mapRect = new Rect(0, 0, mapCanvas.ActualWidth, mapCanvas.ActualHeight);
                var translate = e.Distance;
                // All rectangles are offset and then united, so the selection is clamped as one
                // group and its members keep their relative spacing. For example, a union at x=-5
                // gets a correction of +5.
                var union =
                    _initialItemPositions.Select(pair => Rect.Offset(pair.Value, translate)).Aggregate(
                        (rect, rect1) => Rect.Union(rect1, rect));
                if (!mapRect.Contains(union))
                    translate = Vector.Add(translate, UncontainedBy(union, mapRect));

                Dictionary<MapItemControl, Rect> newRects =
                    _initialItemPositions.ToDictionary(pair => pair.Key, pair => Rect.Offset(pair.Value, translate));
                // Checked again because clamping the union cannot fit a group wider or taller than
                // the map; in that case nothing moves.
                if (newRects.All(pair => mapRect.Contains(pair.Value)))
                    foreach (var pair in newRects)
                    {
                        // Rect is the control's bounding box and PositionX/PositionY are its
                        // centre, so half the width and height is added back.
                        pair.Key.PositionX = pair.Value.X + pair.Value.Width / 2;
                        pair.Key.PositionY = pair.Value.Y + pair.Value.Height / 2;
                    }
            }
        }
        
        #endregion

        /// <summary>
        /// Sets the selection mode of the map control, based on the modifier keys, to single, extended (control key), or inverted (control and shift keys).
        /// </summary>
        private void SetSelectionMode()
        {
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                // Ctrl+Shift gives Inverted and Ctrl alone gives Extended; Shift without Ctrl
                // falls through to Single.
                SelectionMode = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)
                                    ? SelectionMode.Inverted
                                    : SelectionMode.Extended;
                return;
            }
            SelectionMode = SelectionMode.Single;
        }

        /// <summary>
        /// Called when a map item is clicked. Updates the selection; a double click on a node selects its effects.
        /// </summary>
        private void ItemSelected(object sender, MouseButtonEventArgs e)
        {
            var itemControl = (MapItemControl)sender;
            var item = (IMappable)itemControl.DataContext;
            SetSelectionMode();

            switch (e.ClickCount)
            {
                case 1:
                    if (SelectionMode == SelectionMode.Extended)
                    {
                        // Extended mode toggles only the clicked item and leaves the rest of the
                        // selection as it is.
                        item.IsSelected = !item.IsSelected;
                        break;
                    }
                    foreach (var selectedItem in GetMappableItems())
                    {
                        // Single mode clears all other items and toggles the clicked one, so
                        // clicking an item that is already the only one selected deselects it.
                        if (selectedItem == item) selectedItem.IsSelected = !selectedItem.IsSelected;
                        else selectedItem.IsSelected = false;
                    }
                    break;
                case 2:
                    if (sender is MapNodeControl)
                    {
                        var node = (Node)itemControl.DataContext;
                        // A double click adds the node's effects to the selection without clearing
                        // anything else.
                        foreach (var effect in node.Effects) effect.IsSelected = true;
                    }
                    break;
            }
        }

        // Remove the specified item from the map.
        private void Remove(IMappable item)
        {
            // An effect's link Line has the effect as its DataContext too, so it goes with it.
            var targetControls = GetItemControls().Where(c => c.DataContext == item).Cast<UIElement>()
                .Concat(GetNodeLines().Where(line => line.DataContext == item)).ToList();
            foreach (var control in targetControls)
                mapCanvas.Children.Remove(control);
        }

        private IEnumerable<UIElement> GetMapControls()
        {
            // This can run before InitializeComponent has created the canvas.
            if (mapCanvas == null)
                return Enumerable.Empty<UIElement>();
            return mapCanvas.Children.Cast<UIElement>();
        }

        private IEnumerable<MapItemControl> GetItemControls()
        {
            return GetMapControls().OfType<MapItemControl>();
        }

        private IEnumerable<IMappable> GetMappableItems()
        {
            return GetItemControls().Select(item => item.DataContext).Cast<IMappable>();
        }

        private IEnumerable<System.Windows.Shapes.Line> GetNodeLines()
        {
            return
                GetMapControls().OfType<System.Windows.Shapes.Line>().Where(
                    line => line.DataContext is EffectTrack);
        }

        /// <summary>
        /// Occurs when the map size changes, so that we can update the binding on the position properties.
        /// </summary>
        private void MapControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            //Recalulate positions of effects
            foreach (var item in GetItemControls()) item.UpdateBindings();

            // Line endpoints are bound through converters that read the control's size. A resize
            // does not change their source, so the targets are refreshed by hand.
            var properties = new[]
            {
                System.Windows.Shapes.Line.X1Property,
                System.Windows.Shapes.Line.X2Property,
                System.Windows.Shapes.Line.Y1Property,
                System.Windows.Shapes.Line.Y2Property
            };
            foreach (var element in GetNodeLines())
                foreach (var property in properties)
                {
                    var binding = element.GetBindingExpression(property);
                    if (binding != null) binding.UpdateTarget();
                }
        }

        private void UnselectAll()
        {
            foreach (var selectedItem in GetMappableItems()) selectedItem.IsSelected = false;
        }

        /// <summary>
        /// Occurs when the left mouse button is pressed, for selection of items.
        /// Left mouse down
        /// </summary>
        private void MapControlMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetSelectionMode();
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _clickPos = e.GetPosition(mapCanvas);
                selectionRect.Visibility = Visibility.Visible;

                // In Single mode the selection is cleared first, so the _selectedItems snapshot is
                // empty and only the box decides the selection.
                if (SelectionMode == SelectionMode.Single) UnselectAll();

                _selectedItems = GetMappableItems().Where(item => item.IsSelected).ToList();

                // Capturing the mouse keeps MouseMove and MouseUp arriving here while the box is
                // dragged off the control; IsMouseCaptured also marks that a box drag is in
                // progress.
                CaptureMouse();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Occurs when a mouse button is released; ends the selection.
        /// </summary>
        private void MapControlMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }

            selectionRect.Visibility = Visibility.Collapsed;
        }

        private void MapControlMouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                var p = e.GetPosition(mapCanvas);
                // The pointer is clamped to the control area so the box cannot extend past the map
                // edges.
                p = new Point(Math.Max(p.X, 0), Math.Max(p.Y, 0));
                var px = Math.Min(p.X, ActualWidth);
                var py = Math.Min(p.Y, ActualHeight);

                var width = px - _clickPos.X;
                var height = py - _clickPos.Y;

                // The top-left corner is whichever of the anchor and the pointer is smaller, so
                // dragging up or left gives a positive size. For example, an anchor at x=50 and a
                // pointer at x=20 give left=20 and width=30.
                var point = new Point(width < 0 ? p.X : _clickPos.X, height < 0 ? p.Y : _clickPos.Y);

                selectionRect.SetValue(Canvas.LeftProperty, point.X);
                selectionRect.SetValue(Canvas.TopProperty, point.Y);
                selectionRect.SetValue(FrameworkElement.WidthProperty, Math.Abs(width));
                selectionRect.SetValue(FrameworkElement.HeightProperty, Math.Abs(height));

                e.Handled = true;
            }
        }

        /// <summary>
        /// The selection is recomputed whenever the box changes size. A move that keeps the same
        /// size does not raise this event.
        /// </summary>
        private void SelectionRectSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var left = (double)selectionRect.GetValue(Canvas.LeftProperty);
            var top = (double)selectionRect.GetValue(Canvas.TopProperty);
            var point = new Point(left, top);
            var rect = new Rect(point, e.NewSize);

            foreach (var effectControl in GetItemControls())
            {
                var mappable = (IMappable)effectControl.DataContext;
                // Touching the box is enough; an item does not have to lie fully inside it.
                var contained = effectControl.Rect.IntersectsWith(rect);

                switch (SelectionMode)
                {
                    case SelectionMode.Single:
                        mappable.IsSelected = contained;
                        break;
                    case SelectionMode.Extended:
                        // Items selected before the drag stay selected in Extended mode, and the
                        // box adds to them.
                        mappable.IsSelected = contained || _selectedItems.Contains(mappable);
                        break;
                    case SelectionMode.Inverted:
                        // In Inverted mode the box removes items from the earlier selection and
                        // never adds new ones.
                        mappable.IsSelected = !contained && _selectedItems.Contains(mappable);
                        break;
                }
            }
        }

        private void NodeVisibilityCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            SetNodeVisibility(true);
        }

        private void NodeVisibilityCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            SetNodeVisibility(false);
        }

        private void SetNodeVisibility(bool visible)
        {
            if (Nodes == null)
            {
                return; // Avoid NUllPointer exception on start
            }

            foreach (var node in Nodes)
                node.IsVisible = visible;
        }

        private void MapCanvasMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void AutoplaceButtonClick(object sender, RoutedEventArgs e)
        {
            AssignNearest();
        }

        /// <summary>
        /// Assigns all the node locations to the nearest effects.
        /// </summary>
        private void AssignNearest()
        {
            // Only connected nodes are placed; the number of clusters asked for equals the number
            // of those nodes.
            var nodes = Nodes.Where(node => node.ConnectionState == ConnectionState.Connected).ToList();
            if (!nodes.Any()) return;

            var clusters = Clustering.Cluster(Effects.OfType<EffectTrack>(), e => e.Location.ToPoint(), nodes.Count, Node.MaxEffects);

            var i = 0;
            // Each cluster is paired with one node by index, so this assumes Clustering.Cluster
            // returns no more clusters than nodes.count.
            foreach (var cluster in clusters)
            {
                var node = nodes[i];
                node.Effects.Clear();
                // Centroids come from effect Locations, so they are already relative [0,100]
                // values and need no conversion.
                node.Location = new ObservablePoint(cluster.Centroid.X, cluster.Centroid.Y);
                foreach (var effect in cluster) node.Effects.Add(effect);

                i++;
            }
        }
    }
}

/*
 * Hosts the tracks in a grouped DataGrid beside a ruler scroll viewer, a waveform view and a cue
 * helper line. Setting Tracks builds a ListCollectionView grouped by each track's Group, and every
 * track's Group change refreshes that grouping. Horizontal scrolling from the waveform or the grid
 * is routed onto the ruler's scroll viewer, which moves the waveform and shifts the helper line.
 * Cue drags raised by child controls show, place and hide the helper line. Keys add events to
 * selected effect tracks, a double-click opens one effect dialog, and dropped effects are
 * regrouped and added to Tracks.
 */
namespace LaunchPad.Core.Controls.Tracks
{
  using System;
  using System.Collections.ObjectModel;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Input;
  using System.Windows.Media;
  using LaunchPad.Core.Dialogs;

  /// <summary>
  /// Interaction logic for TrackStackControl.xaml
  /// </summary>
  public partial class TrackStackControl : AudioTimeControlBase
  {
    public static readonly DependencyProperty TracksProperty = DependencyProperty.Register(
      "Tracks",
      typeof(ObservableCollection<Track>),
      typeof(TrackStackControl),
      new PropertyMetadata(null, OnTracksChanged));

    /// <summary>
    /// The grid's view over Tracks, rebuilt in OnTracksChanged and refreshed by
    /// EffectPropertyChanged.
    /// </summary>
    private ListCollectionView _effectTrackView;

    /// <summary>
    /// The grid's inner scroll viewer, found lazily and kept once found; null until the grid has
    /// items.
    /// </summary>
    private ScrollViewer _trackScrollViewer;

    /// <summary>
    /// Non-null while an effect dialog is open, so at most one is open at a time.
    /// </summary>
    private EffectDialog _effectDialog;

    public TrackStackControl()
    {
      this.InitializeComponent();
      this._scrollViewer.ScrollChanged += this.ScrollViewerScrollChanged;
      this._waveView.ScrollChanged += this.WaveViewScrollChanged;
      this.SizeChanged += this.TrackStackControlSizeChanged;
    }

    public ObservableCollection<Track> Tracks
    {
      get
      {
        return (ObservableCollection<Track>)this.GetValue(TracksProperty);
      }

      set
      {
        this.SetValue(TracksProperty, value);
      }
    }

    private void TrackStackControlSizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (e.WidthChanged)
      {
        // The grid follows the control's width, and the helper line spans its full height.
        this._trackDataGrid.Width = this.ActualWidth;
      }

      if (e.HeightChanged)
      {
        this._cueHelperControl.Height = this.ActualHeight;
      }
    }

    private void WaveViewScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      // Waveform scrolling is copied onto the grid only once its scroll viewer has been found.
      this.FindTrackScrollViewer();
      if (this._trackScrollViewer != null)
      {
        this._trackScrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
      }

      // And onto the ruler, whose scrolling also moves the guide line.
      this._scrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
    }

    /// <summary>
    /// The grid's own scrolling (its scroll bar, or a cell brought into view) is mirrored onto the
    /// ruler, which passes it on to the waveform.
    /// </summary>
    private void TrackDataGridScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      this.FindTrackScrollViewer();
      // Only the grid's own scroll viewer counts, not nested ones whose ScrollChanged bubbles up
      // here.
      if (e.OriginalSource == this._trackScrollViewer)
      {
        this._scrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
      }
    }

    /// <summary>
    /// Expects the grid's first visual child to be a Decorator whose Child is the ScrollViewer; it
    /// is looked for only when the grid has items, and callers retry until it succeeds.
    /// </summary>
    private void FindTrackScrollViewer()
    {
      if (this._trackScrollViewer == null)
      {
        if (this._trackDataGrid.Items.Count > 0)
        {
          var border = VisualTreeHelper.GetChild(this._trackDataGrid, 0) as Decorator;
          if (border != null)
          {
            this._trackScrollViewer = border.Child as ScrollViewer;
          }
        }
      }
    }

    /// <summary>
    /// The ruler is the hub: its offset goes to the waveform, and the helper line moves opposite to
    /// the scroll, so scrolling right by 40 moves it from 300 to 260.
    /// </summary>
    private void ScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      this._waveView.SetHorizontalOffset(e.HorizontalOffset);
      this._cueHelperControl.Position -= e.HorizontalChange;
    }

    private static void OnTracksChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      TrackStackControl control = (TrackStackControl)sender;
      var collection = (ObservableCollection<Track>)e.NewValue;
      // A fresh view is built for each new collection, and rows are grouped by each track's Group
      // property. A null collection gets no view, and the grid shows nothing.
      control._effectTrackView = collection == null ? null : new ListCollectionView(collection);
      
      if(control._effectTrackView != null && control._effectTrackView.GroupDescriptions != null )
      {
        control._effectTrackView.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
      }

      control._trackDataGrid.ItemsSource = control._effectTrackView;

      // The old collection and its tracks are unsubscribed so they no longer refresh this view.
      if (e.OldValue != null)
      {
        ((ObservableCollection<Track>)e.OldValue).CollectionChanged -= control.TracksCollectionChanged;

        foreach (var track in (ObservableCollection<Track>)e.OldValue)
        {
          track.PropertyChanged -= control.EffectPropertyChanged;
        }
      }

      if (e.NewValue != null && collection != null)
      {
        collection.CollectionChanged += control.TracksCollectionChanged;

        foreach (var track in collection)
        {
          track.PropertyChanged += control.EffectPropertyChanged;
        }
      }
    }

    /// <summary>
    /// Only Group changes matter, and Refresh is skipped during a row edit because
    /// ListCollectionView does not allow Refresh inside an EditItem transaction.
    /// </summary>
    private void EffectPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "Group":
          if (!this._effectTrackView.IsEditingItem)
          {
            this._effectTrackView.Refresh();
          }
          break;
      }
    }

    /// <summary>
    /// Keeps Group subscriptions in step with membership; OfType skips items that are not tracks.
    /// </summary>
    private void TracksCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.NewItems != null)
      {
        foreach (var newItem in e.NewItems.OfType<Track>())
        {
          newItem.PropertyChanged += this.EffectPropertyChanged;
        }
      }
      
      if (e.OldItems != null)
      {
        foreach (var oldItem in e.OldItems.OfType<Track>())
        {
          oldItem.PropertyChanged -= this.EffectPropertyChanged;
        }
      }
    }

    private void EffectTrackSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
    {
      // Clearing Tracks empties the grid and its selection, which lands here with no tracks.
      if (this.Tracks == null)
      {
        return;
      }

      // Every track is updated, so tracks left out of the grid's selection are set to not
      // selected.
      foreach (Track track in this.Tracks)
      {
        track.IsSelected = this._trackDataGrid.SelectedItems.Contains(track);
      }
    }

    private void AudioTimeControlBaseBeginCueHelperMove(object sender, RoutedEventArgs e)
    {
      this._cueHelperControl.Visibility = Visibility.Visible;
    }

    private void AudioTimeControlBaseCueHelperMove(object sender, RoutedEventArgs e)
    {
      CueHelperMoveRoutedEventArgs args = (CueHelperMoveRoutedEventArgs)e;

      this.FindTrackScrollViewer();

      // The helper sits in this control's coordinates, so a cue 500 pixels in with the grid
      // scrolled by 120 puts the line at 380; without a scroll viewer the offset is 0.
      double offset = this._trackScrollViewer == null ? 0.0 : this._trackScrollViewer.ContentHorizontalOffset;

      this._cueHelperControl.Position = this.ConvertFromTime(args.Position) - offset;
    }

    private void AudioTimeControlBaseEndCueHelperMove(object sender, RoutedEventArgs e)
    {
      this._cueHelperControl.Visibility = Visibility.Hidden;
    }

    private void ZoomSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      this.ZoomFactor = this._zoomSlider.Value;
      // Rearranging lets the new zoom take effect in the layout.
      this.InvalidateArrange();
    }

    private void EffectTrackMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // A dialog opens only for an EffectTrack and only when none is open; the double-click is
      // marked handled in every case.
      Track track = this._trackDataGrid.SelectedItem as Track;
      if (track is EffectTrack)
      {
        if (this._effectDialog == null)
        {
          Window parent = Window.GetWindow(this);

          this._effectDialog = new EffectDialog
          {
            DataContext = track,
            Nodes = track.Field.Nodes,
            Owner = parent,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
          };

          this._effectDialog.Show();
          // On close, the dialog's changes are committed and the field cleared, so the next
          // double-click opens a new dialog.
          this._effectDialog.Closed += this.EffectDialogClosed;
        }
      }
      
      e.Handled = true;
    }

    private void EffectDialogClosed(object sender, EventArgs e)
    {
      this._effectDialog.Commit();
      this._effectDialog = null;
    }

    private void EffectTrackKeyDown(object sender, KeyEventArgs e)
    {
      // With no audio track there is no playback position, so keys are ignored.
      if (this.AudioTrack == null)
      {
        return;
      }

      var selectedTracks = _trackDataGrid.SelectedItems;
      
      // Any key adds an event at the playback position to every selected effect track; other
      // tracks, such as an audio track, are passed over.
      foreach (EffectTrack track in selectedTracks.OfType<EffectTrack>())
      {
        track.TryAddEvent(this.AudioTrack.Position);
      }
    }

    private void EffectTrackDragEnter(object sender, DragEventArgs e)
    {
      // Data without "effectFormat" is refused; otherwise the default drag effect stays.
      if (!e.Data.GetDataPresent("effectFormat"))
      {
        e.Effects = DragDropEffects.None;
        e.Handled = true;
      }
    }

    private void EffectTrackDragOver(object sender, DragEventArgs e)
    {
      if (!e.Data.GetDataPresent("effectFormat"))
      {
        e.Effects = DragDropEffects.None;
        e.Handled = true;
      }
    }

    private void EffectTrackDrop(object sender, DragEventArgs e)
    {
      if (e.Data.GetDataPresent("effectFormat"))
      {
        var effectTrack = (EffectTrack)e.Data.GetData("effectFormat");
        // The new Group comes from the row under the pointer if it holds an EffectTrack, otherwise
        // from the group header's TextBlock; a drop elsewhere leaves Group unchanged.
        var row = FindVisualParent<DataGridRow>(e.OriginalSource as UIElement);
        var expander = FindVisualParent<Expander>(e.OriginalSource as UIElement);

        if (row != null)
        {
          var parentEffect = row.Item as EffectTrack;
          if (parentEffect != null)
          {
            effectTrack.Group = parentEffect.Group;
          }
        }
        else if (expander != null)
        {
          var headerText = expander.Header as TextBlock;
          effectTrack.Group = headerText.Text;
        }

        // A track already in Tracks is only regrouped, not added twice.
        if (!Tracks.Contains(effectTrack))
        {
          Tracks.Add(effectTrack);
        }

        e.Handled = true;
      }
    }

    /// <summary>
    /// Starts at element itself and returns the first match going up; the walk ends with null when
    /// a parent is not a UIElement.
    /// </summary>
    private static T FindVisualParent<T>(DependencyObject element) where T : UIElement
    {
      while (element != null)
      {
        var parent = element as T;
        if (parent != null)
        {
          return parent;
        }

        element = VisualTreeHelper.GetParent(element) as UIElement;
      }

      return null;
    }

    private void _sortButton_OnClick(object sender, RoutedEventArgs e)
    {
      // Selection is cleared first, then Tracks is reordered in place; Tracks must not be null
      // here.
      this._trackDataGrid.UnselectAll();

      this.Tracks.BubbleSort();
    }
  }
}

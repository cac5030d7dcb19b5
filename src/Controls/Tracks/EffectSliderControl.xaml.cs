/*
 * Shows a track's events as cue markers on a canvas, with one CueControl per EffectTrackEvent in
 * Events. Setting Events subscribes to the collection and builds cues through AddEvent, and later
 * collection changes add or remove cues. Each cue's left edge is two-way bound to its event's
 * Start through TimePositionConverter, so dragging a cue writes a new time back. LeadIn and
 * LeadOut changes, zoom changes and track changes recompute cue widths. Cue drags are reported to
 * the base class's cue helper methods, and the playback position is forwarded to playbackControl.
 */
namespace LaunchPad.Core.Controls.Tracks
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;

  /// <summary>
  /// Interaction logic for EffectSliderControl.xaml
  /// </summary>
  public partial class EffectSliderControl : AudioTimeControlBase
  {
    /// <summary>
    /// Registered as an attached property owned by AudioTimeControlBase; the static callback acts
    /// only when the target is an EffectSliderControl.
    /// </summary>
    public static readonly DependencyProperty EventsProperty = DependencyProperty.RegisterAttached(
      "Events",
      typeof(ObservableCollection<TrackEvent>),
      typeof(AudioTimeControlBase),
      new FrameworkPropertyMetadata(null, OnEventsChanged));

    public EffectSliderControl()
    {
      this.InitializeComponent();

      // Keeps the playback marker and every cue as tall as this control.
      this.SizeChanged += this.EffectSliderControlSizeChanged;

      this.PositionChanged += this.EffectSliderControlPositionChanged;
    }

    public ObservableCollection<TrackEvent> Events
    {
      get
      {
        return (ObservableCollection<TrackEvent>)this.GetValue(EventsProperty);
      }

      set
      {
        this.SetValue(EventsProperty, value);
      }
    }

    /// <summary>
    /// Cues are found by type among the canvas children, and each cue's DataContext is its event,
    /// which is how an event is matched to its cue.
    /// </summary>
    private IEnumerable<CueControl> CueControls
    {
      get
      {
        return this.cueCanvas.Children.OfType<CueControl>();
      }
    }

    private static void OnEventsChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      EffectSliderControl control = sender as EffectSliderControl;
      if (control != null)
      {
        control.OnEventsChanged(e);
      }
    }

    private void EffectSliderControlPositionChanged(object sender, PlaybackPositionEventArgs e)
    {
      this.playbackControl.Position = e.Position;
    }

    private void EffectSliderControlSizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Only height is copied; width comes from MeasureOverride and AudioWidth.
      if (e.HeightChanged)
      {
        this.playbackControl.Height = e.NewSize.Height;

        foreach (CueControl cue in this.CueControls)
        {
          cue.Height = e.NewSize.Height;
        }
      }
    }

    /// <summary>
    /// The old collection is detached, and its cues removed, before the new one is attached, so a
    /// replaced collection stops adding cues and leaves none behind. Existing items get cues here
    /// because CollectionChanged reports only later changes. Every item must be an
    /// EffectTrackEvent, or the foreach cast throws.
    /// </summary>
    protected void OnEventsChanged(DependencyPropertyChangedEventArgs e)
    {
      if (e.OldValue != null)
      {
        ((ObservableCollection<TrackEvent>)e.OldValue).CollectionChanged -= this.EventsCollectionChanged;
        foreach (EffectTrackEvent item in e.OldValue as ObservableCollection<TrackEvent>)
        {
          this.RemoveEvent(item);
        }
      }

      if (e.NewValue != null)
      {
        ((ObservableCollection<TrackEvent>)e.NewValue).CollectionChanged += this.EventsCollectionChanged;
        foreach (EffectTrackEvent item in e.NewValue as ObservableCollection<TrackEvent>)
        {
          this.AddEvent(item);
        }
      }
    }

    private void EventsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Added items get cues before removed items lose theirs, and a Replace fills both lists.
      if (e.NewItems != null)
      {
        foreach (EffectTrackEvent item in e.NewItems)
        {
          this.AddEvent(item);
        }
      }

      if (e.OldItems != null)
      {
        foreach (EffectTrackEvent item in e.OldItems)
        {
          this.RemoveEvent(item);
        }
      }
    }

    /// <summary>
    /// Builds one cue for an event, binding its left edge to Start and its tooltip to Description,
    /// with the event as the bindings' source.
    /// </summary>
    public void AddEvent(EffectTrackEvent e)
    {
      Binding startBinding = new Binding("Start")
      {
        Converter = this.TimePositionConverter,
        Mode = BindingMode.TwoWay
      };

      Binding descriptionBinding = new Binding("Description");

      CueControl cue = new CueControl();

      cue.SetBinding(Canvas.LeftProperty, startBinding);

      cue.SetBinding(ToolTipProperty, descriptionBinding);
      cue.DataContext = e;

      // Lets LeadIn and LeadOut changes resize the cue; RemoveEvent drops this and the three cue
      // handlers.
      e.PropertyChanged += this.EventPropertyChanged;

      cue.MoveBeginning += this.CueControlMoveBeginning;
      cue.MoveComplete += this.CueControlMoveComplete;
      cue.PositionChanged += this.CueControlPositionChanged;

      this.cueCanvas.Children.Add(cue);
      // Height is set here because SizeChanged only reaches cues already on the canvas.
      cue.Height = this.ActualHeight;
      this.UpdateCueControl(cue, e);
    }

    /// <summary>
    /// Widths are converted from times at the current zoom: if ConvertFromTime gives 20 for LeadIn
    /// and 30 for LeadOut, the cue is 50 wide.
    /// </summary>
    private void UpdateCueControl(CueControl cue, EffectTrackEvent e)
    {
      cue.LeadInLength = this.ConvertFromTime(e.LeadIn);
      cue.LeadOutLength = this.ConvertFromTime(e.LeadOut);
      cue.Width = cue.LeadInLength + cue.LeadOutLength;
      cue.UpdateBindings();
    }

    /// <summary>
    /// Run after a zoom or track change, since either alters the time-to-pixel mapping for every
    /// cue.
    /// </summary>
    private void UpdateCueControls()
    {
      foreach (CueControl cue in this.CueControls)
      {
        this.UpdateCueControl(cue, cue.DataContext as EffectTrackEvent);
      }
    }

    protected override void OnTrackChanged(DependencyPropertyChangedEventArgs e)
    {
      this.UpdateCueControls();
      // Remeasuring lets MeasureOverride pick up the new AudioWidth.
      this.InvalidateMeasure();
    }

    protected override void OnZoomFactorChanged(DependencyPropertyChangedEventArgs e)
    {
      this.UpdateCueControls();
      this.InvalidateMeasure();
    }

    /// <summary>
    /// A Canvas reports zero desired size, so the width is taken from AudioWidth, as TimeControl
    /// does: the row is as wide as the audio and scrolls with it.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
      Size size = base.MeasureOverride(constraint);
      size.Width = this.AudioWidth;
      return size;
    }

    private void EventPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      EffectTrackEvent trackEvent = sender as EffectTrackEvent;

      // Single throws unless exactly one cue has this event as its DataContext, so an event must
      // not appear twice in the collection.
      CueControl cue = this.CueControls.Single(c => c.DataContext == sender);

      switch (e.PropertyName)
      {
        case "LeadIn":
        case "LeadOut":
          this.UpdateCueControl(cue, trackEvent);
          break;
      }
    }

    /// <summary>
    /// Drag start, move and end are handed to the base class's cue helper methods.
    /// </summary>
    private void CueControlMoveBeginning(object sender, EventArgs e)
    {
      this.OnBeginCueHelperMove();
    }

    private void CueControlMoveComplete(object sender, EventArgs e)
    {
      this.OnEndCueHelperMove();
    }

    private void CueControlPositionChanged(object sender, EventArgs e)
    {
      var control = sender as CueControl;
      if (control != null)
      {
        var evt = control.DataContext as EffectTrackEvent;
        if (evt != null)
        {
          // Reports the event's Time, not the cue's pixel position.
          this.OnCueHelperMove(evt.Time);
        }
      }
    }

    public void RemoveEvent(EffectTrackEvent e)
    {
      // FirstOrDefault makes removing an event that has no cue a no-op.
      CueControl cue = this.CueControls.FirstOrDefault(c => c.DataContext == e);
      if (cue != null)
      {
        e.PropertyChanged -= this.EventPropertyChanged;
        cue.MoveBeginning -= this.CueControlMoveBeginning;
        cue.MoveComplete -= this.CueControlMoveComplete;
        cue.PositionChanged -= this.CueControlPositionChanged;

        this.cueCanvas.Children.Remove(cue);
      }
    }

    private void ClearEventsMenuItemClick(object sender, RoutedEventArgs e)
    {
      // Only OK clears anything, and only when DataContext is an EffectTrack.
      if (MessageBox.Show("Delete all events?", "LaunchPad", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
      {
        EffectTrack track = this.DataContext as EffectTrack;
        if (track != null)
        {
          track.Timeline.Clear();
        }
      }
    }

    private void PlaybackControlPositionChanged(object sender, EventArgs e)
    {

    }

    private void PlaybackControlMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
    }
  }
}

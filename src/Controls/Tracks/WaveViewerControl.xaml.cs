/*
 * Shows an audio track's waveform as virtual snippets on a horizontally zoomable canvas inside a
 * ScrollViewer, with a playhead control laid over it. Position flows both ways. The base class's
 * PositionChanged moves the playhead and auto-scrolls, and dragging the playhead sets
 * PlaybackPosition back, with ZoomFactor converting between zoomed positions and unzoomed canvas
 * units. Changing the track shows a progress dialog, builds snippets on a worker task and swaps
 * them into the canvas on the UI thread. The implemented IScrollInfo members forward to the inner
 * scroller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Input;
using LaunchPad.Core.Dialogs;
using LaunchPad.Core.Controls.Tracks.CanvasVirtualization;

namespace LaunchPad.Core.Controls.Tracks 
{
	public partial class WaveViewerControl : AudioTimeControlBase, IScrollInfo
	{
		/// <summary>
		/// Pixels kept between the playhead and the viewport's right edge when auto-scrolling.
		/// </summary>
		private const double ScrollingBuffer = 40.0;
		/// <summary>
		/// Playhead overlay whose Position is in unzoomed canvas units, so it is divided or
		/// multiplied by ZoomFactor whenever it is exchanged with playback positions.
		/// </summary>
		private readonly PlaybackControl _playbackControl = new PlaybackControl();
		/// <summary>
		/// Scales the track's content canvas horizontally and is kept equal to ZoomFactor by
		/// OnZoomFactorChanged.
		/// </summary>
		private readonly MapZoom _mapZoom;

		public WaveViewerControl()
		{
			InitializeComponent();
			this.PositionChanged += new EventHandler<PlaybackPositionEventArgs>(WaveViewerControlPositionChanged);
			this.SizeChanged += new System.Windows.SizeChangedEventHandler(WaveViewerControlSizeChanged);
			_playbackControl.PositionChanged += new EventHandler(PlaybackControlPositionChanged);
			track.SmallScrollIncrement = new System.Windows.Size(50, 50);
			// The playhead goes into UnmanagedChildren, a collection separate from the
			// VirtualChildren that track loading clears.
			track.UnmanagedChildren.Add(_playbackControl);

			_mapZoom = new MapZoom(track.ContentCanvas);
			// Starts at the current ZoomFactor, and later changes arrive through
			// OnZoomFactorChanged.
			_mapZoom.ZoomX = ZoomFactor;

			scroller.ScrollChanged += new ScrollChangedEventHandler(ScrollerScrollChanged);
			// ResetPlayback is queued on the dispatcher, so the playhead is homed after
			// construction finishes.
			ResetPlayback();
		}

		#region IScrollInfo Members

		public bool CanHorizontallyScroll
		{
			get
			{
				return true;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		public bool CanVerticallyScroll
		{
			get
			{
				return false;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Extent, offset and viewport values are read from the inner scroller rather than computed
		/// here.
		/// </summary>
		public double ExtentHeight
		{
			get
			{
				return ScrollOwner.ExtentHeight;
			}
		}

		public double ExtentWidth
		{
			get
			{
				return ScrollOwner.ExtentWidth;
			}
		}

		public double HorizontalOffset
		{
			get
			{
				return ScrollOwner.HorizontalOffset;
			}
		}

		public void LineDown()
		{
			throw new NotImplementedException();
		}

		public void LineLeft()
		{
			throw new NotImplementedException();
		}

		public void LineRight()
		{
			throw new NotImplementedException();
		}

		public void LineUp()
		{
			throw new NotImplementedException();
		}

		public Rect MakeVisible(System.Windows.Media.Visual visual, Rect rectangle)
		{
			throw new NotImplementedException();
		}

		public void MouseWheelDown()
		{
			throw new NotImplementedException();
		}

		public void MouseWheelLeft()
		{
			throw new NotImplementedException();
		}

		public void MouseWheelRight()
		{
			throw new NotImplementedException();
		}

		public void MouseWheelUp()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Paging is handed to the inner scroller.
		/// </summary>
		public void PageDown()
		{
			ScrollOwner.PageDown();
		}

		public void PageLeft()
		{
			ScrollOwner.PageLeft();
		}

		public void PageRight()
		{
			ScrollOwner.PageRight();
		}

		public void PageUp()
		{
			ScrollOwner.PageUp();
		}

		public ScrollViewer ScrollOwner
		{
			get
			{
				return scroller;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Offsets are applied by the inner scroller, which raises its own ScrollChanged in turn.
		/// </summary>
		public void SetHorizontalOffset(double offset)
		{
			ScrollOwner.ScrollToHorizontalOffset(offset);
		}

		public void SetVerticalOffset(double offset)
		{
			ScrollOwner.ScrollToVerticalOffset(offset);
		}

		public double VerticalOffset
		{
			get
			{
				return ScrollOwner.VerticalOffset;
			}
		}

		public double ViewportHeight
		{
			get
			{
				return ScrollOwner.ViewportHeight;
			}
		}

		public double ViewportWidth
		{
			get
			{
				return ScrollOwner.ViewportWidth;
			}
		}

		/// <summary>
		/// Re-raises the inner scroller's event with this control as sender and the same arguments.
		/// </summary>
		private void ScrollerScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			if (ScrollChanged != null) ScrollChanged(this, e);
		}

		public event ScrollChangedEventHandler ScrollChanged;
		#endregion

		private void WaveViewerControlSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			// Only height is tracked, so the playhead always spans the control's full height.
			if (e.HeightChanged)
			{
				_playbackControl.Height = e.NewSize.Height;
			}
		}

		private void WaveViewerControlPositionChanged(object sender, PlaybackPositionEventArgs e)
		{
			// For example, position 900 at ZoomFactor 2 puts the playhead at canvas position 450.
			_playbackControl.Position = e.Position / ZoomFactor;

			// The offset is in zoomed pixels, as e.Position is. With viewport 800, offset 0 and
			// position 900, the offset becomes 140, leaving the playhead 40 px from the right edge.
			// This only scrolls forward and never scrolls back left.
			if (e.Position - scroller.HorizontalOffset > scroller.ViewportWidth - ScrollingBuffer)
			{
				scroller.ScrollToHorizontalOffset(
					e.Position + ScrollingBuffer - scroller.ViewportWidth);
			}
		}

		private void PlaybackControlPositionChanged(object sender, EventArgs e)
		{
			// This is the inverse of the position handler: a playhead at 450 with ZoomFactor 2
			// gives zoomed position 900, which is then converted to a time.
			PlaybackPosition = TimePositionConverter.GetTime(_playbackControl.Position * ZoomFactor);
		}

		protected override void OnTrackChanged(System.Windows.DependencyPropertyChangedEventArgs e)
		{
			// The previous track's stopping no longer resets this view.
			var oldTrack = e.OldValue as FMOD.AudioTrack;
			if (oldTrack != null)
			{
				oldTrack.Stopped -= TrackStopped;
			}

			// With no track, the old snippets are removed, nothing is loaded and no Stopped
			// handler is attached.
			if (AudioTrack == null)
			{
				track.VirtualChildren.Clear();
				return;
			}

			var window = Window.GetWindow(this);

			var progressDialog = new ProgressDialog
			{
				Title = "Loading Audio...",
				WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
				Owner = window
			};

			// The dialog is shown modelessly, so the UI thread keeps running and can process the
			// progress updates the worker posts.
			progressDialog.Show();

			// The worker calls this, and Dispatcher.Invoke blocks it until the UI thread has set
			// the bar's value.
			Action<double> dispatcherProgress = (value =>
				Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
					progressDialog.Value = value)));

			WorkProgressCallback progressCallback = new WorkProgressCallback(dispatcherProgress);
			// The provider is bound to the current track, and its AudioTrack is compared later to
			// detect that the track has changed during loading.
			var snippetProvider = new VirtualSampleProvider(this.AudioTrack);
			// Computed on the UI thread before the worker starts, in unzoomed canvas units like the
			// playhead, since MapZoom scales the canvas by ZoomFactor.
			var widthPerSecond = TimePositionConverter.GetPosition(TimeSpan.FromSeconds(1.0)) / ZoomFactor;

			// Snippet generation runs off the UI thread, so this method returns before loading
			// finishes.
			Task.Factory.StartNew(() => UpdateSnippetsAsync(snippetProvider,
				widthPerSecond, progressCallback, progressDialog));

			// The new track's Stopped event sends the playhead home, and it is also homed now.
			AudioTrack.Stopped += TrackStopped;
			ResetPlayback();
		}

		private void UpdateSnippetsAsync(
			VirtualSampleProvider snippetProvider,
			double widthPerSecond,
			WorkProgressCallback progressCallback,
			ProgressDialog progressDialog)
		{
			List<VirtualSnippet> snippets;
			try
			{
				// ToList runs the whole enumeration on the worker, so any work or failure inside
				// it falls within this try.
				snippets = snippetProvider.GetSnippets(widthPerSecond, progressCallback).ToList();
			}
			catch (Exception ex)
			{
				// A failed load closes its dialog and says why, instead of leaving it open.
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
				{
					progressDialog.Close();
					MessageBox.Show(String.Format("Sorry, couldn't load the audio.  {0}", ex.Message));
				}));
				return;
			}

			// Canvas children must be changed on the UI thread. Clearing first drops the previous
			// track's snippets, and visuals are rebuilt once, after all snippets are added. A load
			// whose track has since been changed or cleared only closes its dialog.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
			{
				if (snippetProvider.AudioTrack != this.AudioTrack)
				{
					progressDialog.Close();
					return;
				}

				this.track.VirtualChildren.Clear();

				snippets.ForEach(snippet =>
					this.track.AddVirtualChild(snippet));

				progressDialog.Close();

				this.track.RebuildVisuals();
			}));
		}

		private void TrackStopped(object sender, EventArgs e)
		{
			ResetPlayback();
		}

		/// <summary>
		/// Queued on the dispatcher, so the controls are touched on the UI thread whichever thread
		/// calls this, and only after work already queued.
		/// </summary>
		private void ResetPlayback()
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				_playbackControl.Position = 0;
				scroller.ScrollToHome();
			}));
		}

		#region Zooming

		protected override void OnZoomFactorChanged(System.Windows.DependencyPropertyChangedEventArgs e)
		{
			// Adjust zoom of content canvas so that all contained VirtualSnippets get the correct zoom factor
			_mapZoom.ZoomX = ZoomFactor;
		}

		#endregion Zooming

		#region Handling of User Input

		private void ScrollerMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (IsAudioLoaded)
			{
				// Mouse X within the track plus the scroll offset gives a position in the full
				// zoomed content; a click at 100 with offset 300 gives 400.
				double contentPosition = System.Windows.Input.Mouse.GetPosition(track).X + scroller.HorizontalOffset;
				TimeSpan time = ConvertFromPosition(contentPosition);

				// Clicks at or past the end of the audio leave the playback position unchanged.
				if (time < AudioTrack.Length)
				{
					PlaybackPosition = time;
				}
			}
		}

		#endregion Handling of User Input
	}
}

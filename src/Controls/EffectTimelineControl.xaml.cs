using System.Windows.Controls;

namespace LaunchPad.Core.Controls
{
	public partial class EffectTimelineControl : UserControl
	{
		public EffectTimelineControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// The grid would make the collection's item type, a TrackEvent; a track's events are
		/// EffectTrackEvents.
		/// </summary>
		private void TimelineDataGridAddingNewItem(object sender, AddingNewItemEventArgs e)
		{
			e.NewItem = new EffectTrackEvent();
		}

		private void TimelineDataGridInitializingNewItem(object sender, System.Windows.Controls.InitializingNewItemEventArgs e)
		{
			var timelineEvent = e.NewItem as EffectTrackEvent;
			// DataContext must be an EffectTrack and the new row an EffectTrackEvent; otherwise
			// the next lines throw.
			var effectTrack = this.DataContext as EffectTrack;
			timelineEvent.Effect = effectTrack;
			timelineEvent.Initialize(effectTrack.Product);			
		}

		public void Commit()
		{
			this.timelineDataGrid.CommitEdit();
		}
	}
}

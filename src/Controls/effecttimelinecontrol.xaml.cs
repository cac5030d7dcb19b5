using System.Windows.Controls;

namespace LaunchPad.Core.Controls
{
	public partial class EffectTimelineControl : UserControl
	{
		public EffectTimelineControl()
		{
			this.InitializeComponent();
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

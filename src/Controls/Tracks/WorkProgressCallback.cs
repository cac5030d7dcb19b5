/*
 * Counts completed work against a total and reports the running percentage through the callback
 * after every update.
 */
using System;

namespace LaunchPad.Core.Controls.Tracks
{
    public class WorkProgressCallback
    {
        public WorkProgressCallback(Action<double> percentCompleteCallback)
        {
            this.PercentCompleteCallback = percentCompleteCallback;            
        }
        public Action<double> PercentCompleteCallback { get; set; }

        public int TotalWork { get; set; }
        public int CompletedWork { get; private set; }

        public void WorkUnitComplete()
        {
            WorkComplete(1);
        }

        public void WorkComplete(int amount)
        {
            CompletedWork += amount;
            OnWorkUpdate();
        }

        protected void OnWorkUpdate()
        {
            // The cast comes before the division, so 3 of 8 gives 37.5. With TotalWork left at 0,
            // the result is infinity or NaN rather than an exception.
            this.PercentCompleteCallback((double) this.CompletedWork * 100 / this.TotalWork);
        }
    }
}

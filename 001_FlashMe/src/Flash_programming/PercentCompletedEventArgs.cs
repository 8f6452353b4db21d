/*
 * Event data carrying a progress value. Operation.SetPercentCompleted passes it already clamped to
 * 0..100, but this class does not check the range itself.
 */
using System;

namespace FlashMe.Flash_programming
{
    public class PercentCompletedEventArgs : EventArgs
    {
        double percentCompleted;

        public double PercentCompleted
        {
            get { return percentCompleted; }
        }

        public PercentCompletedEventArgs(double percentage)
        {
            this.percentCompleted = percentage;
        }
    }
}

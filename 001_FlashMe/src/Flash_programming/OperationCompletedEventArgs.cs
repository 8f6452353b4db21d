/*
 * Event data for OperationCompleted, carrying a read-only success flag that is fixed at
 * construction.
 */
using System;

namespace FlashMe.Flash_programming
{
    public class OperationCompletedEventArgs : EventArgs
    {
        bool isSuccessful;

        public bool IsSuccessful
        {
	        get { return isSuccessful;}
        }

        public OperationCompletedEventArgs(bool isSuccessful)
        {
            this.isSuccessful = isSuccessful;
        }
    }
}

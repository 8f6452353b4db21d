/*
 * Event data that carries the Operation about to begin. The reference is set once in the
 * constructor and is read-only after that.
 */
using System;

namespace FlashMe.Flash_programming
{
    public class OperationBeginningEventArgs : EventArgs
    {
        private Operation operation;

        public Operation Operation
        {
	        get { return operation;}
        }

        public OperationBeginningEventArgs(Operation operation)
        {
            this.operation = operation;
        }
    }
}

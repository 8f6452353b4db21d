/*
 * Base class for a step of the programming process that reports progress and can be cancelled. One
 * lock object, syncLocker, guards the progress value, the stop and skipped flags and both event
 * delegates. This lets another thread read progress, subscribe or request a stop while a derived
 * class runs. Derived classes report progress through SetPercentCompleted, which clamps the value
 * and raises PercentCompletedChange, and they poll CheckForStop or CheckForSkipped to react to
 * Stop and Skipped.
 */
using System;

using Utility;

namespace FlashMe.Flash_programming
{
    public abstract class Operation
    {
        private double percentCompleted;

        private EventHandler<PercentCompletedEventArgs> percentCompletedChange;
        private EventHandler<OperationCompletedEventArgs> operationCompleted;

        /// <summary>
        /// Created by Initialize from the constructor. Every lock in this class depends on it being
        /// non-null, because lock on null throws.
        /// </summary>
        protected object syncLocker;

        protected bool stop;
        protected bool skipped;

        public abstract string Name { get; }

        /// <summary>
        /// Clamps the value to 0..100 before storing it, so 120 becomes 100 and -5 becomes 0. The
        /// event is raised after the lock is released, with the clamped value.
        /// </summary>
        protected void SetPercentCompleted(double value)
        {
            if (value > 100) { value = 100; }
            else if (value < 0) { value = 0; }

            lock (syncLocker)
            {
                percentCompleted = value;
            }

            OnPercentCompletedChange(new PercentCompletedEventArgs(percentCompleted));
        }

        public double PercentCompleted
        {
            get
            {
                double value = 0;

                lock (syncLocker)
                {
                    value = percentCompleted;
                }

                return value;
            }
        }

        public bool IsStopped
        {
            get
            {
                return CheckForStop();
            }
        }

        public bool IsSkipped
        {
            get
            {
                return CheckForSkipped();
            }
        }

        protected virtual void OnPercentCompletedChange(PercentCompletedEventArgs e)
        {
            EventMethods.FireEventSyncronized(this, percentCompletedChange, e, syncLocker);
        }

        protected virtual void OnOperationCompleted(OperationCompletedEventArgs e)
        {
            EventMethods.FireEventSyncronized(this, operationCompleted, e, syncLocker);
        }

        public event EventHandler<PercentCompletedEventArgs> PercentCompletedChange
        {
            // Adding and removing under syncLocker stops two concurrent subscriptions from losing
            // each other's delegate.
            add
            {
                lock (syncLocker)
                {
                    percentCompletedChange += value;
                }
            }
            remove
            {
                lock (syncLocker)
                {
                    percentCompletedChange -= value;
                }
            }
        }

        public event EventHandler<OperationCompletedEventArgs> OperationCompleted
        {
            add
            {
                lock (syncLocker)
                {
                    operationCompleted += value;
                }
            }
            remove
            {
                lock (syncLocker)
                {
                    operationCompleted -= value;
                }
            }
        }

        protected bool CheckForStop()
        {
            bool value = false;

            lock (syncLocker)
            {
                value = stop;
            }

            return value;
        }

        protected bool CheckForSkipped()
        {
            bool value = false;

            lock (syncLocker)
            {
                value = skipped;
            }

            return value;
        }

        /// <summary>
        /// Clears both flags so that a Stop or Skipped from an earlier run does not affect a new
        /// one. Overrides that call this base first start with both flags clear.
        /// </summary>
        public virtual bool Execute()
        {
            ResetStop();
            ResetSkipped();

            return true;
        }

        /// <summary>
        /// Only sets a flag. The operation halts only where derived code checks IsStopped or
        /// CheckForStop.
        /// </summary>
        public void Stop()
        {
            lock (syncLocker)
            {
                stop = true;
            }
        }

        public void Skipped()
        {
            lock (syncLocker)
            {
                skipped = true;
            }
        }

        public void ResetStop()
        {
            lock (syncLocker)
            {
                stop = false;
            }
        }

        public void ResetSkipped()
        {
            lock (syncLocker)
            {
                skipped = false;
            }
        }

        private void Initialize()
        {
            syncLocker = new object();
            stop = false;
            skipped = false;
        }

        public Operation()
        {
            Initialize();
        }
    }
}

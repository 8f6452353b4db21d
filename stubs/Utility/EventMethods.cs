// Stand-in for the outside Utility library's EventMethods: raises an event whose handler is read under a lock.
using System;

namespace Utility
{
    public static class EventMethods
    {
        /// <summary>
        /// Reads handler under syncLocker, the lock its owner also takes to add and remove handlers,
        /// then raises it after leaving that lock, so a handler may wait for a thread that takes the
        /// lock (a window's Invoke while Cancel calls Stop); nothing happens when there are no handlers.
        /// </summary>
        public static void FireEventSyncronized<T>(object sender, EventHandler<T> handler, T e, object syncLocker)
        {
            EventHandler<T> current;

            lock (syncLocker)
            {
                current = handler;
            }

            if (current != null)
            {
                current(sender, e);
            }
        }
    }
}

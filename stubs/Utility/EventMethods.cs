// Stand-in for the outside Utility library's EventMethods: raises an event under a lock.
using System;

namespace Utility
{
    public static class EventMethods
    {
        /// <summary>
        /// Raises handler while holding syncLocker, the lock its owner also takes to add and remove
        /// handlers; nothing happens when there are no handlers.
        /// </summary>
        public static void FireEventSyncronized<T>(object sender, EventHandler<T> handler, T e, object syncLocker)
        {
            lock (syncLocker)
            {
                if (handler != null)
                {
                    handler(sender, e);
                }
            }
        }
    }
}

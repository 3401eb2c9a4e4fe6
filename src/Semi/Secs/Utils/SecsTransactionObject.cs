/*
 * Holds an AutoResetEvent for as long as the object lives, and is meant for a using block.
 */
using System;
using System.Threading;

namespace Semi.Secs.Utils
{
    public class SecsTransactionObject : IDisposable
    {
        protected AutoResetEvent SyncLock { get; set; }
        protected bool Locked { get; set; }

        public SecsTransactionObject(AutoResetEvent lock_object, int timeout = 0)
        {
            SyncLock = lock_object;
            // A timeout of zero or less waits indefinitely.
            if (timeout <= 0)
            {
                Locked = SyncLock.WaitOne();
                return;
            }
            Locked = SyncLock.WaitOne(timeout);
        }

        public void Dispose()
        {
            // When a timed wait fails, Locked stays false and Dispose does not signal the event.
            if(Locked)
            {
                SyncLock.Set();
            }
        }
    }
}

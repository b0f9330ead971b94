/*
 * Base for background collectors. Start launches a thread that waits 15 seconds, calls
 * CollectAction once, and then wakes every 15 seconds. Each time it wakes, it calls CollectAction
 * again if at least PollingInterval seconds have passed since the last call. Stop clears the loop
 * flag and aborts the thread.
 */
using zenroTia.Common.Utilities;
using System;
using System.Threading;

namespace zenroTia.Manager.Data
{
    public abstract class DataCollectorThread
    {
        private Thread CollectorThread;
        protected bool collectionStarted = false;


        public int PollingInterval
        {
            get { return _interval; }
            set { _interval = value; }
        }

        /// <summary>
        /// Seconds between collections, 300 by default. Because the check runs every 15 seconds, a
        /// value of 50 gives gaps of about 60 seconds.
        /// </summary>
        private int _interval = 300;


        public String DataStoreLocation
        {
            get { return _dataStoreLocation; }
            set { _dataStoreLocation = value; }
        }

        private String _dataStoreLocation = String.Empty;

        public virtual void Start()
        {
            CollectorThread = new Thread(Collect);
            collectionStarted = true;
            CollectorThread.Start();
        }

        private void Collect()
        {
            // The first collection always comes 15 seconds after Start, whatever PollingInterval
            // is.
            Thread.Sleep(new TimeSpan(0, 0, 15));
            CollectAction();
            DateTime lastHostCollectionTime = DateTime.UtcNow;

            while (collectionStarted)
            {
                // Elapsed time is measured from the end of the previous CollectAction, so a slow
                // collection pushes the next one later.
                if (DateTime.UtcNow.Subtract(lastHostCollectionTime).TotalSeconds >= _interval)
                {
                    CollectAction();
                    lastHostCollectionTime = DateTime.UtcNow;
                }
                if (collectionStarted)
                    Thread.Sleep(new TimeSpan(0, 0, 15));
            }
            Thread.CurrentThread.Abort();
        }

        protected abstract void CollectAction();

        public virtual void Stop()
        {
            try
            {
                if (CollectorThread != null)
                {
                    // The flag is cleared before the abort, so the loop exits even if the abort is
                    // not delivered during a sleep.
                    collectionStarted = false;
                    CollectorThread.Abort();
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }
        }
    }
}

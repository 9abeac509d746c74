namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Collections.Generic;

    internal class EventStore : IEventStore
    {
        /// <summary>
        /// Upload triggered when queue has 1000 pending events .
        /// </summary>
        private const int BatchUploadSize = 1000;

        /// <summary>
        /// Flag indicating whether a FlushBatch event is pending with listeners.
        /// </summary>
        private volatile bool hasPendingGetRequest = false;

        /// <summary>
        /// Gets or replaces the current events collection.
        /// </summary>
        private volatile SynchronizedCollection<AnalyticsEvent> analyticsEventList;

        /// <summary>
        /// Raised at most once per filled batch. Further adds do not raise it again until GetEvents
        /// resets the pending flag.
        /// </summary>
        public event EventHandler FlushBatch;

        private readonly object lockObject = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStore"/> class.
        /// </summary>
        public EventStore()
        {
            this.analyticsEventList = new SynchronizedCollection<AnalyticsEvent>();
        }

        /// <summary>
        /// Adds a new event to the collection for upload.
        /// </summary>
        /// <param name="analyticsEvent"> The new event to be tracked. </param>
        public void AddEvent(AnalyticsEvent analyticsEvent)
        {
            // Add runs outside lockObject. The SynchronizedCollection guards the list itself, and
            // the lock only covers the swap and the flag.
            this.analyticsEventList.Add(analyticsEvent);
            this.NotifyBatchListener();
        }

        /// <summary>
        /// Gets all enqueued events from the collection.
        /// </summary>
        /// <returns> A copy of the enqueued events.</returns>
        public IEnumerable<AnalyticsEvent> GetEvents()
        {
            IEnumerable<AnalyticsEvent> events;
            lock(lockObject)
            {
                events = this.analyticsEventList;
                this.analyticsEventList = new SynchronizedCollection<AnalyticsEvent>();
                // Resetting the flag here lets the next batch reaching the threshold raise
                // FlushBatch again.
                this.hasPendingGetRequest = false;
            }

            return events;
        }    

        /// <summary>
        /// Notify listeners if the queue is full.
        /// </summary>
        private void NotifyBatchListener()
        {
            // Copy the delegate first, so an unsubscribe after the check cannot make the call
            // below hit null.
            EventHandler handler = this.FlushBatch;
            bool triggerFlushBatchEvent = false;

            lock (this.lockObject)
            {
                // The 1000th queued event raises the event. Events 1001 onward do not, because the
                // pending flag is already set.
                if (handler != null && // Is someone listening?
                    !this.hasPendingGetRequest && // Are we waiting for GetEvents() to be issued?
                    this.analyticsEventList.Count >= BatchUploadSize) // Is there a need to flush?
                {
                    triggerFlushBatchEvent = true;
                    this.hasPendingGetRequest = true; // Update flag in same lock context so that we don't have to own lock when firing event.
                }
            }

            if (triggerFlushBatchEvent)
            {
                // Raised outside the lock, so the handler's own code, including a GetEvents call,
                // never runs while this lock is held.
                handler(this, EventArgs.Empty);
            }
        }
    }
}

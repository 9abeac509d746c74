namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Threading;

    /// <summary>
    /// Runs an action and runs it again after a failure that the retry strategy does not call
    /// fatal, as often and with the waits that the strategy gives.
    /// </summary>
    internal class ActionRetryer
    {
        private readonly IRetryStrategy _retryStrategy;

        public ActionRetryer(IRetryStrategy retryStrategy)
        {
            this._retryStrategy = retryStrategy;
        }

        /// <summary>
        /// A fatal failure, and the failure of the last try, reach the caller.
        /// </summary>
        public void ExecuteWithRetry(Action action)
        {
            for (int retryCount = 0; ; retryCount++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception exception)
                {
                    if (this._retryStrategy.IsFatalException(exception) || retryCount >= this._retryStrategy.MaxNumberOfRetries)
                    {
                        throw;
                    }

                    int timeout = this._retryStrategy.GetNextRetryTimeoutInMiliSeconds(retryCount);
                    Logger.Instance.TraceWarning("Try {0} failed, trying again in {1} ms. {2}", retryCount + 1, timeout, exception.Message);
                    Thread.Sleep(timeout);
                }
            }
        }
    }

    /// <summary>
    /// The retryer for uploads to the data collector.
    /// </summary>
    internal class NetworkActionRetryer : ActionRetryer
    {
        public NetworkActionRetryer(IRetryStrategy retryStrategy)
            : base(retryStrategy)
        {
        }
    }
}

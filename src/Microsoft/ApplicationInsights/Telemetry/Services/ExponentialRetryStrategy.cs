namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;

    /// <summary>
    /// IRetryStrategy implementation which uses Exponential Retry Interval.
    /// </summary>
    internal class ExponentialRetryStrategy : IRetryStrategy
    {
        /// <summary>
        /// With 3 retries and a 7000 ms base, the waits are 7000, 14000 and 28000 ms for retry
        /// counts 0, 1 and 2.
        /// </summary>
        private const int NumberOfRetries = 3;
        private const int RetryIntervalInMiliSeconds = 7000;

        private readonly Func<Exception, bool> _isFatalNetworkException;

        /// <summary>
        /// By default, whether an exception is fatal is decided by FatalExceptionHandler; the
        /// protected constructor lets a subclass pass its own test.
        /// </summary>
        public ExponentialRetryStrategy() : this(FatalExceptionHandler.IsFatalNetworkException)
        {
        }

        protected ExponentialRetryStrategy(Func<Exception, bool> isFatalNetworkException)
        {
            this._isFatalNetworkException = isFatalNetworkException;
        }

        /// <summary>
        /// Gets maximum number of retries.
        /// </summary>
        public int MaxNumberOfRetries
        {
            get { return NumberOfRetries; }
        }

        /// <summary>
        /// Retry Timeout.
        /// </summary>
        /// <param name="currentRetryCount">Retry Count</param>
        /// <returns>Retry Interval</returns>
        public int GetNextRetryTimeoutInMiliSeconds(int currentRetryCount)
        {
            // The wait doubles with each retry: 7000 times 2 to the power of the retry count.
            return RetryIntervalInMiliSeconds * (1 << currentRetryCount);
        }

        /// <summary>
        /// Verifies whether on not an exception is fatal or not.
        /// </summary>
        /// <param name="exception">Exception to be verified.</param>
        /// <returns>True if exception is a fatal exception</returns>
        public bool IsFatalException(Exception exception)
        {
            return this._isFatalNetworkException(exception);
        }
    }
}

/*
 * Guards the upload of cached files across processes on one machine with a named mutex whose name
 * joins a fixed Global prefix, the application id and the upper-cased user name. Processes with
 * the same id and user therefore contend for one lock. The upload loop calls TryLock, uploads only
 * when it returns true, then calls Release. If the mutex cannot be created, _isInitialized stays
 * false, so TryLock always returns false and Dispose and Release do nothing.
 */
namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;

    /// <summary>
    /// Synchronizer class to synchronize multiple processes running in same machine watching same directory.
    /// </summary>
    internal sealed class Synchronizer : ISynchronizer
    {
        private const string FileUploadMutexName = @"Global\Microsoft.ApplicationInsights.Telemetry.Services";

        private readonly string _applicationInsightsId;

        private readonly bool _isInitialized;

        private readonly Mutex _mutex;

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Constructor Should Handle Exception else Upload workflow will break.")]
        public Synchronizer(string applicationInsightsId)
        {
            this._applicationInsightsId = applicationInsightsId;
            try
            {
                // Created unowned; ownership is only taken later by AcquiredLock.
                _mutex = new Mutex(initiallyOwned: false, name: FileUploadMutexName + this.GetUniqueStringForSynchronization());
                _isInitialized = true;
            }
            catch (Exception e)
            {
                Logger.Instance.TraceError("Mutex creation failed. {0}", e);
            }
        }
 
        /// <summary>
        /// Releases the resource used by Synchronizer
        /// </summary>
        public void Dispose()
        {
            if (_isInitialized)
            {
                _mutex.Close();
            }
        }

        public bool TryLock()
        {
            return _isInitialized && AcquiredLock();
        }

        /// <summary>
        /// Releases lock.
        /// </summary>
        public void Release()
        {
            if (_isInitialized)
            {
                try
                {
                    _mutex.ReleaseMutex();
                }
                catch
                {
                    //// Do not log exception here to avoid log flooding and  hiding of legitimate error in log.
                }
            }
        }

        public string GetUniqueStringForSynchronization()
        {
            // Also names the cache directory through FileManager.GetCacheDirectoryPath, so the
            // lock and the folder it guards share this string; e.g. id "abc" and user "bob" give
            // "abcBOB".
            return this._applicationInsightsId + Environment.UserName.ToUpperInvariant();
        }

        private bool AcquiredLock()
        {
            bool acquired = false;
            try
            {
                // A zero timeout polls without blocking, so a busy lock makes this cycle skip
                // uploading files rather than wait.
                acquired = _mutex.WaitOne(TimeSpan.Zero, exitContext: false);
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex is still handed to this thread, so the lock counts as held
                // and Release must still follow.
                acquired = true;
                Logger.Instance.TraceWarning("Synchronizer - AbandonedMutexException while taking lock.");
            }
            catch (ObjectDisposedException)
            {
                Logger.Instance.TraceError("Synchronizer - ObjectDisposedException while taking lock.");
            }

            return acquired;
        }
    }
}

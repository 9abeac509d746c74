/*
 * Turns an object of type T into a JSON string with DataContractJsonSerializer, reusing one
 * MemoryStream and one StreamReader for every call. Each call empties the stream, writes, rewinds
 * and reads the text back under a lock, so concurrent callers on one instance take turns. A
 * SerializationException is logged and yields an empty string. EventsProcessor's default
 * constructor creates one instance for RequestPayload and one for Data, and disposes both.
 */
namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;

    internal sealed class EventDataFormatter<T> : IEventDataFormatter<T>, IDisposable
    {
        private readonly DataContractJsonSerializer _jsonSerializer = new DataContractJsonSerializer(typeof(T));
        /// <summary>
        /// This is the starting size in bytes. The stream grows past it when a payload is larger
        /// and keeps that larger buffer for later calls.
        /// </summary>
        private const int InitialCapacity = 2048;
        private readonly MemoryStream _memoryStream;
        private readonly StreamReader _streamReader;

        public EventDataFormatter()
        {
            this._memoryStream = new MemoryStream(InitialCapacity);
            this._streamReader = new StreamReader(this._memoryStream);
        }

        /// <remarks>
        /// This method uses the dispose pattern as suggested in 
        /// http://msdn.microsoft.com/en-us/library/ms182334(v=vs.100).aspx
        /// but uses separate objects. So suppress the CA2202 here.
        /// http://blogs.msdn.com/b/dcook/archive/2010/03/09/ca2202-doesn-t-always-mean-what-you-think.aspx
        /// may provide more details on it.
        /// </remarks>
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Followed pattern from http://msdn.microsoft.com/en-us/library/ms182334(v=vs.100).aspx")]
        public string Serialize(T data)
        {
            string serializedData = string.Empty;

            lock (this)
            {
                // Truncating first stops bytes from a longer earlier payload trailing after a
                // shorter new one.
                this._memoryStream.SetLength(0);
                
                try
                {
                    this._jsonSerializer.WriteObject(this._memoryStream, data);
                    // Rewinds so the reader starts at the first written byte rather than at the
                    // end of the stream.
                    this._memoryStream.Position = 0;
                    serializedData = this._streamReader.ReadToEnd();
                }
                catch (SerializationException exception)
                {
                    Logger.Instance.TraceError("Failed to serialize. {0}", exception);
                }
            }

            return serializedData;
        }


        #region IDisposable

        public void Dispose()
        {
            this._streamReader.Dispose();
            this._memoryStream.Dispose();
        }

        #endregion // IDisposable

    }
}

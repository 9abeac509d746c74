namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System.Runtime.Serialization;

    /// <summary>
    /// EventData class representing a persisted event (trace/metric/request).
    /// </summary>
    [DataContract]
    internal class EventData
    {
        #region LifeCycle

        /// <summary>
        /// Initializes a new instance of the <see cref="EventData" /> class.
        /// </summary>
        public EventData()
        {
            // Fields start empty rather than null; EventName is a required member when serialized.
            this.EventName = string.Empty;
            this.EventPath = string.Empty;
            this.EventValue = string.Empty;
        }

        #endregion

        #region Json Members

        /// <summary>
        /// Gets or sets the event name.
        /// </summary>
        [DataMember(Name = "eN", IsRequired = true)]
        internal string EventName
        {
            get; 
            set;
        }

        /// <summary>
        /// Gets or sets the event path.
        /// </summary>
        [DataMember(Name = "eP", IsRequired = false)]
        internal string EventPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the event value.
        /// </summary>
        [DataMember(Name = "eV", IsRequired = false)]
        internal string EventValue
        {
            get;
            set;
        }

        #endregion
    }
}

namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System.Collections.Generic;

    /// <summary>
    /// Base class for property collectors.
    /// </summary>
    internal abstract class PropertyCollector
    {
        /// <summary>
        /// List of collectors that got initialized.
        /// </summary>
        private static List<PropertyCollector> knownCollectors = new List<PropertyCollector>();

        /// <summary>
        /// Gets list of already initialized collectors. 
        /// Excludes collectors that threw exception on initialization.
        /// </summary>
        internal static List<PropertyCollector> KnownCollectors
        {
            get { return knownCollectors; }
        }

        /// <summary>
        /// Collect information and update beacon with it.
        /// </summary>
        /// <param name="beacon">Beacon to update.</param>
        internal abstract void UpdateProperties(Beacon beacon);
    }
}

namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Remoting.Messaging;
    using System.Web;

    /// <summary>
    /// To manage the CallContext data.
    /// It writes and reads a dictionary which is stord in the CallContext.
    /// </summary>
    [Serializable]
    internal class RequestContextStore : IRequestContextStore
    {
        /// <summary>
        /// GUID that is used as the key to store and read the NaturalDimensions dictionary from the CallContext
        /// </summary>
        private const string CallContextKey = "AppInsightsContext_9b6d3eeb-5dfb-4863-a9c0-e61f023e06cb";

        /// <summary>
        /// Creates and initializes the NaturalDimensions dictionary in the CallContext (and HttpContext, if it is available)
        /// and returns the created NaturalDimensions object.
        /// </summary>
        /// <returns>Newly Created NaturalDimensions Instance</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposed inside FreeRequestContext")]
        public NaturalDimensions CreateNewRequestContext()
        {
            // Any previous context is cleared first so a new request never inherits the old
            // dimensions.
            this.FreeRequestContext();

            NaturalDimensions naturalDimensions = new NaturalDimensions();
            this.SetRequestContext(naturalDimensions);

            return naturalDimensions;
        }

        /// <summary>
        /// Gets the NaturalDimensions object from the CallContext, if it exists in the CallContext.
        /// Returns null otherwise.
        /// </summary>
        /// <returns>NaturalDimensions object current stored in the call context.</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "By Design")]
        public NaturalDimensions GetRequestContext()
        {
            NaturalDimensions naturalDimensions = null;

            IDictionary<string, string> naturalDimensionsProperties = null;

            IDictionary httpContextItems = this.HttpContextItems();
            // Inside an HTTP request HttpContext is read first, because the request can move
            // between threads, where logical call context may not follow.
            if (httpContextItems != null)
            {
                naturalDimensionsProperties = httpContextItems[CallContextKey] as IDictionary<string, string>;
            }
            else
            {
                naturalDimensionsProperties = CallContext.LogicalGetData(CallContextKey) as IDictionary<string, string>;
            }

            if (naturalDimensionsProperties != null)
            {
                // The stored dictionary is wrapped, not copied, so edits to the result change the
                // stored context.
                naturalDimensions = new NaturalDimensions(naturalDimensionsProperties);
            }

            return naturalDimensions;
        }

        /// <summary>
        /// Frees request context information present in the HttpContext and CallContext.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "By Design")]
        public void FreeRequestContext()
        {
            NaturalDimensions naturalDimensions = this.GetRequestContext();

            if (naturalDimensions != null)
            {
                this.FreeNaturalDimensions();
            }
        }

        /// <summary>
        /// Stores the given instance of the NaturalDimensions object in the CallContext
        /// and HttpContext (if it is available)
        /// </summary>
        /// <param name="naturalDimensions">NaturalDimensions instance to be stored in the RequestContext</param>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "By Design")]
        public void SetRequestContext(NaturalDimensions naturalDimensions)
        {
            if (naturalDimensions == null)
            {
                throw new ArgumentNullException("naturalDimensions");
            }

            // Both slots are cleared before writing so no stale value remains in either.
            this.FreeNaturalDimensions();

            // LogicalSetData flows the value to child async work started from this call.
            CallContext.LogicalSetData(CallContextKey, naturalDimensions.Properties);

            IDictionary httpContextItems = this.HttpContextItems();
            if (httpContextItems != null)
            {
                httpContextItems[CallContextKey] = naturalDimensions.Properties;
            }
        }

        /// <summary>
        /// Virtual so tests can supply their own item store without an HTTP request.
        /// </summary>
        protected virtual IDictionary HttpContextItems()
        {
            if (HttpContext.Current == null)
            {
                return null;
            }

            return HttpContext.Current.Items;
        }

        private void FreeNaturalDimensions()
        {
            CallContext.FreeNamedDataSlot(CallContextKey);

            IDictionary httpContextItems = this.HttpContextItems();
            if (httpContextItems != null)
            {
                httpContextItems.Remove(CallContextKey);
            }
        }
    }
}

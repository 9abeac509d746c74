/*
 * Holds the dimensions of one transaction in a string dictionary and exposes each one as a typed
 * string property that reads and writes a fixed key. Equality and hashing look only at that
 * dictionary: two instances are equal when they hold the same number of entries, every key of one
 * is in the other, and the values match ignoring case. The parameterless constructor builds a
 * case-insensitive dictionary and seeds all twelve keys with empty strings. The other constructor
 * wraps a caller's dictionary as is, so a getter throws if that dictionary lacks its key.
 */
namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Natural dimensions for a given transaction, such as Language, OperatingSystem, etc.
    /// </summary>
    [Serializable]
    internal class NaturalDimensions
    {
        #region Dimension Constants

        /// <summary>
        /// These constants are the dictionary keys behind the properties; renaming one changes
        /// which entry a property reads, and which key a wrapped dictionary must contain for its
        /// getter to work.
        /// </summary>
        private const string LanguageKey = "LanguageKey";

        private const string OperatingSystemKey = "OperatingSystemKey";

        private const string UserAgentKey = "UserAgentKey";

        private const string BrowserKey = "BrowserKey";

        private const string UserIdKey = "UserIdKey";

        private const string BeaconIdKey = "BeaconIdKey";

        private const string ClientIPAddressKey = "ClientIPAddressKey";

        private const string AccountIdKey = "AccountIdKey";

        private const string CustomerUserIdKey = "CustomerUserIdKey";

        private const string RequestNameKey = "RequestNameKey";

        private const string RequestIdKey = "RequestIdKey";

        private const string RequestStatusKey = "RequestStatusKey";

        #endregion

        #region Equality Members

        /// <summary>
        /// Both operators go through the static object.Equals, which handles nulls itself: two
        /// nulls are equal, one null is unequal, and only two non-null operands reach the override.
        /// </summary>
        public static bool operator !=(NaturalDimensions a, NaturalDimensions b)
        {
            return !Equals(a, b);
        }

        public static bool operator ==(NaturalDimensions a, NaturalDimensions b)
        {
            return Equals(a, b);
        }

        public override bool Equals(object obj)
        {
            // Same reference short-circuits to true before any dictionary walk.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The cast yields null both for a null argument and for an object of another type, so
            // both count as unequal.
            var naturalDimensions = obj as NaturalDimensions;
            // This comparison uses the overloaded operator, which reaches object.Equals and
            // settles the null case there without calling back into this override.
            if (naturalDimensions == null)
            {
                return false;
            }

            // Two instances are equal when their dictionaries hold the same keys with values equal
            // ignoring case.
            return MatchDictionary(this.Properties, naturalDimensions.Properties);
        }

        public override int GetHashCode()
        {
            // The hash comes from the keys and the values ignoring case, so instances that are
            // equal hash the same.
            return this.Properties.Aggregate(0, (hash, p) => hash ^ StringComparer.OrdinalIgnoreCase.GetHashCode(p.Key) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(p.Value ?? string.Empty));
        }

        #endregion

        #region Helper Methods

        private static bool MatchDictionary(IDictionary<string, string> dictionary1, IDictionary<string, string> dictionary2)
        {
            // Equal counts plus every key of the first found in the second means the key sets
            // match, as long as both dictionaries compare keys the same way.
            if (dictionary1.Count != dictionary2.Count)
            {
                return false;
            }

            foreach (var keyValuePair in dictionary1)
            {
                if (!dictionary2.ContainsKey(keyValuePair.Key))
                {
                    return false;
                }

                // Values compare ignoring case, for example "EN-US" equals "en-us".
                if (!string.Equals(dictionary2[keyValuePair.Key], keyValuePair.Value, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        private string GetValue(string key)
        {
            // The indexer throws KeyNotFoundException for a missing key; the default constructor
            // sets every key so all getters work on it.
            return this.Properties[key];
        }

        /// <summary>
        /// The indexer adds a missing key or overwrites an existing one; a null value is stored as
        /// is, and GetHashCode treats it as an empty string.
        /// </summary>
        private void SetValue(string key, string value)
        {
            this.Properties[key] = value;
        }

        #endregion

        #region Members

        /// <summary>
        /// Only the constructor assigns the reference, but the dictionary itself stays mutable and
        /// may be shared with the code that supplied it.
        /// </summary>
        public IDictionary<string, string> Properties { get; private set; }

        #endregion

        #region LifeCycle

        /// <summary>
        /// The given dictionary is wrapped as is, so changes through the properties write straight
        /// into it and into any context that stores it.
        /// </summary>
        public NaturalDimensions(IDictionary<string, string> properties)
        {
            // The reference is stored without a null check, so a null argument makes every later
            // property access, Equals or GetHashCode throw NullReferenceException.
            this.Properties = properties;
        }

        /// <summary>
        /// Keys ignore case and every dimension starts as an empty string.
        /// </summary>
        public NaturalDimensions() : this(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase))
        {
            // These setters run after the chained constructor has assigned Properties, so each one
            // adds its key to the new dictionary; two default instances therefore start equal,
            // with counts of 12.
            this.BeaconId = string.Empty;
            this.UserId = string.Empty;
            this.Language = string.Empty;
            this.OperatingSystem = string.Empty;
            this.Browser = string.Empty;
            this.UserAgent = string.Empty;
            this.ClientIPAddress = string.Empty;
            this.AccountId = string.Empty;
            this.CustomerUserId = string.Empty;
            this.RequestName = string.Empty;
            this.RequestId = string.Empty;
            this.RequestStatus = string.Empty;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting Language to "en-US" stores that value under LanguageKey; because the default
        /// dictionary ignores case, a key spelled differently still finds the same entry.
        /// </summary>
        public string Language
        {
            get
            {
                return this.GetValue(LanguageKey);
            }

            set
            {
                this.SetValue(LanguageKey, value);
            }
        }

        public string OperatingSystem
        {
            get
            {
                return this.GetValue(OperatingSystemKey);
            }

            set
            {
                this.SetValue(OperatingSystemKey, value);
            }
        }

        public string UserAgent
        {
            get
            {
                return this.GetValue(UserAgentKey);
            }

            set
            {
                this.SetValue(UserAgentKey, value);
            }
        }

        public string Browser
        {
            get
            {
                return this.GetValue(BrowserKey);
            }

            set
            {
                this.SetValue(BrowserKey, value);
            }
        }

        /// <summary>
        /// UserId and CustomerUserId use separate keys, so setting one never changes the other.
        /// </summary>
        public string UserId
        {
            get
            {
                return this.GetValue(UserIdKey);
            }

            set
            {
                this.SetValue(UserIdKey, value);
            }
        }

        public string BeaconId
        {
            get
            {
                return this.GetValue(BeaconIdKey);
            }

            set
            {
                this.SetValue(BeaconIdKey, value);
            }
        }

        /// <summary>
        /// The address is held as a plain string with no format check; whatever is set is what is
        /// stored and compared.
        /// </summary>
        public string ClientIPAddress
        {
            get
            {
                return this.GetValue(ClientIPAddressKey);
            }

            set
            {
                this.SetValue(ClientIPAddressKey, value);
            }
        }

        public string AccountId
        {
            get
            {
                return this.GetValue(AccountIdKey);
            }

            set
            {
                this.SetValue(AccountIdKey, value);
            }
        }

        public string CustomerUserId
        {
            get
            {
                return this.GetValue(CustomerUserIdKey);
            }

            set
            {
                this.SetValue(CustomerUserIdKey, value);
            }
        }

        /// <summary>
        /// RequestName, RequestId and RequestStatus are ordinary entries like the others, so they
        /// take part in equality and hashing too.
        /// </summary>
        public string RequestName
        {
            get
            {
                return this.GetValue(RequestNameKey);
            }

            set
            {
                this.SetValue(RequestNameKey, value);
            }
        }

        public string RequestId
        {
            get
            {
                return this.GetValue(RequestIdKey);
            }

            set
            {
                this.SetValue(RequestIdKey, value);
            }
        }

        /// <summary>
        /// Like every getter, this one reads straight from the dictionary and throws
        /// KeyNotFoundException when a wrapped dictionary lacks RequestStatusKey.
        /// </summary>
        public string RequestStatus
        {
            get
            {
                return this.GetValue(RequestStatusKey);
            }

            set
            {
                this.SetValue(RequestStatusKey, value);
            }
        }

        #endregion
    }
}

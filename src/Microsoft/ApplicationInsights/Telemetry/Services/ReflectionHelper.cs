namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Helper class to avoid directly referenced TAE assemblies in ApplicationInsights .Net and CCA Web modules.
    /// </summary>
    internal static class ReflectionHelper
    {
        /// <summary>
        /// The load with partial name method.
        /// </summary>
        private const string LoadWithPartialNameMethod = "LoadWithPartialName";

        /// <summary>
        /// The assembly partial name format. This is used to create assembly name when LoadWithPartialName
        /// method is invoked below.
        /// </summary>
        private const string PartialAssemblyNameFormat = "{0}, PublicKeyToken={1}";

        /// <summary>
        /// Returns a value from a static type.
        /// </summary>
        /// <param name="assemblyName">Assembly name.</param>
        /// <param name="publicKeyToken">public key token.</param>
        /// <param name="loadLatestAssemblyVersion">True to load latest if not already loaded.</param>
        /// <param name="typeName">Type name.</param>
        /// <param name="propertyName">Property name if there are multiple levels, concatenate with '.'.</param>
        /// <returns>Property object or null if not found.</returns>
        public static object GetPropertyValueFromStaticType(
            string assemblyName,
            string publicKeyToken,
            bool loadLatestAssemblyVersion,
            string typeName,
            string propertyName)
        {
            object resultValue = null;
            // Returns null when the assembly is not loaded and loadLatestAssemblyVersion is false.
            Assembly assembly = GetAssembly(assemblyName, publicKeyToken, loadLatestAssemblyVersion);

            if (assembly != null)
            {
                // GetType returns null for an unknown type name, and the overload below then
                // returns null.
                resultValue = GetPropertyValueFromStaticType(assembly.GetType(typeName), propertyName);
            }

            return resultValue;
        }

        /// <summary>
        /// Returns a value from a static type.
        /// </summary>
        /// <param name="type">Type from where to get the property from.</param>
        /// <param name="propertyName">Property name if there are multiple levels, concatenate with '.'.</param>
        /// <returns>Property object or null if not found.</returns>
        [SuppressMessage(
             "Microsoft.Design",
             "CA1031:DoNotCatchGeneralExceptionTypes",
             Justification = "This method is expected to return null and not to throw any exception")]
        public static object GetPropertyValueFromStaticType(Type type, string propertyName)
        {
            object resultValue = null;

            // Null or blank names, or a null type, give null without walking anything.
            if (!propertyName.IsNullOrWhitespace() && type != null)
            {
                object currentValue = null;

                // "A.B.C" reads static A with a null target, then B on A's value and C on B's
                // value; an empty segment such as in "A..B" gives null.
                foreach (var p in propertyName.Split('.'))
                {
                    // currentValue is null for the first segment, which reads a static property;
                    // later segments read instance properties of the previous value.
                    currentValue = GetPropertyValue(currentValue, type, p);

                    // currentValue could be a EMPTY Web value. "... myNewObject = System.Web.HttpContext.Current.Context.Session" would be an example of this scenario
                    if (currentValue == null)
                    {
                        break;
                    }

                    try
                    {
                        // From here on the runtime type of the value is used, so properties
                        // declared only on a derived type are also found.
                        type = currentValue.GetType();
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.TraceError("Unable to get property {0} from type {1}. Exception: {2}", type, p, ex);
                        currentValue = null;
                        break;
                    }
                }

                // Null when any link in the chain is missing or null; a partial result is never
                // returned.
                resultValue = currentValue;
            }

            return resultValue;
        }

        /// <summary>
        /// Gets a non-framwork assembly that exists in the App domain.
        /// If assembly is not found, it can optionally try to load the latest version from disk.
        /// </summary>
        /// <param name="assemblyName">Assembly name without file extension or version. Example: System.Web.</param>
        /// <param name="publicKeyToken">The assembly public key token.</param>
        /// <param name="loadLatestVersion">True to load the latest version from disk. This Should only be done from AppContext.</param>
        /// <returns>Assembly object or null if not loaded.</returns>
        public static Assembly GetAssembly(string assemblyName, string publicKeyToken, bool loadLatestVersion = false)
        {
            Assembly assembly = null;

            // Both are required because matching needs the name and the token.
            if (!assemblyName.IsNullOrWhitespace() && !publicKeyToken.IsNullOrWhitespace())
            {
                // Exact match. If found, no need to force cast or load assembly.
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Name compares without case, but the token is only a substring check on
                    // FullName and is case-sensitive.
                    if (string.Equals(a.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase) &&
                        a.FullName.Contains(publicKeyToken))
                    {
                        assembly = a;
                        break;
                    }
                }

                // Not found, see if we should load it from disk. 
                // We should not be in the position of needing to load it because this method should not be able to run without the assembly already being loaded.
                // But allow some flexibility here in case some unknown condition explains why.
                if (assembly == null)
                {
                    if (loadLatestVersion)
                    {
                        assembly = LoadLatestAssembly(assemblyName, publicKeyToken);
                    }
                }
            }

            return assembly;
        }

        /// <summary>
        /// Uses Reflection to call Assembly.LoadWithPartialName().
        /// </summary>
        /// <param name="assemblyName">Assembly name without file extension or version. Example: CorTelemetryModule.</param>
        /// <param name="publicKeyToken">The public key token.</param>
        /// <returns>Assembly object or null if not loaded successfully.</returns>
        [SuppressMessage(
             "Microsoft.Design",
             "CA1031:DoNotCatchGeneralExceptionTypes",
             Justification = "Must return either null or valid assembly")]
        public static Assembly LoadLatestAssembly(string assemblyName, string publicKeyToken)
        {
            // Returns null on every failure path, including a missing method or a failed load.
            Assembly assembly = null;

            try
            {
                // Looked up through reflection rather than called directly; a null result is
                // logged and null is returned.
                MethodInfo method = typeof(Assembly).GetMethod(LoadWithPartialNameMethod, new Type[] { typeof(string) });

                if (method != null)
                {
                    // Example: "System.Web" and token "abc" give "System.Web, PublicKeyToken=abc".
                    string partialName = string.Format(
                        CultureInfo.InvariantCulture, 
                        PartialAssemblyNameFormat, 
                        assemblyName,
                        publicKeyToken);

                    // "as" gives null if the invoke returns nothing or a non-assembly.
                    assembly = method.Invoke(null, new object[] { partialName }) as Assembly;
                }
                else
                {
                    Logger.Instance.TraceError("Type.GetMethod() Failed for method {0}.", LoadWithPartialNameMethod);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.TraceError("LoadLatestAssembly failed. Exception: {0}", e);
            }

            return assembly;
        }

        /// <summary>
        /// Gets an object property.
        /// </summary>
        /// <param name="targetObject">Target object to get the property from.</param>
        /// <param name="type">Target type of the property.</param>
        /// <param name="propertyName">Property name.</param>
        /// <returns>Property object or null if not found</returns>
        [SuppressMessage(
             "Microsoft.Design",
             "CA1031:DoNotCatchGeneralExceptionTypes",
             Justification = "This method is expected to return null and not to throw any exception")]
        private static object GetPropertyValue(object targetObject, Type type, string propertyName)
        {
            object resultValue = null;

            // Blank names or a null type return null without reflection.
            if (!propertyName.IsNullOrWhitespace() && type != null)
            {
                try
                {
                    // GetProperty with only a name finds public properties and throws if more than
                    // one matches, for example with overloaded indexers; that case is caught and
                    // gives null.
                    PropertyInfo prop = type.GetProperty(propertyName);
                    // A null targetObject works only for static properties; an instance property
                    // throws and is logged.
                    resultValue = prop != null ? prop.GetValue(targetObject, null) : null;
                }
                catch (Exception e)
                {
                    Logger.Instance.TraceError(
                        "Unable to get property {0} value from {1}. Exception: {2}",
                        propertyName,
                        targetObject,
                        e);
                }
            }

            return resultValue;
        }
    }
}

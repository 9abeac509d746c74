namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.XPath;

    /// <summary>
    /// This class knows how to read metrics from the settings file and provide defaults.
    /// </summary>
    internal class MonitoringSettingsReader
    {
        /// <summary>
        /// Namespace used in schemas.
        /// </summary>
        private const string MicrosoftAppanalyticsSchemas = "http://schemas.microsoft.com/ApplicationInsights/2013/Settings";

        /// <summary>
        /// Namespace used in Xpath statements.
        /// </summary>
        private const string DefaultNamespace = "df";

        /// <summary>
        /// Xpath to navigate to server analytics settings.
        /// </summary>
        private const string ServeranalyticsNodeXpath = "/df:ProfileSettings/df:ServerAnalytics";

        /// <summary>
        /// Xpath to navigate to server analytics settings.
        /// </summary>
        private const string ComponentSettingsNodeXpath = "/df:ProfileSettings/df:ComponentSettings";

        /// <summary>
        /// Analytics XML namespace.
        /// </summary>
        private readonly XNamespace _analyticsXNamespaces;

        /// <summary>
        /// XML element containing the settings related to server analytics.
        /// </summary>
        private readonly XElement _serverAnalyticsNode;

        /// <summary>
        /// XML element containing the settings of the ComponentSettings element.
        /// </summary>
        private readonly XElement _componentSettingsNode;

        /// <summary>
        /// Initializes a new instance of the <see cref="MonitoringSettingsReader"/> class.
        /// This constructor will cause the reader to parse the xml contents and cache the xpath configuration settings
        /// so that further GetSetting() calls will only have minimal xpath search for each setting.
        /// Caching model is used to improve reader performance, because we don’t need to parse same configuration every call.
        /// </summary>
        /// <param name="settings">Xml configuration for ApplicationInsights monitoring.</param>
        public MonitoringSettingsReader(string settings)
        {
            // Both ServerAnalytics and ComponentSettings children are looked up in this namespace;
            // elements without it are not found.
            this._analyticsXNamespaces = MicrosoftAppanalyticsSchemas;

            // For null or blank input neither node is set, so every Get call returns null.
            if (!settings.IsNullOrWhitespace())
            {
                try
                {
                    using (StringReader stringReader = new StringReader(settings))
                    using (XmlReader xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        XDocument settingsDocument = XDocument.Load(xmlReader);

                        XmlNamespaceManager namespaceManager = new XmlNamespaceManager(new NameTable());
                        namespaceManager.AddNamespace(DefaultNamespace, MicrosoftAppanalyticsSchemas);

                        // Null when the document has no such path, for example a wrong root or a
                        // missing namespace; later lookups then return null.
                        this._serverAnalyticsNode = settingsDocument.XPathSelectElement(
                            ServeranalyticsNodeXpath,
                            namespaceManager);

                        // Read independently of ServerAnalytics, so either section may be present
                        // without the other.
                        this._componentSettingsNode = settingsDocument.XPathSelectElement(
                            ComponentSettingsNodeXpath,
                            namespaceManager);
                    }
                }
                catch (XmlException e)
                {
                    Logger.Instance.TraceError("Exception while parsing ApplicationInsights.config: {0}", e);
                }
                catch (InvalidOperationException e)
                {
                    Logger.Instance.TraceError("Exception while parsing ApplicationInsights.config: {0}", e);
                }
            }
        }

        /// <summary>
        /// Get ApplicationInsights monitoring setting.
        /// </summary>
        /// <param name="name">Configuration setting name.</param>
        /// <returns>Configuration setting value.</returns>
        public string GetServerAnalyticsSetting(string name)
        {
            return this.GetSetting(this._serverAnalyticsNode, name);
        }

        /// <summary>
        /// Get ApplicationInsights component setting.
        /// </summary>
        /// <param name="name">Name of the setting.</param>
        /// <returns>Setting value.</returns>
        public string GetComponentSetting(string name)
        {
            return this.GetSetting(this._componentSettingsNode, name);
        }

        /// <summary>
        /// Get setting. Elements are preferred to attributes.
        /// </summary>
        /// <param name="containingElement">Element containing the setting.</param>
        /// <param name="name">Setting name.</param>
        /// <returns>Setting configuration.</returns>
        private string GetSetting(XElement containingElement, string name)
        {
            string setting = this.GetValueFromElement(containingElement, name);

            // A child element wins over an attribute of the same name; an element with empty text
            // returns "" and the attribute is not consulted.
            if (setting == null)
            {
                setting = this.GetValueFromAttribute(containingElement, name);
            }

            return setting;
        }

        /// <summary>
        /// Return a settings contained in the element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="name">Name of the setting.</param>
        /// <returns>The setting value if found. Otherwise, it returns null.</returns>
        private string GetValueFromAttribute(XElement element, string name)
        {
            string value = null;

            if (element != null)
            {
                // Attributes are looked up without a namespace, unlike child elements.
                XAttribute attribute = element.Attribute(name);
                value = attribute != null ? attribute.Value : null;
            }

            return value;
        }

        /// <summary>
        /// Return a settings contained in the element.
        /// </summary>
        /// <param name="containingElement">The element.</param>
        /// <param name="name">Name of the setting.</param>
        /// <returns>The setting value if found. Otherwise, it returns null.</returns>
        private string GetValueFromElement(XElement containingElement, string name)
        {
            string value = null;
            if (containingElement != null)
            {
                // Only a direct child in the settings namespace matches; the first match is used
                // when names repeat.
                XElement element = containingElement.Element(this._analyticsXNamespaces + name);
                value = element != null ? element.Value : null;
            }

            return value;
        }
    }
}

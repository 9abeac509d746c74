/*
 * Maps command-line arguments onto the public fields of an arguments object that carry a
 * ParameterAttribute, and builds help text from those same attributes. GetParameters gives one
 * ordered field list, and Parse, NameOf and GetHelp all work from it. The order in which fields
 * are matched is therefore also the order in which the help lists them. Parse splits each argument
 * into a name and an optional value, finds its field, converts the value with TryConvert and
 * writes it into the object, then checks the required fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ConsoleLibrary
{
    /// <summary>
    /// Fills the [Parameter] fields of the arguments from /Name:value or -Name:value, names and
    /// aliases in any casing, and writes the help from the same attributes.
    /// </summary>
    internal static class ArgumentParser
    {
        /// <summary>
        /// The parameters of T, those of its base classes first, and the switches that every tool
        /// takes last.
        /// </summary>
        public static List<KeyValuePair<FieldInfo, ParameterAttribute>> GetParameters(Type type)
        {
            // EulaArgumentsBase is seeded first and the walk inserts each subclass at the front,
            // so the list runs from the base-most class down, with the common switches last. For
            // Tool : Mid : EulaArgumentsBase the list grows [EulaArgumentsBase], then [Tool,
            // EulaArgumentsBase], then [Mid, Tool, EulaArgumentsBase].
            var types = new List<Type> { typeof(EulaArgumentsBase) };
            for (Type t = type; t != typeof(EulaArgumentsBase); t = t.BaseType)
            {
                types.Insert(0, t);
            }

            // DeclaredOnly lists each field only under the type that declares it, so inherited
            // fields are not repeated; fields without the attribute are dropped.
            return types
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                .Select(f => new KeyValuePair<FieldInfo, ParameterAttribute>(f, f.GetCustomAttribute<ParameterAttribute>()))
                .Where(p => p.Value != null)
                .ToList();
        }

        /// <summary>
        /// The command-line name is the attribute's ParameterName when set, else the field name
        /// exactly as declared.
        /// </summary>
        public static string NameOf(KeyValuePair<FieldInfo, ParameterAttribute> parameter)
        {
            return parameter.Value.ParameterName ?? parameter.Key.Name;
        }

        /// <summary>
        /// Null when every argument was taken and every required parameter given; else the error.
        /// </summary>
        public static string Parse(object arguments, string[] args)
        {
            var parameters = GetParameters(arguments.GetType());
            var given = new HashSet<FieldInfo>();

            foreach (string arg in args)
            {
                // A bare word, or a lone slash or dash, is rejected before any lookup; parsing
                // stops at the first bad argument, and fields already set keep their values.
                if (arg.Length < 2 || (arg[0] != '/' && arg[0] != '-'))
                {
                    return ErrorMsg.INVALID_PARAMETER + arg;
                }

                int colon = arg.IndexOf(':');
                string name = colon < 0 ? arg.Substring(1) : arg.Substring(1, colon - 1);
                string value = colon < 0 ? null : arg.Substring(colon + 1);

                // Name and alias both match ignoring case, and if two parameters share a name the
                // first in GetParameters order wins. A repeated argument simply overwrites the
                // field again.
                var parameter = parameters.FirstOrDefault(p =>
                    string.Equals(NameOf(p), name, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(p.Value.Alias, name, StringComparison.OrdinalIgnoreCase));
                if (parameter.Key == null)
                {
                    return ErrorMsg.UNRECOGNIZED_PARAMETER + arg;
                }

                object converted;
                if (!TryConvert(parameter.Key.FieldType, value, out converted))
                {
                    return ErrorMsg.PARAM_HAS_WRONG_FORMAT + arg;
                }

                parameter.Key.SetValue(arguments, converted);
                given.Add(parameter.Key);
            }

            // Only the first required field not given is reported, under its name with a slash,
            // not under its alias.
            var missing = parameters.FirstOrDefault(p => p.Value.Required && !given.Contains(p.Key));
            return missing.Key == null ? null : ErrorMsg.MISSING_REQUIRED_PARAM + "/" + NameOf(missing);
        }

        /// <summary>
        /// A switch may stand without a value; every other parameter needs one, and a Uri must
        /// be absolute.
        /// </summary>
        private static bool TryConvert(Type type, string value, out object converted)
        {
            converted = null;
            if (type == typeof(bool))
            {
                // A missing value means true; otherwise the text must be "true" or "false" in any
                // casing, so "/Verbose:false" clears the switch while "/Verbose:" or
                // "/Verbose:yes" is a format error.
                bool flag = true;
                bool isFlag = value == null || bool.TryParse(value, out flag);
                converted = flag;
                return isFlag;
            }

            // An empty value, as from "/Name:", counts as missing for every type other than bool.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            if (type == typeof(string))
            {
                converted = value;
                return true;
            }

            // A relative Uri such as "docs/page" fails here, so only absolute addresses are
            // accepted.
            if (type == typeof(Uri))
            {
                Uri uri;
                bool isAbsolute = Uri.TryCreate(value, UriKind.Absolute, out uri);
                converted = uri;
                return isAbsolute;
            }

            try
            {
                // Enums parse by member name ignoring case; other types go through
                // Convert.ChangeType with the invariant culture, so "1.5" reads the same on every
                // machine. The conversion exceptions caught below become a format error instead of
                // escaping Parse.
                converted = type.IsEnum ? Enum.Parse(type, value, true) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
            {
                return false;
            }
        }

        public static string GetHelp(Type type, string exeName)
        {
            var parameters = GetParameters(type);
            var usage = new StringBuilder("Usage: " + exeName);
            var lines = new StringBuilder();

            foreach (var parameter in parameters)
            {
                string syntax = "/" + NameOf(parameter);
                // Switches show no value part; other parameters show ValueName or the <value>
                // placeholder, e.g. /Url:<URL>.
                if (parameter.Key.FieldType != typeof(bool))
                {
                    syntax += ":" + (parameter.Value.ValueName ?? "<value>");
                }

                // Optional parameters are bracketed on the usage line, e.g. "Usage: tool
                // /Url:<URL> [/Verbose] [/AcceptEula]".
                usage.Append(parameter.Value.Required ? " " + syntax : " [" + syntax + "]");

                // Each parameter's block holds its syntax and alias, then its Required or Optional
                // note with the description, then the example when there is one.
                lines.AppendLine();
                lines.AppendFormat("  {0}{1}", syntax, parameter.Value.Alias != null ? "  (alias /" + parameter.Value.Alias + ")" : string.Empty);
                lines.AppendLine();
                lines.AppendFormat("      {0} {1}", parameter.Value.Required ? "Required." : "Optional.", parameter.Value.Description);
                lines.AppendLine();
                if (parameter.Value.ExampleUsage != null)
                {
                    lines.AppendLine("      " + parameter.Value.ExampleUsage);
                }
            }

            return usage.ToString() + Environment.NewLine + lines.ToString();
        }
    }
}

using System;

namespace ConsoleLibrary
{
    /// <summary>
    /// Marks a field of the arguments as a command-line parameter, /ParameterName:value; a bool
    /// field is a switch, /ParameterName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ParameterAttribute : Attribute
    {
        public ParameterAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }

        public bool Required { get; set; }

        /// <summary>
        /// The name on the command line; the field's name when not given.
        /// </summary>
        public string ParameterName { get; set; }

        public string Alias { get; set; }

        /// <summary>
        /// What the help shows for the value, e.g. "&lt;URL&gt;".
        /// </summary>
        public string ValueName { get; set; }

        public string ExampleUsage { get; set; }
    }
}

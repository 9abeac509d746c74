/*
 * Message prefixes for command-line parameter errors; each ends with a colon and a space, so the
 * parameter name or value can be appended directly.
 */
namespace ConsoleLibrary
{
    internal static class ErrorMsg
    {
        public const string INVALID_PARAMETER = "Invalid Parameter: ";
        public const string MISSING_REQUIRED_PARAM = "Please specify a value for parameter: ";
        public const string PARAM_HAS_WRONG_FORMAT = "Parameter has wrong format: ";
        public const string UNRECOGNIZED_PARAMETER = "Unrecognized parameter: ";
    }
}

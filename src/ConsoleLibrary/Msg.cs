/*
 * Message text for a call made without any parameters.
 */
namespace ConsoleLibrary
{
    internal static class Msg
    {
        public const string NO_PARAMS_SUPPLIED = "No parameters passed in.";
    }
}

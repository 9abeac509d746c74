/*
 * Process exit codes, where zero means success and 100 means no item succeeded.
 */
namespace ConsoleLibrary
{
    public enum ExitCodes
    {
        Success = 0,
        PartialSuccess = 1,
        UnrecognizedCommand = 2,
        NothingSucceeded = 100
    }
}

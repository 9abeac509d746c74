/*
 * Contract for passing an error message string to an error-reporting implementation.
 */
namespace BaseLibrary
{
    public interface IErrorReporting
    {
        void ReportError(string errorMessage);
    }
}

/*
 * Contract for checking, recording and asking the user for licence-agreement consent.
 */
namespace BaseLibrary
{
    public interface IEulaProvider
    {
        bool HasUserGivenConsent();

        void RememberUserHasGivenConsent();

        bool ShowConsentUI();
    }
}

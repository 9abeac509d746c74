/*
 * Connectivity states, with zero as Unknown, so an uninitialised value reads as unknown.
 */
namespace EQATEC.Analytics.Monitor
{
    public enum ConnectivityStatus
    {
        Unknown = 0,
        Connected = 1,
        Disconnected = 2
    }
}

/*
 * Enumeration whose only member, SSGMonitor, has the underlying value zero.
 */
namespace Torvilix.Connectivity.Common
{
    public enum TorvilixApplications
    {
        SSGMonitor
    }
}

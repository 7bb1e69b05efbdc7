/*
 * Values are Dev=0, Sta=1, Prod=2, LocalDev=3; reordering members changes these numbers.
 */
namespace Torvilix.Connectivity.Common
{
    public enum TorvilixEnvironments
    {
        Dev,
        Sta,
        Prod,
        LocalDev
    }
}

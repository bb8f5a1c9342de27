/*
 * Defines ClockMode, whose four states are numbered from Idle at 0 in declaration order.
 */
namespace TelbeTra
{
    public enum ClockMode
    {
        Idle,
        Recording,
        Syncing,
        Previewing
    }
}

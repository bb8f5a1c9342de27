/*
 * The metrics union of MIXERCONTROL: the number of steps of a fader, or of items of a list. Six
 * DWORDs long, like the bounds before it.
 */
namespace TelbeTra.Util
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Size=24)]
    public struct MIXERCONTROL_METRICS
    {
        public uint cSteps;
    }
}

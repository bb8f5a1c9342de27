/*
 * The bounds union of MIXERCONTROL: for an unsigned control its minimum and maximum. The union is
 * six DWORDs long, which is why MIXERCONTROL places Metrics 24 bytes after Bounds.
 */
namespace TelbeTra.Util
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Size=24)]
    public struct MIXERCONTROL_BOUNDS
    {
        public uint dwMinimum;
        public uint dwMaximum;
    }
}

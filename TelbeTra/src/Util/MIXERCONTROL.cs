/*
 * Mirrors the Windows multimedia mixer MIXERCONTROL structure, laid out in sequence on 4-byte
 * boundaries for marshalling (a string field may not sit at an explicit offset that is not
 * pointer-aligned on a 64-bit runtime). With the default ANSI charset each name character takes one byte. So the
 * 16-character short name at 20 ends at 36, where the 64-character name starts; that name ends at
 * 100, where Bounds begins, and Metrics sits 24 bytes later at 124.
 */
namespace TelbeTra.Util
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct MIXERCONTROL
    {
        public uint cbStruct;
        public uint dwControlID;
        public uint dwControlType;
        public uint fdwControl;
        public uint cMultipleItems;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x10)]
        public string szShortName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x40)]
        public string szName;
        public MIXERCONTROL_BOUNDS Bounds;
        public MIXERCONTROL_METRICS Metrics;
    }
}

/*
 * Mirrors the Windows multimedia mixer MIXERCONTROL structure, with explicit offsets for
 * marshalling. With the default ANSI charset each name character takes one byte. So the
 * 16-character short name at 20 ends at 36, where the 64-character name starts; that name ends at
 * 100, where Bounds begins, and Metrics sits 24 bytes later at 124.
 */
namespace TelbeTra.Util
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Explicit)]
    public struct MIXERCONTROL
    {
        [FieldOffset(0)]
        public uint cbStruct;
        [FieldOffset(4)]
        public uint dwControlID;
        [FieldOffset(8)]
        public uint dwControlType;
        [FieldOffset(12)]
        public uint fdwControl;
        [FieldOffset(0x10)]
        public uint cMultipleItems;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x10), FieldOffset(20)]
        public string szShortName;
        [FieldOffset(36), MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x40)]
        public string szName;
        [FieldOffset(100)]
        public MIXERCONTROL_BOUNDS Bounds;
        [FieldOffset(124)]
        public MIXERCONTROL_METRICS Metrics;
    }
}

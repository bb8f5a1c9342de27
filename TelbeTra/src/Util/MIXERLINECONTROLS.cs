/*
 * Mirrors the mixer MIXERLINECONTROLS structure. dwControlID and dwControlType share offset 8 as a
 * union, and pamxctrl points to a buffer of cControls entries, each cbmxctrl bytes long.
 */
namespace TelbeTra.Util
{
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Explicit)]
    public struct MIXERLINECONTROLS
    {
        [FieldOffset(0)]
        public uint cbStruct;
        [FieldOffset(4)]
        public uint dwLineID;
        [FieldOffset(8)]
        public uint dwControlID;
        [FieldOffset(8)]
        public MIXERCONTROL_CONTROLTYPE dwControlType;
        [FieldOffset(12)]
        public uint cControls;
        [FieldOffset(0x10)]
        public uint cbmxctrl;
        [FieldOffset(20)]
        public IntPtr pamxctrl;
    }
}

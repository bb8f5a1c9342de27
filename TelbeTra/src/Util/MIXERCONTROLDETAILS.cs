/*
 * Mirrors the mixer MIXERCONTROLDETAILS structure. hwndOwner and cMultipleItems share offset 12 as
 * a union, so setting one overwrites the other. paDetails points to a caller buffer of
 * cbDetails-byte entries, and the offsets assume 4-byte pointers.
 */
namespace TelbeTra.Util
{
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Explicit, CharSet=CharSet.Auto)]
    public struct MIXERCONTROLDETAILS
    {
        [FieldOffset(0)]
        public uint cbStruct;
        [FieldOffset(4)]
        public uint dwControlID;
        [FieldOffset(8)]
        public uint cChannels;
        [FieldOffset(12)]
        public IntPtr hwndOwner;
        [FieldOffset(12)]
        public uint cMultipleItems;
        [FieldOffset(0x10)]
        public uint cbDetails;
        [FieldOffset(20)]
        public IntPtr paDetails;
    }
}

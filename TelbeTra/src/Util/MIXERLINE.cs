/*
 * Mirrors the mixer MIXERLINE structure in sequential layout. The mixer API expects cbStruct to
 * hold the marshalled size of the structure before a call. The names are fixed at 16 and 64
 * characters, and Target embeds the details of the line's device.
 */
namespace TelbeTra.Util
{
    using System;
    using System.Runtime.InteropServices;

    public struct MIXERLINE
    {
        public uint cbStruct;
        public uint dwDestination;
        public uint dwSource;
        public uint dwLineID;
        public uint fdwLine;
        public IntPtr dwUser;
        public TelbeTra.Util.MIXERLINE_COMPONENTTYPE dwComponentType;
        public uint cChannels;
        public uint cConnections;
        public uint cControls;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x10)]
        public string szShortName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x40)]
        public string szName;
        public MIXERLINETARGET Target;
    }
}

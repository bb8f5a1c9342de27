/*
 * Describes the device behind a mixer line in sequential layout, with its product name fixed at 32
 * characters.
 */
namespace TelbeTra.Util
{
    using System.Runtime.InteropServices;

    public struct MIXERLINETARGET
    {
        public uint dwType;
        public uint dwDeviceID;
        public ushort wMid;
        public ushort wPid;
        public uint vDriverVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x20)]
        public string szPname;
    }
}

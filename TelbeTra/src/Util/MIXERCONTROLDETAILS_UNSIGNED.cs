/*
 * Holds one channel's unsigned value, read from or written to the buffer that
 * MIXERCONTROLDETAILS.paDetails points at.
 */
namespace TelbeTra.Util
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
    public struct MIXERCONTROLDETAILS_UNSIGNED
    {
        public uint dwValue;
    }
}

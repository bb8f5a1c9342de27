/*
 * Mirrors the WAVEFORMATEX structure passed to waveInOpen: 18 bytes packed on 2-byte boundaries,
 * the format tag first. Empty is an all-zero format to fill in.
 */
namespace TelbeTra.Util
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack=2)]
    public struct WAVE_FORMAT
    {
        public static readonly WAVE_FORMAT Empty = new WAVE_FORMAT();

        public WaveFormatTag formatTag;
        public short nChannels;
        public int nSamplesPerSec;
        public int nAvgBytesPerSec;
        public short nBlockAlign;
        public short wBitsPerSample;
        public short cbSize;
    }
}

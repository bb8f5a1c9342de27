/*
 * The wFormatTag of a WAVEFORMATEX, two bytes wide; PCM is plain uncompressed samples.
 */
namespace TelbeTra.Util
{
    public enum WaveFormatTag : short
    {
        PCM = 1
    }
}

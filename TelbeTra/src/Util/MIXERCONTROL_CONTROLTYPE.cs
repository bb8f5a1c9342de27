/*
 * Mixer control types used by MicMixer, built from the MIXERCONTROL_CT_CLASS bits: VOLUME is a
 * FADER with unsigned units (0x50030000) plus 1, and MUX a single-select LIST with boolean units
 * (0x70010000) plus 1.
 */
namespace TelbeTra.Util
{
    public enum MIXERCONTROL_CONTROLTYPE : uint
    {
        VOLUME = 0x50030001,
        MUX = 0x70010001
    }
}

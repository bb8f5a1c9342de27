/*
 * Lists mixer line component types: destinations run from 0 to 8 and sources from 0x1000 to 4106
 * (0x100A). The FIRST, LAST and UNDEFINED entries are aliases that share values with real entries;
 * for example, SRC_LAST and SRC_ANALOG are both 4106, so converting such a value to its name may
 * give either one.
 */
namespace TelbeTra.Util
{
    public enum MIXERLINE_COMPONENTTYPE
    {
        DST_DIGITAL = 1,
        DST_FIRST = 0,
        DST_HEADPHONES = 5,
        DST_LAST = 8,
        DST_LINE = 2,
        DST_MONITOR = 3,
        DST_SPEAKERS = 4,
        DST_TELEPHONE = 6,
        DST_UNDEFINED = 0,
        DST_VOICEIN = 8,
        DST_WAVEIN = 7,
        SRC_ANALOG = 4106,
        SRC_AUXILIARY = 0x1009,
        SRC_COMPACTDISC = 0x1005,
        SRC_DIGITAL = 0x1001,
        SRC_FIRST = 0x1000,
        SRC_LAST = 4106,
        SRC_LINE = 0x1002,
        SRC_MICROPHONE = 0x1003,
        SRC_PCSPEAKER = 0x1007,
        SRC_SYNTHESIZER = 0x1004,
        SRC_TELEPHONE = 0x1006,
        SRC_UNDEFINED = 0x1000,
        SRC_WAVEOUT = 0x1008
    }
}

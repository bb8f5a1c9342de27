/*
 * Result codes of the Windows multimedia (winmm) calls that MicMixer tells apart: MMSYSERR_* from
 * 0 and WAVERR_* from 32. MicMixer casts each call's int result to this type.
 */
namespace TelbeTra.Util
{
    public enum MMErrors
    {
        MMSYSERR_NOERROR = 0,
        MMSYSERR_BADDEVICEID = 2,
        MMSYSERR_ALLOCATED = 4,
        MMSYSERR_NODRIVER = 6,
        MMSYSERR_NOMEM = 7,
        WAVERR_BADFORMAT = 32,
        WAVERR_SYNC = 35
    }
}

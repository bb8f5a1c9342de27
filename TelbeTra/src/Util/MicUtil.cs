/*
 * Microphone helpers shared by the mixer and the error report: the kinds of microphone failure
 * that a MicException carries.
 */
namespace TelbeTra.Util
{
    public class MicUtil
    {
        public enum MicExceptionType { CANT_FIND_MIC, MIC_DISABLED, UNKNOWN }
    }
}

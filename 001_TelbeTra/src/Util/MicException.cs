using System;

namespace TelbeTra.Util
{
    public class MicException : Exception
    {
        public enum errType { CANT_FIND_MIC, UNKNOWN }
        public errType type = errType.UNKNOWN;
        public MicException() : base() { }
        public MicException(String strMessage) : base(strMessage) { }
        public MicException(String strMessage, errType errorType) : base(strMessage) { type = errorType; }
    }
}

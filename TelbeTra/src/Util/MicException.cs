/*
 * A microphone exception whose public type field classifies the error. The type stays UNKNOWN
 * unless the two-argument constructor supplies one.
 */
using System;
using errType = TelbeTra.Util.MicUtil.MicExceptionType;

namespace TelbeTra.Util
{
    public class MicException : Exception
    {
        public errType type = errType.UNKNOWN;
        public MicException() : base() { }
        public MicException(String strMessage) : base(strMessage) { }
        public MicException(String strMessage, errType errorType) : base(strMessage) { type = errorType; }
    }
}

/*
 * Declares an exception for failed screen captures that passes its message and cause unchanged to
 * the base Exception.
 */
using System;

namespace TelbeTra.Util
{
    /// <summary>
    /// Its only constructor requires both a message and an inner exception.
    /// </summary>
    public class ScreenCaptureException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Exceptions's message</param>
        /// <param name="innerException">Exception which has caused this one</param>
        public ScreenCaptureException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

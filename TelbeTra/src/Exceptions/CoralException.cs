/*
 * An error of Coral's own that the user is told about: Code is the key of its message in the
 * language file, and Params, when set, fill the message's placeholders.
 */
using System;

namespace TelbeTra.Exceptions
{
    public class CoralException : Exception
    {
        public string Code = "";
        public string[] Params = null;

        public CoralException(string code)
        {
            this.Code = code;
        }
    }
}

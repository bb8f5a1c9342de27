/*
 * Carries the language code passed to its constructor in the public Code field.
 */
using System;

namespace TelbeTra.Exceptions
{
    class MissingLanguageException : Exception
    {
        public string Code = "";

        public MissingLanguageException(string code)
        {
            this.Code = code;
        }
    }
}

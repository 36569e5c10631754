/*
 * Base for page-level errors, derived from ApplicationException, and the common root of the
 * validator's exceptions.
 */
using System;

namespace DRABETRO.CommonLibrary.TorlaLor
{
    public class TorlaLorPageException : ApplicationException
    {
        public TorlaLorPageException() { }
        public TorlaLorPageException(string message) : base(message) { }
        public TorlaLorPageException(string message, Exception innerException) : base(message, innerException) { }
    }
}

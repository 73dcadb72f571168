/*
 * Base exception of the book, carrying a reason and a suggestion beside the message and inner
 * exception.
 */
using System;

namespace EvlaVia.BookCore.BookException
{
    public class BaseException: Exception
    {
        public string Reason = "";
        public string Suggestion = "";
        public BaseException(string pMessage, Exception pException)
            : base(pMessage, pException)
        { }
        
    }
}

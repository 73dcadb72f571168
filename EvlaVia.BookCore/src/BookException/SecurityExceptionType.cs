 
/*
 * Categories of security failure, with Unknown as the zero default value.
 */
namespace EvlaVia.BookCore.BookException
{
        public enum SecurityExceptionType
        {
                Unknown = 0,
                InvalidUser = 1,
                InvalidPassword = 2,
                NoRight = 3
        }
}

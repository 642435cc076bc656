/*
 * A distinct exception type offering only the empty and message-taking constructors.
 */
using System;

namespace IxleLia.Framework.Exceptions
{
    public class WebServiceException : Exception
    {
        public WebServiceException()
            : base()
        {
        }

        public WebServiceException(string message)
            : base(message)
        {
        }
    }
}

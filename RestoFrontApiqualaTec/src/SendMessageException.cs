/*
 * Exception raised when data cannot be written or delivered to the receiver over HTTP or the
 * socket; each of its four constructors only forwards its arguments to SystemException.
 */
using System;
using System.Runtime.Serialization;

namespace Resto.Front.Api.qualaTec
{
    public class SendMessageException : SystemException
    {
        public SendMessageException()
        {
        }

        protected SendMessageException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public SendMessageException(string message)
            : base(message)
        {
        }

        public SendMessageException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

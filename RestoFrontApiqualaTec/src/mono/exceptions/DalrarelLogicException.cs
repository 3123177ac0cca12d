/*
 * Exception that carries an ErrorCode alongside its message; the shorter constructors chain down
 * to the three-argument one, passing null for a missing message or cause.
 */
using System;

namespace Resto.Front.Api.qualaTec.mono.exceptions
{
    public class DalrarelLogicException : Exception
    {
        public ErrorCode ErrorCode { get; }

        public DalrarelLogicException(ErrorCode errorCode) : this(errorCode, null)
        {
        }

        public DalrarelLogicException(ErrorCode errorCode, string message) : this(errorCode, message, null)
        {
        }

        public DalrarelLogicException(ErrorCode errorCode, string message, Exception cause)
            : base(message, cause)
        {
            ErrorCode = errorCode;
        }
    }
}

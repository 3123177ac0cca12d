/*
 * Exception that carries a sub-state string and a separate message text, both read back through
 * getters. The constructor chosen decides where the text goes: the two-argument form also makes it
 * the Exception message, while the form with a cause keeps an empty base message and stores the
 * text only in stackTraceMessage.
 */
using System;
using System.Runtime.Serialization;

namespace Resto.Front.Api.qualaTec
{
    [Serializable]
    public class PayException : Exception
    {
        private string subState;
        private string stackTraceMessage;

        public PayException(string subState)
        {
            this.subState = subState;
        }

        public PayException(string subState, string stackTraceMessage) : base(stackTraceMessage)
        {
            this.subState = subState;
            this.stackTraceMessage = stackTraceMessage;
        }

        public PayException(string subState, string stackTraceMessage, Exception cause) : base("",cause)
        {
            this.subState = subState;
            this.stackTraceMessage = stackTraceMessage;
        }

        protected PayException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public string getSubState()
        {
            return subState;
        }

        public string getStackTraceMessage()
        {
            return stackTraceMessage;
        }
    }
}

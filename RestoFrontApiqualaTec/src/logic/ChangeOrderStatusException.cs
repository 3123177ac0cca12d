/*
 * Exception type for failures to change an order's status, carrying an optional message and an
 * optional inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Resto.Front.Api.qualaTec.logic {
    [Serializable]
    class ChangeOrderStatusException : Exception {
        public ChangeOrderStatusException() {
        }

        public ChangeOrderStatusException(String message) : base(message) {
        }

        public ChangeOrderStatusException(String message, Exception innerException) : base(message, innerException) {
        }

        /// <summary>
        /// Runtime serialization calls this constructor, which the [Serializable] attribute allows,
        /// to rebuild the exception from its SerializationInfo.
        /// </summary>
        protected ChangeOrderStatusException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}

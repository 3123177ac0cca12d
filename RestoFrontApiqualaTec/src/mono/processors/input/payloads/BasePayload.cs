/*
 * Shared JSON envelope that every request payload extends: request id, operation name and callback
 * metadata, each bound to its wire key by a Newtonsoft attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.input.payloads
{
    public class BasePayload
    {
        /// <summary>
        /// The wire key is "rID"; handlers copy this value into their log lines and into the
        /// responses they build.
        /// </summary>
        [JsonProperty("rID")]
        public string RequestId { get; set; }

        [JsonProperty("operation")]
        public string Operation { get; set; }
        [JsonProperty("metadata")]
        public Metadata Metadata { get; set; }
    }

    /// <summary>
    /// Callback details for the response; SocketRequestsHandler reads them, the command handlers do not.
    /// </summary>
    public class Metadata
    {
        [JsonProperty("callbackUri")]
        public string CallbackUri { get; set; }

        [JsonProperty("callbackPath")]
        public string CallbackPath { get; set; }

        [JsonProperty("callbackType")]
        public string CallbackType { get; set; }
    }
}

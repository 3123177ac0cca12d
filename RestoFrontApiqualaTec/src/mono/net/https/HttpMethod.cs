/*
 * Holds two shared HttpMethodInfo instances, GET without a body and POST with one, whose Name and
 * HasBody HttpWebClient.Execute reads to set the verb and decide whether to write a body;
 * Result<T> reads a reply whose payload sits under the JSON key "result".
 */
using Newtonsoft.Json;
using ObjectDumping;
using Resto.Front.Api.qualaTec.mono.utils;
using System.Linq;

namespace Resto.Front.Api.qualaTec.mono.net.https
{
    public class HttpMethod
    {
        public static readonly HttpMethodInfo Get = new HttpMethodInfo()
        {
            HasBody = false,
            Name = "GET"
        };

        public static readonly HttpMethodInfo Post = new HttpMethodInfo()
        {
            HasBody = true,
            Name = "POST"
        };

        public HttpMethod()
        {
        }
    }

    /// <summary>
    /// Wrapper over every response from the telbetor.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Result<T>
    {
        /// <summary>
        /// Response
        /// </summary>
        [JsonProperty("result")]
        public T Response { get; set; }
    }
}

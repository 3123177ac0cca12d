/*
 * Sends a JSON request through HttpWebRequest and turns the JSON reply into the caller's type.
 * Execute sets headers, content type, verb and timeouts, writes a UTF-8 JSON body only when the
 * method info says it has one, and logs the call. It then reads the whole response as text, logs
 * it and hands it to Json.NET.
 */
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using ObjectDumping;
using Resto.Front.Api.qualaTec.mono.utils;
using System.IO;
using System.Linq;
using System.Text;

namespace Resto.Front.Api.qualaTec.mono.net.https
{
    public class HttpWebClient
    {
        private const string CONTENT_TYPE_JS = "application/json";
        
        /// <summary>
        /// Http connection timeout 
        /// </summary>
        public int ConnectTimeout { get; set; } = 10_000;

        /// <summary>
        /// Http read timeout
        /// </summary>
        public int ReadTimeout { get; set; } = 10_000;
        
        public T Execute<T>(string url, HttpMethodInfo method, object body, IDictionary<string, string> headers)
        {
            var request = (HttpWebRequest) WebRequest.Create(url);
            AddHeaders(headers, request);
            request.ContentType = CONTENT_TYPE_JS;
            request.Method = method.Name;
            request.ContinueTimeout = ConnectTimeout;
            request.ReadWriteTimeout = ReadTimeout;
            if (method.HasBody)
            {
                // A null body becomes EmptyBody, an object with no members, so a POST without data
                // still sends "{}".
                var bodyJson = JsonConvert.SerializeObject(body ?? EmptyBody);
                byte[] bytedata = Encoding.UTF8.GetBytes(bodyJson);
                using (var requestStream = request.GetRequestStream())
                {
                    requestStream.Write(bytedata, 0, bytedata.Length);
                }

                // Only header names are logged, never their values.
                DalrarelLogger.Info(method.Name + " to " + url + " with headers " + DumpHeaderNames(headers) +
                              " and body " + ObjectDumper.Dump(body));
            }
            else
            {
                DalrarelLogger.Info(method.Name + " to " + url + " with headers " + DumpHeaderNames(headers));
            }

            // GetResponse throws WebException for error status codes, so such replies never reach
            // the deserializer below.
            using (var response = (HttpWebResponse) request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null))
            {
                var content = reader.ReadToEnd();
                DalrarelLogger.Info("Response " + content);

                return JsonConvert.DeserializeObject<T>(content);
            }
        }

        /// <summary>
        /// A null dictionary is treated as empty, so no headers are added.
        /// </summary>
        private static void AddHeaders(IDictionary<string, string> headers, WebRequest request)
        {
            (headers?.AsEnumerable() ?? new KeyValuePair<string, string>[] { })
            .ToList()
            .ForEach(e => request.Headers.Add(e.Key, e.Value));
        }

        private static string DumpHeaderNames(IDictionary<string, string> headers)
        {
            // A null dictionary prints "none"; an empty one yields an empty string.
            return headers == null ? "none" : string.Join(", ", headers.Keys);
        }

        public static readonly object EmptyBody = new object();
    }
}

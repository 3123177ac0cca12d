/*
 * Sends objects to a remote service as signed, gzip-compressed JSON. The base URL, restaurant id
 * and secret key are read once from PropertyHolder when the connector is built. Each send
 * serialises the object with nulls omitted and turns it into UTF-8 bytes. It then signs those
 * uncompressed bytes with HMAC-SHA256 and adds the restoId, signature, gzip encoding and a fresh
 * Trace-Id as headers. Send compresses the body, passes it to HttpsPerformer, logs the response,
 * and logs then rethrows any failure. The two-argument and three-argument PerformSend overloads
 * both funnel into the four-argument one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec
{
    public class MonoConnector
    {
        public const string COMMON_ACTION_CONTEXT = "/callback";
        public const string COMMON_WEBHOOK_CONTEXT = "/callback/webhook";
        private readonly string monoUrl;
        private readonly string restoId;
        private readonly string secretKey;

        private readonly HttpsPerformer httpsPerformer;

        public MonoConnector(PropertyHolder propertyHolder)
        {
            monoUrl = propertyHolder.getMonoUrl();
            restoId = propertyHolder.getRestoId();
            secretKey = propertyHolder.getSecretKey();
            httpsPerformer = new HttpsPerformer();
            DalrarelLogger.Info("created monoConnector to " + monoUrl + "/callback for restaurant " + restoId);
        }

        public string GetMonoUrl()
        {
            return monoUrl;
        }

        /// <summary>
        /// hideBody is true here, so the serialised logs are never copied into the log output.
        /// </summary>
        internal void SendLogs(LogsResponse logsResponse)
        {
            PerformSend(logsResponse, "/callback/upload/logs", true);
        }

        internal void SendChangeEvent(OperationInfoI changeEvent)
        {
            PerformSend(changeEvent, "/callback/changeEvent");
        }

        /// <summary>
        /// Discards the response, so callers cannot see the status or body. Failures still
        /// propagate as exceptions.
        /// </summary>
        public void PerformSend(object obj, string urlPart)
        {
            PerformSend(obj, urlPart, false);
        }

        /// <summary>
        /// The core send path; the other send methods end here with uri set to monoUrl.
        /// </summary>
        public HttpResponseData PerformSend(object obj, string uri, string urlPart, bool hideBody)
        {
            DalrarelLogger.Info("mc.performSend: before serialization.");

            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
            };
            var objectToJSONstring = JsonConvert.SerializeObject(obj, settings);
            DalrarelLogger.Info("mc.performSend: before getBytes");
            var postBytes = StringUtils.toUTF8Array(objectToJSONstring);

            DalrarelLogger.Info("mc.performSend: before makeSignature");
            // The signature covers the JSON before compression. A receiver must gunzip the body
            // before checking it.
            var signature = MakeSignature(postBytes);

            DalrarelLogger.Info("mc.performSend: before makeHeaders");
            var headers = new Dictionary<string, string>(2);
            headers.Add("restoId", restoId);
            headers.Add("signature", signature);
            headers.Add("Content-encoding", "gzip");
            // A new id on every call: a GUID with dashes removed, 32 hex characters. It is logged
            // so a request can be matched with the other side.
            var traceId = GenerateExternalTraceId();
            DalrarelLogger.Info("Trace-Id: " + traceId);
            headers.Add("Trace-Id", traceId);
            // With hideBody false, the full JSON body is written to the log.
            var logJsonText = hideBody ? "send data to destination." : "send to destination: [" + objectToJSONstring + "]";
            DalrarelLogger.Info("performSend: " + logJsonText + " " + uri + urlPart);
            return Send(uri, urlPart, hideBody, headers, postBytes);
        }

        private string GenerateExternalTraceId()
        {
            return System.Guid.NewGuid().ToString().Replace("-", "");
        }

        public HttpResponseData PerformSend(object obj, string urlPart, bool hideBody)
        {
            return PerformSend(obj, monoUrl, urlPart, hideBody);
        }


        /// <summary>
        /// A null body is sent as null and is not compressed. On failure it logs the target and,
        /// unless hidden, the uncompressed body, then rethrows. The finally block logs status and
        /// body only when a response was obtained, so it logs nothing after an exception.
        /// </summary>
        private HttpResponseData Send(string uri, string urlPart, bool hideBody, Dictionary<string, string> headers, byte[] dataBytes)
        {
            HttpResponseData resp = null;
            try
            {
                DalrarelLogger.Info("mc.send: try send...");
                resp = httpsPerformer.perform(uri, urlPart, null, headers, dataBytes == null ? null : Compress(dataBytes));
                DalrarelLogger.Info("mc.send: send is ok!");
                return resp;
            }
            catch (Exception e)
            {
                DalrarelLogger.Warn("mc.send: Can't send data, action: " + uri + urlPart
                        + ", data is: " + (hideBody ? "<hidded content>" : dataBytes == null ? "null" : Encoding.UTF8.GetString(dataBytes))
                );
                DalrarelLogger.Error("mc.send: Web exception...", e);
                throw e;
            }
            finally
            {
                if (resp != null)
                {
                    DalrarelLogger.Info("response statusCode: " + resp.getStatusCode().ToString() + ", body: " + resp.getBody());
                }
            }
        }

        /// <summary>
        /// Disposing the GZipStream writes the gzip trailer and closes memoryStream.
        /// MemoryStream.ToArray still returns the bytes after the stream is closed, which is why it
        /// is called outside the using blocks.
        /// </summary>
        public byte[] Compress(byte[] content)
        {
            var memoryStream = new MemoryStream();
            using (var source = new MemoryStream(content))
            {
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                {
                    source.CopyTo(gZipStream);
                }
            }
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Создает подпись. base64(hmac_sha256(body, key)), где body - полное содержимое запроса, в кодировке UTF8; key - секретный токен, также в кодировке UTF8
        /// </summary>
        /// <returns>кодированная подпись закодированная Base64</returns>
        private string MakeSignature(byte[] postBytes)
        {
            // The secret key must be non-null, because HMACSHA256 rejects a null key. SHA-256
            // yields 32 bytes, which Base64 encodes as 44 characters.
            HMACSHA256 hash = new HMACSHA256(StringUtils.toUTF8Array(secretKey));
            return Convert.ToBase64String(hash.ComputeHash(postBytes));
        }
    }
}

/*
 * Sends one HTTP request and returns its status, content encoding, body text and headers as
 * HttpResponseData. perform builds the address from uri, urlPart and URL-encoded query parameters
 * via makeRequestUri, picks GET or POST by whether a body is given, writes the body, then reads
 * the whole response. A failed body write, an HTTP error status and a network failure during the
 * response each end as a SendMessageException; when the server sent an error body, that body
 * becomes the exception message. The class keeps no instance state, but each call changes
 * process-wide ServicePointManager settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.qualaTec.mono.common;
using Resto.Front.Api.qualaTec.mono.processors.logic.handlers;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec
{
    public class HttpsPerformer
    {
        private const string POST = "POST";
        private const string GET = "GET";
        private const string CONTENT_TYPE_JS = "application/json";

        /// <summary>
        /// Returns null when GetResponse yields no HttpWebResponse or HaveResponse is false, so
        /// callers must check for null as well as catch SendMessageException. urlPart is appended
        /// to uri as is, so any separating slash must already be in one of them.
        /// </summary>
        public HttpResponseData perform(string uri, string urlPart, Dictionary<string, string> queryParams, Dictionary<string, string> headers, byte[] body)
        {
            // These ServicePointManager settings are static, so each call resets them for every
            // request the process makes, not only this one; afterwards TLS 1.2 is the only enabled
            // protocol.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The limit is set on the service point for the host of uri only, allowing at most 5
            // connections to it at once.
            var servicePoint = ServicePointManager.FindServicePoint(new Uri(uri));
            servicePoint.ConnectionLimit = 5;
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(makeRequestUri(uri + urlPart, queryParams));
            DalrarelLogger.Info("hp.perform: request is created");
            httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
            // ContinueTimeout bounds the wait for a 100-Continue reply before the body is sent,
            // and ReadWriteTimeout bounds each read or write on the streams; both are 10000
            // milliseconds.
            httpWebRequest.ContinueTimeout = 10000;
            httpWebRequest.ReadWriteTimeout = 10000;

            // A null or zero-length body makes the request a GET with no content type; any other
            // body makes it a POST declared as application/json, whatever bytes it holds.
            var isEmptyBody = body == null || body.Length == 0;
            if (isEmptyBody)
            {
                httpWebRequest.Method = GET;
            }
            else
            {
                httpWebRequest.Method = POST;
                httpWebRequest.ContentType = CONTENT_TYPE_JS;
            }
            if (headers != null && headers.Count > 0)
            {
                foreach (var header in headers)
                {
                    httpWebRequest.Headers.Add(header.Key, header.Value);
                }
            }
            DalrarelLogger.Info("hp.perform: set specific params to request is successfull");
            if (!isEmptyBody)
            {
                // GetRequestStream opens the connection, so a connection error here surfaces as
                // WebException without going through the catch below, which covers only the write
                // itself.
                using (var requestStream = httpWebRequest.GetRequestStream())
                {
                    DalrarelLogger.Info("hp.perform: before write stream");

                    try
                    {
                        requestStream.Write(body, 0, body.Length);
                        requestStream.Flush();
                        DalrarelLogger.Info("hp.perform: write stream is successfull");
                    }
                    catch (Exception requestException)
                    {
                        DalrarelLogger.Error("Can't write data to receiver!", requestException);
                        // A failed write is logged and rethrown wrapped, with the original
                        // exception kept as inner exception.
                        throw new SendMessageException("Can't write data to receiver: ", requestException);
                    }
                    finally
                    {
                        if (requestStream != null)
                        {
                            requestStream.Close();
                            DalrarelLogger.Info("hp.perform: stream is closed");
                        }
                    }
                }
            }
            try
            {
                // GetResponse throws WebException for error status codes, so this block only sees
                // responses the framework treats as successful.
                using (var response = httpWebRequest.GetResponse() as HttpWebResponse)
                {
                    try
                    {
                        if (httpWebRequest.HaveResponse && response != null)
                        {
                            using (var streamReader = new StreamReader(response.GetResponseStream()))
                            {
                                DalrarelLogger.Info("hp.perform: have response.");
                                try
                                {
                                    // ReadToEnd loads the entire body into one string;
                                    // StreamReader decodes it as UTF-8 unless a byte order mark
                                    // says otherwise, and response.ContentEncoding is only passed
                                    // along, not used for decoding.
                                    return new HttpResponseData(response.StatusCode, response.ContentEncoding, streamReader.ReadToEnd(), response.Headers);
                                }
                                finally
                                {
                                    DalrarelLogger.Info("hp.perform: construct response is ok!");
                                    if (streamReader != null)
                                    {
                                        streamReader.Close();
                                    }
                                }
                            }
                        }
                        else
                        {
                            DalrarelLogger.Info("hp.perform: response is null");
                        }
                        return null;
                    }
                    finally
                    {
                        if (response != null)
                        {
                            response.Close();
                        }
                    }
                }
            }
            catch (WebException webException)
            {
                DalrarelLogger.Info("hp.perform: catch webException...");
                // A WebException carries a Response when the server answered with an error status;
                // timeouts, name-resolution and connection failures leave it null and fall through
                // to the generic wrapper below.
                if (webException.Response != null)
                {
                    using (var errorResponse = (HttpWebResponse)webException.Response)
                    {
                        try
                        {
                            using (var streamReader = new StreamReader(errorResponse.GetResponseStream()))
                            {
                                try
                                {
                                    var result = streamReader.ReadToEnd();
                                    DalrarelLogger.Error("Send message problems, code: " + errorResponse.StatusCode + ", detail: " + result);
                                    // This exception leaves the catch block directly, so its
                                    // message is the raw error body alone: a 400 reply with body
                                    // {"error":"x"} gives a SendMessageException whose Message is
                                    // exactly that JSON text.
                                    throw new SendMessageException(result);
                                }
                                finally
                                {
                                    if (streamReader != null)
                                    {
                                        streamReader.Close();
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (errorResponse != null)
                                errorResponse.Close();
                        }
                    }
                }
                // Reached only when there was no response object; the original WebException
                // becomes the inner exception.
                throw new SendMessageException("Send message problems: ", webException);
            }
        }

        private string makeRequestUri(string uri, Dictionary<string, string> queryParams)
        {
            if (queryParams != null && queryParams.Count > 0)
            {
                var requestUri = new StringBuilder();
                foreach (var queryParam in queryParams)
                {
                    // An empty builder marks the first parameter, which gets the uri and "?"
                    // before it; every later one is preceded by "&".
                    if (requestUri.Length == 0)
                    {
                        requestUri.Append(uri).Append("?");
                    }
                    else
                    {
                        requestUri.Append("&");
                    }
                    requestUri.Append(queryParam.Key).Append("=").Append(HttpUtility.UrlEncode(queryParam.Value));
                }
                return requestUri.ToString();
            }
            return uri;
        }
    }
}

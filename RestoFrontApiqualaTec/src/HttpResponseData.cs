/*
 * Holds one HTTP response: the status code, content encoding, body text and headers are set only
 * in the constructor and read back through getters. Nothing is validated, so each reference field
 * may be null as passed in.
 */
using System.Net;

namespace Resto.Front.Api.qualaTec {
 public class HttpResponseData {

    private HttpStatusCode statusCode;
    private string contentEncoding;
    private string contentData;
    private WebHeaderCollection headers;

    public HttpResponseData(HttpStatusCode statusCode, string contentEncoding, string contentData, WebHeaderCollection headers) {
        this.statusCode = statusCode;
        this.contentEncoding = contentEncoding;
        this.contentData = contentData;
        this.headers = headers;
    }

    public HttpStatusCode getStatusCode() {
        return statusCode;
    }

    public string getContentEncoding() {
        return contentEncoding;
    }

    public string getBody() {
        return contentData;
    }

    public WebHeaderCollection getHeaders() {
        return headers;
    }
  }
}

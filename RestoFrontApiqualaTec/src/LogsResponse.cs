/*
 * Response payload that carries a process string and the log bytes. Newtonsoft.Json writes its
 * private fields under their JsonProperty names, and the byte array as a base64 string.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec
{
    public class LogsResponse : OperationInfoI
    {
        [JsonProperty("zippedLogs")] private byte[] zippedLogs;
        
        [JsonProperty("process")] private string process = null;


        public LogsResponse(string process, byte[] zippedLogs)
        {
            this.process = process;
            this.zippedLogs = zippedLogs;
        }
    }
}

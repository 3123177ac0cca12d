/*
 * Record of one task's state: its name, enabled flag, last run time text and last result code.
 * Newtonsoft.Json serializes it from the private fields under the given JSON keys, and ToString
 * builds a brace-delimited text form.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec
{
    public class UpdateInfo
    {
        [JsonProperty("taskName")]private string taskName;
        [JsonProperty("enabled")]private bool isEnabled;
        [JsonProperty("lastRunTime")]private string lastRunTime;
        [JsonProperty("lastTaskResult")]private int lastTaskResult;

        public UpdateInfo(string taskName, bool isEnabled, string lastRunTime, int lastTaskResult)
        {
            this.taskName = taskName;
            this.isEnabled = isEnabled;
            this.lastRunTime = lastRunTime;
            this.lastTaskResult = lastTaskResult;
        }
        public override string ToString()
        {
            return "{taskName=" + taskName + ",isEnabled=" + isEnabled + ", lastRunTime=" + lastRunTime +
                   ", lastTaskResult=" + lastTaskResult + "}}";
        }
    }
}

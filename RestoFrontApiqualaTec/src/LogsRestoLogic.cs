namespace Resto.Front.Api.qualaTec
{
    /// <summary>
    ///     <para xml:lang="en">Logs retrieval handling logic.</para>
    ///     <para xml:lang="ru">Логика обработки запросов логов.</para>
    /// </summary>
    public class LogsRestoLogic
    {
        private readonly MonoConnector monoConnector;
        private readonly LogDataProvider logDataProvider;

        /// <summary>
        ///     <para xml:lang="en">Construct</para>
        ///     <para xml:lang="ru">Construct</para>
        /// </summary>
        /// <param name="monoConnector">conector to MONO app</param>
        /// <param name="logDataProvider">log data provider</param>
        public LogsRestoLogic(MonoConnector monoConnector, LogDataProvider logDataProvider)
        {
            this.monoConnector = monoConnector;
            this.logDataProvider = logDataProvider;
        }
        
        /// <summary>
        /// Builds the compressed log response and sends it straight to the payment app; rId is not
        /// used in building it.
        /// </summary>
        internal void PerformGetLogs(string rId, string logsData, string process)
        {
            monoConnector.SendLogs(GetLog(rId, logsData, process));
        }

        /// <summary>
        /// Wraps the compressed log data together with the process value so the payment app can
        /// match the response to its request.
        /// </summary>
        public LogsResponse GetLog(string rId, string logsData, string process)
        {
            var compressLogData = logDataProvider.getCompressLogData(logsData);
            return new LogsResponse(process, compressLogData);
        }
    }
}

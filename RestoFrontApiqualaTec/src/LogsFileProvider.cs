/*
 * Resolves the log folder once, during construction, and keeps it in a readonly field that
 * getPathToLogs hands back unchanged.
 */
using System;
using System.IO;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec
{
    /// <summary>
    /// When the settings give no log path, it falls back to the default folder under the user's
    /// roaming application data.
    /// </summary>
    public class LogsFileProvider
    {
        private const string defaultPathToLogs = "iiko/CashServer/Logs/";
        private readonly String pathToLogs;

        public LogsFileProvider(PropertyHolder propertyHolder)
        {
            // Only null selects the default; an empty or blank string from the settings is kept
            // and used as the path.
            if (propertyHolder.getPathToLogs() == null)
            {
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                Resto.Front.Api.qualaTec.mono.utils.DalrarelLogger.Info("=====>>>>> makeDefault path to logs.");
                // Path.Combine joins without normalizing, so the result keeps the constant's
                // forward slashes and ends with a trailing "/".
                pathToLogs = Path.Combine(appDataPath, defaultPathToLogs);
            }
            else
            {
                Resto.Front.Api.qualaTec.mono.utils.DalrarelLogger.Info("=====>>>>> take path to logs from properties.");
                pathToLogs = propertyHolder.getPathToLogs();
            }
            Resto.Front.Api.qualaTec.mono.utils.DalrarelLogger.Info("=====>>>>> pathToLogs: " + pathToLogs);
        }
        public String getPathToLogs()
        {
            return pathToLogs;
        }
    }
}

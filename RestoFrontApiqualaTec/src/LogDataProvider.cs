/*
 * Produces log bytes on request. With no date it gzips the tail of the live plugin log followed by
 * text from the supplied provider; with a yyyy-MM-dd date it returns that day's archive file
 * unchanged. The constructor fixes three paths under one log directory, and getCurrentLog reuses
 * the same temporary file on every call: it writes the gzip there, reads it back, then deletes it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Resto.Front.Api.qualaTec.mono.common;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec
{
    public class LogDataProvider
    {
        /// <summary>
        /// Upper bound on the log bytes copied into the gzip; only the newest part of a larger log
        /// is kept.
        /// </summary>
        private const long MAX_COPY_LENGTH = 20971520; // 20 MiB
        private const string GZIP_LOGS_PATTERN = "-plugin-Resto.Front.Api.qualaTec.zip";
        private const string LOGS_DATE_FORMAT = "yyyy-MM-dd";

        private readonly string pathToLogs;
        private readonly string logFileName;
        private readonly string supportLogFileName;
        private Supplier<string> additionalDataProvider;

        public LogDataProvider(string pathToLogs, Supplier<string> additionalDataProvider)
        {
            this.pathToLogs = pathToLogs;
            logFileName = Path.Combine(pathToLogs, "plugin-Resto.Front.Api.qualaTec.log");
            Resto.Front.Api.qualaTec.mono.utils.DalrarelLogger.Info("=====>>>>> logFileName: " + logFileName);

            supportLogFileName = Path.Combine(pathToLogs, "qualaTec.tmp");
            Resto.Front.Api.qualaTec.mono.utils.DalrarelLogger.Info("=====>>>>> supportLogFileName: " + supportLogFileName);

            this.additionalDataProvider = additionalDataProvider;
        }

        internal byte[] getCompressLogData(string logsData)
        {
            // A null or empty request means the current live log.
            if (logsData == null || string.IsNullOrEmpty(logsData))
            {
                return getCurrentLog();
            }

            // This only logs a warning; the parse that follows makes the decision.
            checkLogsDataFormat(logsData);
            if (!DateTimeConvertHelper.parse(LOGS_DATE_FORMAT, logsData).HasValue)
            {
                return new byte[0];
            }
            
            // Only a value that parsed exactly as yyyy-MM-dd reaches here, so the name is that
            // value followed by GZIP_LOGS_PATTERN inside pathToLogs. A missing file gives an empty
            // array.
            String archiveFileName = Path.Combine(pathToLogs, logsData + GZIP_LOGS_PATTERN);
            FileInfo file = new FileInfo(archiveFileName);
            if (file.Exists)
            {
                return File.ReadAllBytes(archiveFileName);
            }

            return new byte[0];
        }

        private void checkLogsDataFormat(String logsData)
        {
            DateTime? date = null;
            try
            {
                date = DateTimeConvertHelper.parse(LOGS_DATE_FORMAT, logsData);
            }
            catch (Exception e)
            {
                Resto.Front.Api.qualaTec.mono.utils.DalrarelLogger.Error("LogDataProvider.checkLogsDataFormat", e);
            }

            if (!date.HasValue)
            {
                Resto.Front.Api.qualaTec.mono.utils.DalrarelLogger.Warn("Wrong logsData format: " + logsData);
            }
        }

        private byte[] getCurrentLog()
        {
            // FileShare.ReadWrite lets the file open while the logger still holds it for writing;
            // a missing log surfaces to the caller as the FileStream exception.
            using (FileStream src = new FileStream(logFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (src.Length > MAX_COPY_LENGTH)
                {
                    // Example: for a 25 MiB log, copying starts at offset 5 MiB, so exactly the
                    // last 20971520 bytes are compressed.
                    src.Position = src.Length - MAX_COPY_LENGTH;
                }

                using (var compressedLog = new FileStream(supportLogFileName, FileMode.Create, FileAccess.ReadWrite,
                           FileShare.ReadWrite))
                {
                    // Disposing the GZipStream writes the gzip trailer and closes compressedLog,
                    // and both must happen before the file is read back below.
                    using (GZipStream zipFile = new GZipStream(compressedLog, CompressionLevel.Optimal))
                    {
                        src.CopyTo(zipFile);
                        // The orders of the local database follow the log text.
                        byte[] additionalData = Encoding.UTF8.GetBytes(additionalDataProvider.get());
                        // This goes into the same compressed stream right after CopyTo, not into a
                        // separate entry.
                        zipFile.Write(additionalData, 0, additionalData.Length);
                    }
                }
            }

            FileInfo fileInfo = new FileInfo(supportLogFileName);
            
            try
            {
                return File.ReadAllBytes(supportLogFileName);
            }
            finally
            {
                // The temporary file is removed even when reading it fails.
                if (fileInfo.Exists)
                {
                    fileInfo.Delete();
                }
            }
        }
    }
}

using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Resto.Front.Api.qualaTec.mono.net.https;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.updater
{
    /// <summary>
    /// Asks plugin-info for the latest version once each AUTO_UPDATE_INTERVAL on a background thread.
    /// When another version is offered, its zip, md5_sum and application.json are left in download/
    /// for PluginUpdater to install at the next start. The files lie beside plugin-info at
    /// "plugin-info/&lt;pluginVersion&gt;/Resto.Front.Api.qualaTec.zip" and ".../md5_sum".
    /// </summary>
    public class UpdateManager : IDisposable
    {
        private readonly HttpWebClient httpWebClient;
        private readonly PropertyHolder propertyHolder;
        private VersionInfo versionInfo;
        private Thread checkThread;
        private volatile bool disposed;
        private long interval;

        public UpdateManager(HttpWebClient httpWebClient, PropertyHolder propertyHolder)
        {
            this.httpWebClient = httpWebClient;
            this.propertyHolder = propertyHolder;
        }

        /// <summary>
        /// Setting it starts the checks on a background thread; the first one runs one interval
        /// later, and a slow download never overlaps the next one.
        /// </summary>
        public VersionInfo VersionInfo
        {
            get { return versionInfo; }
            set
            {
                versionInfo = value;
                if (checkThread == null && propertyHolder.GetAutoUpdateEnabled())
                {
                    interval = propertyHolder.GetAutoUpdateInterval();
                    checkThread = new Thread(CheckForUpdates) { Name = "plugin_updater", IsBackground = true };
                    checkThread.Start();
                }
            }
        }

        private void CheckForUpdates()
        {
            while (!disposed)
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(interval));
                if (!disposed)
                {
                    CheckForUpdate();
                }
            }
        }

        /// <summary>
        /// Any failure (service unreachable, bad answer, IO) is logged and retried at the next interval.
        /// </summary>
        private void CheckForUpdate()
        {
            try
            {
                string url = propertyHolder.getPluginInfoUrl();
                PluginVersionInfo latest = httpWebClient.Execute<Result<PluginVersionInfo>>(url, HttpMethod.Get, null, null).Response;
                if (latest?.PluginVersion == null || latest.PluginVersion == versionInfo.GetPluginVersion())
                {
                    DalrarelLogger.Info("No plugin update, offered version " + latest?.PluginVersion);
                    return;
                }
                Download(url + "/" + latest.PluginVersion + "/", latest);
            }
            catch (Exception e)
            {
                DalrarelLogger.Error("Plugin update check failed, next try in " + interval + " ms", e);
            }
        }

        private void Download(string filesUrl, PluginVersionInfo latest)
        {
            string downloadDirectory = Path.Combine(Consts.RESTO_PLACE, Consts.DOWNLOAD_DIRECTORY);

            DalrarelLogger.Info("Downloading plugin version " + latest.PluginVersion + " from " + filesUrl);
            byte[] zip;
            string md5File;
            using (var client = new System.Net.Http.HttpClient())
            {
                zip = client.GetByteArrayAsync(filesUrl + Consts.FILE_NAME).Result;
                md5File = client.GetStringAsync(filesUrl + Consts.MD5_FILE_NAME).Result;
            }

            // md5_sum holds "<hex>", optionally followed by whitespace and the file name.
            string expected = md5File.Trim().Split((char[]) null, StringSplitOptions.RemoveEmptyEntries)[0];
            string actual = Convert.ToHexString(MD5.HashData(zip)).ToLowerInvariant();
            if (!actual.Equals(expected, StringComparison.OrdinalIgnoreCase))
            {
                DalrarelLogger.Warn("MD5 of downloaded " + Consts.FILE_NAME + " is " + actual + ", expected " + expected + "; not kept");
                return;
            }

            Directory.CreateDirectory(downloadDirectory);
            File.WriteAllBytes(Path.Combine(downloadDirectory, Consts.FILE_NAME), zip);
            File.WriteAllText(Path.Combine(downloadDirectory, Consts.MD5_FILE_NAME), md5File);
            // camelCase, as in the plugin's own application.json that the updater reads.
            File.WriteAllText(Path.Combine(downloadDirectory, Consts.VERSION_INFO_FILE_NAME), JsonConvert.SerializeObject(latest,
                new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() }));
            DeleteDirectory(Path.Combine(Consts.RESTO_PLACE, Consts.OLD_UPDATE_PATH));
            DeleteDirectory(Path.Combine(Consts.RESTO_PLACE, Consts.OLD_TEMP_PATH));
            DalrarelLogger.Info("Plugin version " + latest.PluginVersion + " is ready in " + downloadDirectory);
        }

        /// <summary>
        /// Stops the checks; a check already running finishes.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
        }

        private static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }
}

/*
 * Checks the plugin's self-update on disk, from download to install. The first theory runs a local
 * HttpListener that serves plugin-info, an md5 line and a zip. It expects UpdateManager to keep
 * download/ only when the offered version differs from the running one and the zip's MD5 matches.
 * The second theory puts a zip and application.json into download/ and expects
 * PluginStarterService with PluginInstallService to copy the dll and sql files in and adopt the
 * new version. When that copy fails, it expects an exception and the old state to remain. Both
 * tests change the process-wide current directory, and tests in one xUnit collection never run in
 * parallel with each other.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using PluginUpdater.service;
using Resto.Front.Api.qualaTec;
using Resto.Front.Api.qualaTec.mono.net.https;
using Resto.Front.Api.qualaTec.updater;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>
    /// Auto-update: UpdateManager fills download/ from the service, PluginUpdater's services install
    /// it. Each test works in a folder of its own and restores the current directory.
    /// </summary>
    [Collection("plugin")]
    public class UpdateTests
    {
        /// <summary>
        /// Route of the version check; the zip is requested under this path plus the version, and
        /// any other path receives the md5 line.
        /// </summary>
        private const string InfoPath = "/ext/api/restaurant/plugin-info";

        private static string NewPluginDir(out string workDir)
        {
            // A fresh GUID-named folder per call keeps runs apart, and nesting the plugin folder
            // inside it lets workDir serve as the current directory.
            workDir = Path.Combine(Path.GetTempPath(), "update-tests-" + Guid.NewGuid().ToString("N"));
            string pluginDir = Path.Combine(workDir, PluginFixture.PluginFolder);
            Directory.CreateDirectory(pluginDir);
            return pluginDir;
        }

        /// <summary>
        /// The plugin runs version 1. Another version with a matching md5_sum is kept; the same
        /// version, or a zip whose MD5 does not match, leaves no download/ behind.
        /// </summary>
        [Theory]
        [InlineData("2", true, true)]
        [InlineData("1", true, false)]
        [InlineData("2", false, false)]
        public void UpdateManagerDownloadsAnotherVersionWithMatchingMd5(string offered, bool md5Matches, bool kept)
        {
            string previousDir = Directory.GetCurrentDirectory();
            string pluginDir = NewPluginDir(out string workDir);
            string download = Path.Combine(pluginDir, "download");
            // update/ and tmp/ exist beforehand so the assertions can show that a kept download
            // removes them and a rejected one leaves them.
            Directory.CreateDirectory(Path.Combine(pluginDir, "update"));
            Directory.CreateDirectory(Path.Combine(pluginDir, "tmp"));
            int port = PluginFixture.FreePort();
            // MONO_URL sends the manager's requests to the local listener, and the interval makes
            // checks repeat, which the wait below relies on.
            File.WriteAllLines(Path.Combine(pluginDir, "properties.txt"),
                new[] { "MONO_URL=http://127.0.0.1:" + port, "AUTO_UPDATE_INTERVAL=100" });

            byte[] zip = Encoding.UTF8.GetBytes("zip of version " + offered);
            // For a mismatch the published sum is the hash of bytes other than the zip, so the
            // check after download must fail. ToHexString yields uppercase hex, and the assertion
            // below expects the stored md5_sum to begin with exactly this text.
            string md5 = Convert.ToHexString(MD5.HashData(md5Matches ? zip : new byte[0]));
            int infoRequests = 0;
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // A background thread serves requests until Close makes GetContext throw, which ends
            // the loop.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        string path = context.Request.Url.AbsolutePath;
                        // Only the first check is offered the version; later ones, which may still run
                        // while the test ends, are offered the current one and write nothing.
                        string version = path == InfoPath && Interlocked.Increment(ref infoRequests) > 1 ? "1" : offered;
                        // The info path returns JSON with the chosen version, the versioned zip
                        // path returns the zip, and every other path gets one line of sum and file
                        // name. For offered "2", request 1 sees version 2, and request 2 and later
                        // see 1.
                        byte[] body = path == InfoPath
                            ? Encoding.UTF8.GetBytes("{\"result\":{\"pluginVersion\":\"" + version + "\",\"developVersion\":\"7\",\"apiVersion\":\"8\"}}")
                            : path == InfoPath + "/" + offered + "/Resto.Front.Api.qualaTec.zip" ? zip
                            : Encoding.UTF8.GetBytes(md5 + "  Resto.Front.Api.qualaTec.zip\n");
                        context.Response.OutputStream.Write(body);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // the listener was closed
                }
            }) { IsBackground = true }.Start();

            Directory.SetCurrentDirectory(workDir);
            // The running version is set to 1, the value every offered version is compared with.
            var updateManager = new UpdateManager(new HttpWebClient(), new PropertyHolder())
            {
                VersionInfo = new VersionInfo("1", null, null, null, null, null, null)
            };
            try
            {
                // Checks never overlap, so a second plugin-info request means the first check is over.
                PluginFixture.WaitUntil(() => Volatile.Read(ref infoRequests) >= 2);
            }
            finally
            {
                // Disposing the manager first stops further checks before the server goes away and
                // the directory is restored.
                updateManager.Dispose();
                listener.Close();
                Directory.SetCurrentDirectory(previousDir);
            }

            // A kept download comes with update/ and tmp/ removed, while a rejected one leaves no
            // download/ and both other folders as they were.
            Assert.Equal(kept, Directory.Exists(download));
            Assert.Equal(!kept, Directory.Exists(Path.Combine(pluginDir, "update")));
            Assert.Equal(!kept, Directory.Exists(Path.Combine(pluginDir, "tmp")));
            if (kept)
            {
                Assert.Equal(zip, File.ReadAllBytes(Path.Combine(download, "Resto.Front.Api.qualaTec.zip")));
                Assert.StartsWith(md5, File.ReadAllText(Path.Combine(download, "md5_sum")));
                Assert.Contains("\"pluginVersion\":\"2\"", File.ReadAllText(Path.Combine(download, "application.json")));
            }
            // Cleanup runs only after all assertions pass.
            Directory.Delete(workDir, true);
        }

        /// <summary>
        /// Version 5 is installed and download/ holds the zip of version 6 with its application.json.
        /// When the dll can't be copied (a folder stands in its place), version 5 stays recorded and
        /// download/ is kept for the next start.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PluginUpdaterInstallsTheDownloadedVersion(bool dllBlocked)
        {
            string previousDir = Directory.GetCurrentDirectory();
            string pluginDir = NewPluginDir(out string workDir);
            string download = Path.Combine(pluginDir, "download");
            // The zip's content is built outside the plugin folder, with the dll at its root and
            // an sql file under evolve/, the layout expected back in the plugin folder.
            string content = Path.Combine(workDir, "zip-content");
            Directory.CreateDirectory(Path.Combine(content, "evolve"));
            File.WriteAllText(Path.Combine(content, "Resto.Front.Api.qualaTec.dll"), "new dll");
            File.WriteAllText(Path.Combine(content, "evolve", "V2__new.sql"), "select 2;");
            if (dllBlocked)
            {
                // A directory at the dll's path makes copying the new dll fail.
                Directory.CreateDirectory(Path.Combine(pluginDir, "Resto.Front.Api.qualaTec.dll"));
            }
            else
            {
                File.WriteAllText(Path.Combine(pluginDir, "Resto.Front.Api.qualaTec.dll"), "old dll");
            }
            // The installed version is 5, and the download carries 6.
            File.WriteAllText(Path.Combine(pluginDir, "application.json"), "{\"pluginVersion\":\"5\"}");
            Directory.CreateDirectory(download);
            ZipFile.CreateFromDirectory(content, Path.Combine(download, "Resto.Front.Api.qualaTec.zip"));
            File.WriteAllText(Path.Combine(download, "application.json"),
                "{\"pluginVersion\":\"6\",\"developVersion\":\"7\",\"apiVersion\":\"8\"}");

            Directory.SetCurrentDirectory(workDir);
            try
            {
                // Record.Exception captures whatever UpdatePlugin throws so the outcome can be
                // asserted instead of failing the test; an exception is expected only when the dll
                // is blocked.
                var update = Record.Exception(() => new PluginStarterService(new PluginInstallService()).UpdatePlugin());
                Assert.Equal(dllBlocked, update != null);
            }
            finally
            {
                Directory.SetCurrentDirectory(previousDir);
            }

            // Success writes the downloaded application.json over the old one, and failure leaves
            // version 5 recorded.
            Assert.Contains("\"pluginVersion\":\"" + (dllBlocked ? 5 : 6) + "\"", File.ReadAllText(Path.Combine(pluginDir, "application.json")));
            // download/ is removed after a successful install and kept after a failed one, so the
            // next start can retry.
            Assert.Equal(dllBlocked, Directory.Exists(download));
            if (!dllBlocked)
            {
                Assert.Equal("new dll", File.ReadAllText(Path.Combine(pluginDir, "Resto.Front.Api.qualaTec.dll")));
                Assert.Equal("select 2;", File.ReadAllText(Path.Combine(pluginDir, "evolve", "V2__new.sql")));
            }
            Directory.Delete(workDir, true);
        }
    }
}

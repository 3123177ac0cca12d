/*
 * Decides whether a staged update should be installed and triggers it. UpdatePlugin looks in a
 * download folder under the install location. NeedUpdate requires both the package archive and its
 * version-info file there, then compares the integer pluginVersion from the new and installed
 * version-info files. Any difference triggers PluginInstallService.Extract.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Resto.Front.Api;

namespace PluginUpdater.service
{
    public class PluginStarterService
    {
        private readonly PluginInstallService pluginInstallService;

        public PluginStarterService(PluginInstallService pluginInstallService)
        {
            this.pluginInstallService = pluginInstallService;
        }

        public void UpdatePlugin()
        {
            string currentLocation = new DirectoryInfo(Consts.RestoPlace).FullName;
            string updateDirectory = Path.Combine(currentLocation, Consts.DownloadDirectory);

            bool needUpdate = NeedUpdate(updateDirectory);
            PluginContext.Log.Info(String.Format("needUpdate is {0}", needUpdate));
            if (needUpdate)
                pluginInstallService.Extract(updateDirectory);
            // Reached only when nothing above threw, so a failed install keeps the download folder
            // for a retry on the next start.
            if (Directory.Exists(updateDirectory))
                new DirectoryInfo(updateDirectory).Delete(true);
            PluginContext.Log.Info("Plugin update finish");
        }

        private bool NeedUpdate(string updateDirectory)
        {
            string updatePluginFile = Path.Combine(updateDirectory, Consts.FileName);
            if (!File.Exists(updatePluginFile))
            {
                PluginContext.Log.Info("File " + updatePluginFile + " is not present");
                return false;
            }

            string updateVersionInfo = Path.Combine(updateDirectory, Consts.VersionInfoFileName);
            if (!File.Exists(updateVersionInfo))
            {
                PluginContext.Log.Info("File " + updateVersionInfo + " is not present");
                return false;
            }

            int newVersion = GetVersionInfo(updateVersionInfo);
            string currentVersionInfo = Path.Combine(Consts.RestoPlace, Consts.VersionInfoFileName);
            // If the installed version-info file is absent, ReadAllText throws and the update is
            // abandoned with the download folder kept.
            int currentVersion = GetVersionInfo(currentVersionInfo);

            PluginContext.Log.Info(String.Format("Current version is {0}", currentVersion) +
                                   String.Format(" new version is {0}", newVersion));
            // This is inequality, not greater-than, so a lower package number also installs. For
            // example, installed 5 and package 4 gives true.
            return newVersion != currentVersion;
        }

        private int GetVersionInfo(string path)
        {
            PluginContext.Log.Info("Reading version info file fullname " + new FileInfo(path).FullName);
            string read = File.ReadAllText(new FileInfo(path).FullName);
            PluginContext.Log.Info("Reading file result is  " + read);
            return ParsePluginVersion(read);
        }

        private static int ParsePluginVersion(string json)
        {
            // Accepts the number quoted or bare, so both "pluginVersion": "12" and
            // "pluginVersion": 12 yield 12. The first match wins. With no match, First throws, and
            // digits too large for int make Parse throw.
            var pluginVersionRegex = new Regex(@"\s*""pluginVersion""\s*:\s*""{0,1}(\d+)""{0,1}");
            return pluginVersionRegex.Matches(json).Cast<Match>().Select(match => int.Parse(match.Groups[1].Value))
                .First();
        }
    }
}

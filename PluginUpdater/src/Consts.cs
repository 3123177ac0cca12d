/*
 * Constant file and folder names used by the updater; only RestoPlace is a path, and the others
 * are bare names.
 */
using Resto.Front.Api;

namespace PluginUpdater
{
    public class Consts
    {
        public const string DownloadDirectory = "download";
        public const string VersionInfoFileName = "application.json";
        public const string UpdaterDllFileName = "RenbeMex.dll";
        public const string UpdaterPdbFileName = "RenbeMex.pdb";
        public const string FileName = "Resto.Front.Api.qualaTec.zip";
        /// <summary>
        /// Evaluates to "Plugins/Resto.Front.Api.qualaTec/", the same value as the plugin's
        /// RESTO_PLACE; the trailing slash lets a file name be appended directly.
        /// </summary>
        public const string RestoPlace = @"Plugins/"+ "Resto.Front.Api.qualaTec" + @"/";
        public const string TempDirectoryName = "temp";
    }
}

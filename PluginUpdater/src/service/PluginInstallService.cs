/*
 * Installs a downloaded update package over the install location. Extract unzips the archive into
 * a temp folder, then CopyFiles walks that tree recursively and hands each file to CopyFile, which
 * replaces any existing target. The updater's own DLL and PDB and the version-info file are
 * skipped, and the new version-info file is copied last on its own. A failed copy is logged and
 * rethrown, so Extract stops partway and leaves the temp folder for the next run to delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Resto.Front.Api;

namespace PluginUpdater.service
{
    public class PluginInstallService
    {
        public void Extract(string updateDirectory)
        {
            PluginContext.Log.Info("Try to extract new version");
            string tempDirectory = Path.Combine(Consts.RestoPlace, Consts.TempDirectoryName);
            // Clears leftovers from an interrupted run, because ExtractToDirectory throws when a
            // file it would write already exists.
            if (Directory.Exists(tempDirectory))
            {
                PluginContext.Log.Info("Find temp directory " + tempDirectory + ", deleting it");
                new DirectoryInfo(tempDirectory).Delete(true);
            }
            
            ZipFile.ExtractToDirectory(Path.Combine(updateDirectory, Consts.FileName), tempDirectory);

            var targetDirectory = new DirectoryInfo(Consts.RestoPlace).FullName;
            string versionInfoFile = Path.Combine(targetDirectory, Consts.VersionInfoFileName);
            ISet<string> excludedFiles = getExcludedFiles(versionInfoFile, targetDirectory);
            CopyFiles(new DirectoryInfo(tempDirectory), targetDirectory, excludedFiles);

            PluginContext.Log.Info("Copy successful, try to copy application.json");
            
            // Writing the version info last means a failed copy above leaves the old version
            // recorded, so the next start sees a difference again and retries.
            CopyFile(new FileInfo(Path.Combine(updateDirectory, Consts.VersionInfoFileName)), versionInfoFile);
            
            if (Directory.Exists(tempDirectory))
            {
                PluginContext.Log.Info("Deleting temp directory " + tempDirectory);
                new DirectoryInfo(tempDirectory).Delete(true);
            }
        }

        /// <summary>
        /// Entries are full paths built from the same root that CopyFiles combines with file names,
        /// so they match only top-level target files, compared case-sensitively.
        /// </summary>
        public ISet<string> getExcludedFiles(string versionInfoFile, string targetDirectory)
        {
            string updaterDll = Path.Combine(targetDirectory, Consts.UpdaterDllFileName);
            string updaterPdb = Path.Combine(targetDirectory, Consts.UpdaterPdbFileName);
            ISet<string> excludedFiles = new HashSet<string>();
            excludedFiles.Add(versionInfoFile);
            excludedFiles.Add(updaterDll);
            excludedFiles.Add(updaterPdb);
            return excludedFiles;
        }
        
        /// <summary>
        /// The existing target is deleted first because CopyTo without an overwrite flag throws if
        /// the target exists.
        /// </summary>
        private void CopyFile(FileInfo fileInfo, string target)
        {
            try
            {
                if (File.Exists(target))
                {
                    PluginContext.Log.Info("Already exists find " + target + ", deleting it");
                    File.Delete(target);
                }

                PluginContext.Log.Info("Copy " + target);
                fileInfo.CopyTo(target);
            }
            catch (Exception e)
            {
                PluginContext.Log.Warn("Try to copy $" + fileInfo.FullName + " to $" + target + " got exception, $" +
                                       e.Message + " $"+ e.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Missing subdirectories are created before recursing. Target files that have no
        /// counterpart in the package are left in place.
        /// </summary>
        private void CopyFiles(DirectoryInfo directoryInfo, string targetDirectory, ISet<string> excludedFiles)
        {
            FileInfo[] filesInRoot = directoryInfo.GetFiles();
            foreach (FileInfo f in filesInRoot)
            {
                string targetFile = Path.Combine(targetDirectory, f.Name);
                if (excludedFiles.Contains(targetFile))
                {
                    continue;
                }
                CopyFile(f, targetFile);
            }
            DirectoryInfo[] directories = directoryInfo.GetDirectories(); 
            foreach (var dir in directories)
            {
                string target = Path.Combine(targetDirectory, dir.Name);
                if (!new DirectoryInfo(target).Exists)
                {
                    PluginContext.Log.Info("Directory " + target +" is not present - creating it");
                    Directory.CreateDirectory(target);
                }
                CopyFiles(dir, target, excludedFiles);
            }
        }
    }
}

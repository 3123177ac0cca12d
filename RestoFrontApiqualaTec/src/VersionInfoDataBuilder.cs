/*
 * Builds a VersionInfo from three sources: an embedded JSON resource for the plugin and API
 * versions, the build.timestamp property read through PluginInfoDataBuilder, and matching lines of
 * cash-server.log for the restaurant version and licence end date. Dates are re-expressed through
 * DateTimeConvertHelper inside convertWithFormats, which turns any failure into null. The partner
 * id is captured once at construction, while the log file is reread on every Build call.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec
{
    public class VersionInfoDataBuilder
    {
        /// <summary>
        /// Suffix added to the assembly's simple name to form the manifest resource name.
        /// </summary>
        private const string VERSION_INFO_PATH = ".Properties.application.json";
        
        private const string SEARCH_VERSION_TOKEN = "CashServer ver. ";
        private const string SEARCH_LICENSE_TOKEN = "FrontPaymentPlugin (";

        private const string INPUT_FORMAT_4_BUILD = "yyyyMMdd.HHmmss";

        private const string INPUT_FORMAT_4_LICENSE = "dd.MM.yyyy";

        private const string OUTPUT_FORMAT_4_LICENSE = "yyyy.MM.dd";

        private readonly string partnerId;
        private string logFileName;

        public VersionInfoDataBuilder(PropertyHolder propertyHolder, string pathToLogs)
        {
            partnerId = propertyHolder.getPartnerId();
            logFileName = Path.Combine(pathToLogs, "cash-server.log");
            Resto.Front.Api.qualaTec.mono.utils.DalrarelLogger.Info("=====>>>>> logFileName: " + logFileName);
        }

        internal VersionInfo Build()
        {
            Assembly pluginAssembly = Assembly.GetExecutingAssembly();
            PluginVersionInfo pluginVersionInfo = null;
            // GetManifestResourceStream returns null when no resource has that name, and the
            // StreamReader constructor then throws ArgumentNullException.
            using (var pluginProperties = new StreamReader(
                       pluginAssembly.GetManifestResourceStream(pluginAssembly.GetName().Name+ VERSION_INFO_PATH)))
            {
                 var content = pluginProperties.ReadToEnd();
                 pluginVersionInfo = JsonConvert.DeserializeObject<PluginVersionInfo>(content);
            }
            RestaurantInfo restaurantInfo = getRestaurantInfo();
            // The build timestamp is converted from INPUT_FORMAT_4_BUILD to Consts.TMST_FORMAT,
            // and it becomes null if it is absent or unparseable.
            return new VersionInfo(pluginVersionInfo.PluginVersion,
                convertWithFormats(INPUT_FORMAT_4_BUILD, Consts.TMST_FORMAT,
                    new PluginInfoDataBuilder().getPluginInfo().getPluginCompilationTimestamp()),
                restaurantInfo.getRestaurantVersion(), restaurantInfo.getRestaurantLicenseDateEnd(),
                partnerId, pluginVersionInfo.DevelopVersion, pluginVersionInfo.ApiVersion);
        }


        private string convertWithFormats(string formatIn, string formatOut, string timestamp)
        {
            // DateTimeConvertHelper.convert throws ArgumentException on a blank format; catching
            // everything here makes every failure return null.
            try
            {
                return DateTimeConvertHelper.convert(formatIn, formatOut, timestamp);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private RestaurantInfo getRestaurantInfo()
        {
            string restaurantVersion = null;
            string restaurantLicenseVersion = null;

            // Only a missing file or directory and access denial are caught below. Both leave
            // whatever values were already found, and other I/O errors propagate.
            try
            {
                using (Stream stream = new FileStream(logFileName, FileMode.Open, FileAccess.Read,
                           FileShare.ReadWrite))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string line;

                        while ((line = reader.ReadLine()) != null)
                        {
                            // The scan ends on the line read after both values are set. Until
                            // then, a later matching line overwrites an earlier value.
                            if (restaurantVersion != null && restaurantLicenseVersion != null)
                            {
                                break;
                            }

                            if (string.IsNullOrEmpty(line))
                            {
                                continue;
                            }

                            // A version row may hold its token anywhere, while a licence row must
                            // begin with its token. A row that matches the version token is never
                            // tested for the licence token.
                            if (line.Contains(SEARCH_VERSION_TOKEN))
                            {
                                restaurantVersion = getRestoVersion(line);
                            }
                            else if (line.StartsWith(SEARCH_LICENSE_TOKEN, StringComparison.CurrentCulture))
                            {
                                restaurantLicenseVersion = getLicenseVersion(line);
                            }
                        }
                    }
                }
            }
            catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
            {
                Resto.Front.Api.qualaTec.mono.utils.DalrarelLogger.Warn("Not found properties" + logFileName + "!");
            }
            catch (UnauthorizedAccessException)
            {
                Resto.Front.Api.qualaTec.mono.utils.DalrarelLogger.Warn("Can't get access to file: " + logFileName + "!");
            }

            // With no licence line, a fixed default date string is used. Otherwise dd.MM.yyyy is
            // rewritten as yyyy.MM.dd, or becomes null if it does not parse.
            return new RestaurantInfo(restaurantVersion,
                restaurantLicenseVersion == null ? "1970.01.01" : 
                    convertWithFormats(INPUT_FORMAT_4_LICENSE, OUTPUT_FORMAT_4_LICENSE, restaurantLicenseVersion));
        }

        /// <summary>
        /// For "... CashServer ver. 7.5.1 started" this returns "7.5.1"; a version at line end is
        /// returned whole.
        /// </summary>
        private string getRestoVersion(string row)
        {
            var version = row.Substring(row.IndexOf(SEARCH_VERSION_TOKEN) + SEARCH_VERSION_TOKEN.Length);
            int end = version.IndexOf(" ");
            return end < 0 ? version : version.Substring(0, end);
        }

        private string getLicenseVersion(string row)
        {
            // For a row ending in " dd.MM.yyyy)", this takes the text from the last space.
            // Dropping the final character removes the closing parenthesis, and Trim removes the
            // leading space, which leaves dd.MM.yyyy. The row must contain a space.
            var version =  row.Substring(row.LastIndexOf(" "));
            return version.Substring(0, version.Length - 1).Trim();
        }

        /// <summary>
        /// Pair returned by getRestaurantInfo; the licence date is already in
        /// OUTPUT_FORMAT_4_LICENSE, the default string, or null.
        /// </summary>
        private class RestaurantInfo
        {
            private readonly string restaurantVersion;
            private readonly string restaurantLicenseDateEnd;

            public RestaurantInfo(string restaurantVersion, string restaurantLicenseDateEnd)
            {
                this.restaurantVersion = restaurantVersion;
                this.restaurantLicenseDateEnd = restaurantLicenseDateEnd;
            }

            public string getRestaurantVersion()
            {
                return restaurantVersion;
            }

            public string getRestaurantLicenseDateEnd()
            {
                return restaurantLicenseDateEnd;
            }
        }
    }
}

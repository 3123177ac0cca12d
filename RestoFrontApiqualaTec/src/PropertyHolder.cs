/*
 * Supplies plugin configuration from two sources: fixed entries read by name through the
 * PropertyReader base from the properties.txt path passed to it, and a SetSettingsDto that
 * UpdateSettings replaces at runtime. The fixed-entry getters turn raw strings into typed values
 * with their own fallbacks, while the QR, bonus and keyed-setting getters read whichever
 * SetSettingsDto was stored last. The build version is read once from build.info when the object
 * is created.
 */
using ObjectDumping;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Resto.Front.Api.qualaTec.mono.common;
using Resto.Front.Api.qualaTec.mono.utils;
using Resto.Front.Api.qualaTec.mono.processors.dto;
using System.IO;

namespace Resto.Front.Api.qualaTec
{
    public class PropertyHolder : PropertyReader
    {
        /// <summary>
        /// Host name from which the default socket and HTTP addresses are built; assigned once in
        /// the constructor.
        /// </summary>
        private readonly String DEFAULT_WORK_STATION_URL;
        private readonly string clientVersion;
        /// <summary>
        /// Starts with empty settings and bonus payment types so the getters can be called before
        /// the first UpdateSettings; afterwards it is replaced whole, never merged.
        /// </summary>
        private SetSettingsDto settingsInfo;
        public PropertyHolder() : base("Plugins/Resto.Front.Api.qualaTec/properties.txt")
        {
            DEFAULT_WORK_STATION_URL = "api.payments.example";
            settingsInfo = new SetSettingsDto
            {
                Settings = ImmutableDictionary<string, string>.Empty,
                BonusPaymentTypes = ImmutableHashSet<string>.Empty
            };
            try
            {
                // The path is relative to the process's current directory. Only a missing file is
                // tolerated, leaving clientVersion null; other I/O errors, including a missing
                // directory, escape the constructor.
                clientVersion = File.ReadAllText("Plugins/Resto.Front.Api.qualaTec/build.info");
            }
            catch (FileNotFoundException)
            {
                DalrarelLogger.Warn("Not found build.info!");
            }
        }
        /// <summary>
        /// When BonusUsage is off the stored payment types are ignored and an empty set is
        /// returned, so callers need not check the flag themselves.
        /// </summary>
        public ISet<string> GetBonusPaymentTypes() => settingsInfo.BonusUsage ? settingsInfo.BonusPaymentTypes : ImmutableHashSet<string>.Empty;

        internal String getPathToLogs()
        {
            return getPropertyByName("PATH_TO_LOGS");
        }

        public String getSocketUrl()
        {
            return getPropertyByName("SOCKET_URL", "wss://" + DEFAULT_WORK_STATION_URL);
        }

        internal String getPluginInfoUrl()
        {
            // Same base address as getMonoUrl with the plugin-info path appended directly.
            return getPropertyByName("MONO_URL", "https://" + DEFAULT_WORK_STATION_URL) + "/ext/api/restaurant/plugin-info";
        }

        public String getMonoUrl()
        {
            return getPropertyByName("MONO_URL", "https://" + DEFAULT_WORK_STATION_URL);
        }

        public String getRestoId()
        {
            return getPropertyByName("RESTO_ID");
        }

        public String getSecretKey()
        {
            return getPropertyByName("SECRET_KEY");
        }

        public String getPinOfPaymentUser()
        {
            return getPropertyByName("PLUGIN_USER");
        }

        public Boolean isDisableSocketInfoMessage()
        {
            var property = getPropertyByName("DISABLE_SOCKET_INFO_MESSAGE");
            // Only the exact string "1" turns the flag on; "true" or a missing entry both give
            // false.
            return property != null && "1".Equals(property);
        }
        internal string getClientVersion()
        {
            return clientVersion;
        }

        internal string getPartnerId()
        {
            return getPropertyByName("PARTNER_ID");
        }

        public Boolean GetAutoUpdateEnabled()
        {
            try
            {
                // Boolean.Parse accepts only true or false, ignoring case and surrounding
                // whitespace; a missing or other value throws, is logged and yields true, so auto
                // update stays on unless the entry says false.
                return Boolean.Parse(getPropertyByName("AUTO_UPDATE_ENABLED"));
            }
            catch (Exception)
            {
                DalrarelLogger.Error("Try to convert AUTO_UPDATE_ENABLED is not boolean");
                return true;
            }
        }

        public Int64 GetAutoUpdateInterval()
        {
            try
            {
                // Any value Int64.Parse rejects, including a missing one, is logged and replaced
                // by 600000.
                return Int64.Parse(getPropertyByName("AUTO_UPDATE_INTERVAL"));
            }
            catch (Exception)
            {
                DalrarelLogger.Error("AUTO_UPDATE_INTERVAL is not numeric");
                return 600000L;
            }
        }

        public Boolean isOnlyOpenDB()
        {
            var property = getPropertyByName("OPEN_DB_ONLY");
            // Follows the same exact-"1" rule as isDisableSocketInfoMessage.
            return property != null && "1".Equals(property);
        }

        /// <summary>
        /// Replaces the whole settings object, so keys absent from inputSettings disappear, and
        /// passes the same object on to DiagnosticPluginHelper.
        /// </summary>
        public void UpdateSettings(SetSettingsDto inputSettings)
        {
            DalrarelLogger.Info("update dynamicProperties... " + ObjectDumper.Dump(inputSettings));
            settingsInfo = inputSettings;

            DiagnosticPluginHelper.GetInstance().SetSettings(inputSettings);
        }

        public string GetSettingByKey(string key)
        {
            // A missing key leaves result null, so callers get null rather than an exception.
            settingsInfo.Settings.TryGetValue(key, out var result);
            return result;
        }

        public bool isEnablePrintQrToPrecheck() => settingsInfo.PrintPrecheckQr;

        internal bool isEnableDeliveryPrintQrToPrecheck() => settingsInfo.PrintDeliveryPrecheckQr;

        public string getPrintQrPrecheckUrl() => settingsInfo.PrecheckQrUrl;

        public string getPrintQrPrecheckTitleMessage() => settingsInfo.MessageBeforeQr;

        public string getPrintQrPrecheckFooterMessage() => settingsInfo.MessageAfterQr;

    }
}

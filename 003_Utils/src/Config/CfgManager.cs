/*
 * Holds the program's settings as static typed properties, each stored as a string in the
 * appSetting of the same name. Every read goes Instance, Get, GetAppSetting, which locks _oSync
 * and reads the Configuration that Initialize loaded; writes take the same lock through
 * SetAppSetting or UnsetAppSetting. Values are converted on each read: Guids, invariant integers,
 * booleans, base64 bytes, IP addresses and round-trip dates. A malformed value therefore throws
 * where the property is read, not at load time. IsRequiredSetting tells the base class which keys
 * may be absent; for those, GetGuid, GetDateTime and the nullable getters give Guid.Empty,
 * DateTime.MinValue or null instead of parsing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Reflection;
using log4net;
using Utils.Config;
using Utils.Helpers;
using Utils.JSON;

namespace Common.Config
{
    /// <summary>
    /// Settings of the program, one appSetting for each static property of the same name, read from
    /// CfgManager.config beside the Utils assembly. ComputerKey, AesCryptoKey,
    /// LastServerCommunication, LastUpdateConfig and MulticastInterfaceIP are optional.
    /// </summary>
    public class CfgManager : CfgManagerBase
    {
        /// <summary>
        /// File name handed to LoadConfigFile each time Initialize runs.
        /// </summary>
        private const string ConfigFile = "CfgManager.config";

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Atributos
        /// <summary>
        /// Assigned only under _oSync, in Initialize and Deinitialize, and read only under _oSync
        /// by the three setting helpers.
        /// </summary>
        private Configuration _config;
        #endregion

        #region Propiedades
        /// <summary>
        /// Hides the base Instance so callers get the derived type. The null check and the creation
        /// share one lock, so concurrent first calls build a single CfgManager.
        /// </summary>
        public static new CfgManager Instance
        {
            get
            {
                lock (_oSync)
                {
                    // The constructor calls Initialize, which takes _oSync again on the same
                    // thread; C# locks are re-entrant, so this does not deadlock.
                    if (_instance == null) _instance = new CfgManager();
                }
                return (CfgManager)_instance;
            }
        }

        // Licence
        public static Guid LicenceKey { get { return GetGuid(nameof(LicenceKey)); } }
        /// <summary>
        /// Optional key, so an absent or empty value reads as Guid.Empty. The setter writes
        /// Guid.ToString(), which Guid.Parse reads back.
        /// </summary>
        public static Guid ComputerKey
        {
            get { return GetGuid(nameof(ComputerKey)); }
            set { Instance.SetAppSetting(nameof(ComputerKey), value.ToString()); }
        }
        /// <summary>
        /// Optional key: an absent or empty value reads as null. Assigning null removes the key
        /// instead of writing an empty string, so a cleared key and a never-set key look the same.
        /// </summary>
        public static byte[] AesCryptoKey
        {
            get
            {
                String lValue = Get(nameof(AesCryptoKey));
                // Stored as base64; a 32-byte key becomes 44 characters.
                return String.IsNullOrEmpty(lValue) ? null : CommonHelper.FromBase64(lValue);
            }
            set
            {
                if (value == null) Instance.UnsetAppSetting(nameof(AesCryptoKey));
                else Instance.SetAppSetting(nameof(AesCryptoKey), CommonHelper.ToBase64(value));
            }
        }
        // No management service gives the hardware values here: they are settings, never null.
        public static string Computer_Manufacturer { get { return Get(nameof(Computer_Manufacturer)) ?? String.Empty; } }
        public static string Computer_Model { get { return Get(nameof(Computer_Model)) ?? String.Empty; } }
        public static string Computer_IdentifyingNumber { get { return Get(nameof(Computer_IdentifyingNumber)) ?? String.Empty; } }
        public static Guid Computer_UUID { get { return GetGuid(nameof(Computer_UUID)); } }
        public static string ServerUri { get { return Get(nameof(ServerUri)); } }
        public static string ServerUri_ComputerKeyParam { get { return Get(nameof(ServerUri_ComputerKeyParam)); } }
        public static int NbDaysWithoutServerCommunication { get { return GetInt(nameof(NbDaysWithoutServerCommunication)); } }
        public static DateTime LastServerCommunication
        {
            get { return GetDateTime(nameof(LastServerCommunication)); }
            set { SetDateTime(nameof(LastServerCommunication), value); }
        }
        public static DateTime LastUpdateConfig { get { return GetDateTime(nameof(LastUpdateConfig)); } }
        /// <summary>
        /// Taken from the assembly version rather than a setting, so it never reaches Get or
        /// IsRequiredSetting.
        /// </summary>
        public static Version SoftwareVersion { get { return typeof(CfgManager).Assembly.GetName().Version; } }

        // Multicast
        public static IPAddress MulticastIpAddress { get { return IPAddress.Parse(Get(nameof(MulticastIpAddress))); } }
        public static IPAddress MulticastInterfaceIP
        {
            get
            {
                String lValue = Get(nameof(MulticastInterfaceIP));
                // An empty or missing value gives null rather than a parse error, leaving the
                // caller to pick the interface.
                return String.IsNullOrEmpty(lValue) ? null : IPAddress.Parse(lValue);
            }
        }
        public static int MulticastPort { get { return GetInt(nameof(MulticastPort)); } }
        public static int MulticastSendCount { get { return GetInt(nameof(MulticastSendCount)); } }
        public static int MulticastSendInterval { get { return GetInt(nameof(MulticastSendInterval)); } }
        public static int MulticastPingPeriod { get { return GetInt(nameof(MulticastPingPeriod)); } }
        /// <summary>
        /// Boolean.Parse accepts True or False in any case, with surrounding blanks, and throws
        /// FormatException on values such as 1 or yes.
        /// </summary>
        public static bool MulticastLoopback { get { return Boolean.Parse(Get(nameof(MulticastLoopback))); } }
        public static bool MulticastSendPing { get { return Boolean.Parse(Get(nameof(MulticastSendPing))); } }
        public static bool MulticastUseAllInterface { get { return Boolean.Parse(Get(nameof(MulticastUseAllInterface))); } }
        public static bool MulticastShowPing { get { return Boolean.Parse(Get(nameof(MulticastShowPing))); } }
        #endregion

        protected CfgManager()
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            // Loading happens in the constructor, so the first property read already finds _config
            // filled.
            Initialize();
        }

        public override void Initialize()
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            // Reloading under the lock swaps the whole Configuration at once, so no reader sees
            // one half loaded.
            lock (_oSync) { _config = LoadConfigFile(ConfigFile); }
        }

        public override void Deinitialize()
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            lock (_oSync) { _config = null; }
        }

        /// <summary>
        /// Applies the server's changes to the settings file, then keeps the server's date, which
        /// the next version check sends back.
        /// </summary>
        public void MergeAppSettings(DateTime configDateTime, List<UpdateConfig> appSettings)
        {
            // The merge and the stored date sit in one hold of the lock, so no reader sees the
            // server's settings without the date that goes with them. SetDateTime re-enters the
            // same lock through Instance.SetAppSetting.
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            lock (_oSync)
            {
                MergeAppSettings(_config, appSettings);
                SetDateTime(nameof(LastUpdateConfig), configDateTime);
            }
        }

        #region Helpers
        protected override String GetAppSetting(String settingName)
        {
            // Each of these three wrappers passes _config to the base overload of the same name,
            // under the lock.
            lock (_oSync) { return GetAppSetting(_config, settingName); }
        }

        protected override Boolean SetAppSetting(String settingName, String value)
        {
            lock (_oSync) { return SetAppSetting(_config, settingName, value); }
        }

        private Boolean UnsetAppSetting(String settingName)
        {
            lock (_oSync) { return UnsetAppSetting(_config, settingName); }
        }

        /// <summary>
        /// Optional and required keys are listed by nameof, so a renamed property stays in step
        /// with its key. Names not listed are decided by the base class.
        /// </summary>
        protected override Boolean IsRequiredSetting(String settingName)
        {
            switch (settingName)
            {
                case nameof(ComputerKey):
                case nameof(AesCryptoKey):
                case nameof(LastServerCommunication):
                case nameof(LastUpdateConfig):
                case nameof(MulticastInterfaceIP):
                    return false;
                case nameof(LicenceKey):
                case nameof(Computer_Manufacturer):
                case nameof(Computer_Model):
                case nameof(Computer_IdentifyingNumber):
                case nameof(Computer_UUID):
                case nameof(ServerUri):
                case nameof(ServerUri_ComputerKeyParam):
                case nameof(NbDaysWithoutServerCommunication):
                case nameof(MulticastIpAddress):
                case nameof(MulticastPort):
                case nameof(MulticastSendCount):
                case nameof(MulticastSendInterval):
                case nameof(MulticastPingPeriod):
                case nameof(MulticastLoopback):
                case nameof(MulticastSendPing):
                case nameof(MulticastUseAllInterface):
                case nameof(MulticastShowPing):
                    return true;
                default:
                    return base.IsRequiredSetting(settingName);
            }
        }

        private static String Get(String settingName)
        {
            // Going through Instance means the first static property read anywhere creates and
            // loads the singleton.
            return Instance.GetAppSetting(settingName);
        }

        private static Guid GetGuid(String settingName)
        {
            String lValue = Get(settingName);
            // An empty or missing value gives Guid.Empty; text that is not a Guid throws
            // FormatException.
            return String.IsNullOrEmpty(lValue) ? Guid.Empty : Guid.Parse(lValue);
        }

        private static int GetInt(String settingName)
        {
            // Invariant culture, so digit grouping or signs follow one format whatever the
            // machine's locale.
            return Int32.Parse(Get(settingName), CultureInfo.InvariantCulture);
        }

        private static DateTime GetDateTime(String settingName)
        {
            String lValue = Get(settingName);
            // RoundtripKind restores the kind written by the o format: a value ending in Z reads
            // back as Utc, one with an offset as Local, one with neither as Unspecified.
            return String.IsNullOrEmpty(lValue) ? DateTime.MinValue : DateTime.Parse(lValue, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        // Round-trip format, so the date reads back with its kind.
        private static void SetDateTime(String settingName, DateTime value)
        {
            // The o format keeps all seven fractional digits, so the value read back has the same
            // ticks as the one written.
            Instance.SetAppSetting(settingName, value.ToString("o", CultureInfo.InvariantCulture));
        }
        #endregion
    }
}

/*
 * Base for configuration managers: a subclass supplies Initialize, Deinitialize and the two
 * abstract app-setting accessors. The static ActiveLog and DebugInfo properties read through the
 * shared _instance, which is null until assigned. The protected helpers open a config file beside
 * this assembly and read, add, update or remove keys of its appSettings section, saving and
 * refreshing the section after each change. They log failures instead of throwing, and
 * MergeAppSettings applies a list of set and unset changes in order.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using log4net;
using Utils.Helpers;
using Utils.JSON;

namespace Utils.Config
{
    public abstract class CfgManagerBase
    {
        protected const string AppSetting_Section = "appSettings";
        protected const string AppSetting_ActiveLog = "ActiveLog";
        protected const string AppSetting_DebugInfo = "DebugInfo";

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Atributos
        /// <summary>
        /// Every subclass shares this one field. ActiveLog and DebugInfo dereference it, so reading
        /// either before it is set throws NullReferenceException.
        /// </summary>
        protected static CfgManagerBase _instance;
        protected static object _oSync = new object();
        #endregion

        #region Propiedades
        public static CfgManagerBase Instance { get { return _instance; } }

        public static bool ActiveLog
        {
            get
            {
                // Boolean.Parse throws on null or on text other than true or false (case ignored),
                // so ActiveLog must be present and valid.
                return Boolean.Parse(Instance.GetAppSetting(AppSetting_ActiveLog));
            }
        }

        public static bool DebugInfo
        {
            get
            {
                // Unlike ActiveLog, a null or empty value yields false instead of throwing, but a
                // non-empty value that cannot be parsed still throws FormatException.
                Boolean lReturn = false;
                String lValue = Instance.GetAppSetting(AppSetting_DebugInfo);
                if (!String.IsNullOrEmpty(lValue)) lReturn = Boolean.Parse(lValue);
                return lReturn;
            }
        }
        #endregion

        protected CfgManagerBase() { }

        public abstract void Initialize();
        public abstract void Deinitialize();

        protected abstract String GetAppSetting(String settingName);
        protected abstract Boolean SetAppSetting(String settingName, String value);

        #region Helpers
        //Carga el fichero de configuración
        //Los ficheros de configuración deben estar en la misma carpeta que el ejecutable
        protected Configuration LoadConfigFile(String configFile)
        {
            //Obtengo la ruta del ejecutable
            Assembly asm = Assembly.GetExecutingAssembly();
            // CodeBase is a file URI and LocalPath turns it into a filesystem path. The folder of
            // the Utils assembly is then joined with configFile, so the file must sit next to this
            // assembly, not in the working directory.
            string pathConfig = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(asm.CodeBase).LocalPath), configFile);
            //Cargo el mapeo del nuevo fichero en el nuevo objeto de configuración
            ExeConfigurationFileMap config = new ExeConfigurationFileMap();
            config.ExeConfigFilename = pathConfig;
            //Abro el fichero y lo devuelvo
            return ConfigurationManager.OpenMappedExeConfiguration(config, ConfigurationUserLevel.None);
        }

        //Obtener el valor de un campo del fichero de configuración
        protected String GetAppSetting(Configuration config, String settingName)
        {
            if (settingName != AppSetting_ActiveLog &&
                settingName != AppSetting_DebugInfo) Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            String lReturn = null;

            try
            {
                // For a required name the indexer is used directly, so a missing key gives null
                // and .Value throws; the catch then logs a missing property and null is returned.
                // Optional names are checked in AllKeys first, so a missing DebugInfo quietly
                // returns null.
                if (IsRequiredSetting(settingName)) lReturn = config.AppSettings.Settings[settingName].Value;
                else if (config.AppSettings.Settings.AllKeys.Contains(settingName)) lReturn = config.AppSettings.Settings[settingName].Value;
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached) Debugger.Break();

                // Each catch here first breaks into an attached debugger, then wraps the exception
                // in a new LogException unless it already is one, before logging it.
                LogException lEx = e as LogException != null ? e as LogException : new LogException(e);

                Log4NetHelper.LogError(_log, String.Format("{0} - Missing property '{1}' in Config file", MethodBase.GetCurrentMethod().Name, settingName), lEx);
            }

            return lReturn;
        }

        //Asignar el valor a un campo del fichero de configuración
        protected Boolean SetAppSetting(Configuration config, String settingName, String value)
        {
            if (settingName != AppSetting_ActiveLog &&
                settingName != AppSetting_DebugInfo) Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            try
            {
                // The key is added only when it is absent and overwritten otherwise, so Set never
                // creates a duplicate key.
                if (!config.AppSettings.Settings.AllKeys.Contains(settingName)) config.AppSettings.Settings.Add(settingName, value);
                else config.AppSettings.Settings[settingName].Value = value;

                // Modified mode writes only the changed settings to disk. RefreshSection then
                // makes ConfigurationManager reread appSettings instead of serving a cached copy.
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(AppSetting_Section);
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached) Debugger.Break();

                LogException lEx = e as LogException != null ? e as LogException : new LogException(e);
                Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, lEx);
                return false;
            }

            // Success is checked by reading the value back; a failed save or add that threw has
            // returned false above. This read-back also writes a debug log.
            return value == GetAppSetting(config, settingName);
        }

        //Eliminar el campo del fichero de configuración
        protected Boolean UnsetAppSetting(Configuration config, String settingName)
        {
            if (settingName != AppSetting_ActiveLog &&
                settingName != AppSetting_DebugInfo) Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            try
            {
                // When the key is missing nothing is saved, so unsetting an absent key leaves the
                // file untouched and still returns true.
                if (config.AppSettings.Settings.AllKeys.Contains(settingName))
                {
                    config.AppSettings.Settings.Remove(settingName);

                    config.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection(AppSetting_Section);
                }
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached) Debugger.Break();

                LogException lEx = e as LogException != null ? e as LogException : new LogException(e);
                Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, lEx);
                return false;
            }

            // Returns true when the key is absent afterwards, whether it was removed and saved now
            // or never existed; a failed save has returned false above.
            return !config.AppSettings.Settings.AllKeys.Contains(settingName);

        }

        //Determinar si un campo del fichero de configuración es obligatorio
        protected virtual Boolean IsRequiredSetting(String settingName)
        {
            // Any name not listed here counts as required unless a subclass overrides this method,
            // and each such lookup also stops an attached debugger.
            Boolean lReturn = true;

            switch (settingName)
            {
                case AppSetting_ActiveLog:
                    lReturn = true;
                    break;
                case AppSetting_DebugInfo:
                    lReturn = false;
                    break;
                default:
                    if (Debugger.IsAttached) Debugger.Break();
                    break;
            }

            return lReturn;
        }

        /// <summary>
        /// Entries are applied in list order, so a later entry for the same key wins, and every Set
        /// or Unset saves the file on its own. The results are discarded, so a failed entry is only
        /// logged and the loop goes on.
        /// </summary>
        public virtual void MergeAppSettings(Configuration config, List<UpdateConfig> appSettings)
        {
            foreach (UpdateConfig uc in appSettings)
            {
                switch (uc.Operation)
                {
                    case UpdateConfigOperation.Set:
                        SetAppSetting(config, uc.Key, uc.Value);
                        break;
                    case UpdateConfigOperation.Unset:
                        UnsetAppSetting(config, uc.Key);
                        break;
                }
            }
        }
        #endregion

    }
}

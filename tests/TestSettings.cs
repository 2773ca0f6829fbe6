using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Common.Config;
using Utils.JSON;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Writes the tests' settings through CfgManager's own merge, and reads the settings file itself.
    /// </summary>
    internal static class TestSettings
    {
        public static void Set(string key, object value)
        {
            Merge(new UpdateConfig() { Key = key, Value = value.ToString(), Operation = UpdateConfigOperation.Set });
        }

        public static void Unset(string key)
        {
            Merge(new UpdateConfig() { Key = key, Operation = UpdateConfigOperation.Unset });
        }

        private static void Merge(UpdateConfig setting)
        {
            CfgManager.Instance.MergeAppSettings(CfgManager.LastUpdateConfig, new List<UpdateConfig>() { setting });
        }

        /// <summary>
        /// The value of a key in the settings file beside Utils.dll, or null when the file lacks it.
        /// </summary>
        public static string InFile(string key)
        {
            string path = Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(CfgManager).Assembly.CodeBase).LocalPath), "CfgManager.config");
            XElement setting = XDocument.Load(path).Descendants("add").FirstOrDefault(e => (string)e.Attribute("key") == key);
            return setting == null ? null : (string)setting.Attribute("value");
        }
    }
}

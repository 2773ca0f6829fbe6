using log4net;
using Newtonsoft.Json;
using System.Reflection;
using Utils.JSON;

namespace Utils.Helpers
{
    public static class JsonHelper
    {
        #region Variables

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Methods

        public static string Serialize<T>(this T xThis) where T : PostDataBase
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            return Serialize<T>(xThis, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects, Formatting = Formatting.Indented });
        }

        public static string Serialize<T>(this T xThis, JsonSerializerSettings settings) where T : PostDataBase
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            string output = string.Empty;
            output = JsonConvert.SerializeObject(xThis, xThis.GetType(), settings);
            return output;
        }

        public static T Deserialize<T>(this string xThis) where T : PostDataBase
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            return Deserialize<T>(xThis, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects, Formatting = Formatting.Indented });
        }

        public static T Deserialize<T>(this string xThis, JsonSerializerSettings settings) where T : PostDataBase
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            return JsonConvert.DeserializeObject<T>(xThis, settings);
        }

        #endregion Methods
    }
}

/*
 * Holds a required configuration timestamp and an optional list of UpdateConfig entries, and it is
 * the base of ServerUpdateSoftwarePostData. The constructor stores both values as given. Equals
 * treats the list as an unordered collection. It checks the timestamp, then whether each list is
 * null, then the list sizes, and then counts how often each of its own entries appears in the
 * other list. Only then does it defer to ServerPostDataBase.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Utils.Helpers;

namespace Utils.JSON
{
    /// <summary>
    /// Information needed for call-back
    /// Client ==> Server
    /// </summary>
    [JsonObject(JsonObject_ServerUpdateConfigPostData, MemberSerialization = MemberSerialization.OptOut)]
    public class ServerUpdateConfigPostData : ServerPostDataBase
    {
        ////////////
        //Constant//
        ////////////
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        ////////////
        // Member //
        ////////////
        private DateTime _configDateTime;
        private List<UpdateConfig> _appSettings;

        //////////////
        // Property //
        //////////////
        [JsonProperty(JsonProperty_ConfigDateTime, Required = Required.Always)]
        public DateTime ConfigDateTime { get { return _configDateTime; } set { _configDateTime = value; } }

        /// <summary>
        /// Not required in JSON, so AppSettings can be null after deserialization; Equals handles
        /// that case.
        /// </summary>
        [JsonProperty(JsonProperty_AppSettings, Required = Required.Default)]
        public List<UpdateConfig> AppSettings { get { return _appSettings; } set { _appSettings = value; } }

        ////////////
        //  Ctor  //
        ////////////
        /// <summary>
        /// PostData to ask if configuration has been updated.
        /// </summary>
        /// <param name="configDateTime">Current configDateTime</param>
        /// <param name="appSettings">Settings to update</param>
        /// Client ==> PostData ==> Server
        /// Client <== PostData <== Server
        /// GetModificationSince ==> _Licence_ = null, _Computer_ = null
        public ServerUpdateConfigPostData(DateTime configDateTime, List<UpdateConfig> appSettings)
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            ConfigDateTime = configDateTime;

            // The caller's list reference is kept, not copied, so later changes to that list show
            // up here.
            AppSettings = appSettings;
        }


        ////////////////
        // Equals Ove //
        ////////////////
        public override bool Equals(object obj)
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            ServerUpdateConfigPostData B = obj as ServerUpdateConfigPostData;
            if (B == null) return false;
            if (ConfigDateTime != B.ConfigDateTime) return false;

            //AppSettings
            if (AppSettings != null && B.AppSettings == null) return false;
            if (AppSettings == null && B.AppSettings != null) return false;
            if (AppSettings == null && B.AppSettings == null) return base.Equals(obj);
            // From here both lists are non-null, so Count is safe to read.
            if (AppSettings.Count != B.AppSettings.Count) return false;
            foreach (UpdateConfig appSettings in AppSettings)
            {
                // Uses UpdateConfig's == operator, and order is ignored, so [x, y] equals [y, x].
                switch (B.AppSettings.Where(uc => uc == appSettings).Count())
                {
                    case 0:
                        return false;
                    case 1:
                        continue;
                    // An entry found more than once pauses an attached debugger. break leaves only
                    // the switch, so the loop carries on. For example, [x, x] against [x, x] finds
                    // x twice on each pass and still reaches the base check.
                    default:
                        if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                        break;
                }
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            return base.GetHashCode();
        }
    }
}

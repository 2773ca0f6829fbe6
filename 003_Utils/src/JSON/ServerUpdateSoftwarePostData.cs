using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using Utils.Helpers;

namespace Utils.JSON
{
    /// <summary>
    /// Information about the new version of software which must be downloaded.
    /// </summary>
    [JsonObject(JsonObject_ServerUpdateSoftwarePostData, MemberSerialization = MemberSerialization.OptOut)]
    public class ServerUpdateSoftwarePostData : ServerUpdateConfigPostData
    {
        ////////////
        //Constant//
        ////////////
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        ////////////
        // Member //
        ////////////
        private string _installerPath;

        //////////////
        // Property //
        //////////////
        [JsonProperty(JsonProperty_InstallerPath, Required = Required.Always)]
        public string InstallerPath { get { return _installerPath; } set { _installerPath = value; } }

        ////////////
        //  Ctor  //
        ////////////
        /// <summary>
        /// PostData to provide Installer-path, where to download installer.
        /// </summary>
        /// <param name="installerPath"></param>
        /// Server ==> PostData ==> Client
        /// Server <== PostData <== Client
        /// UpdateSoftware ==> _Licence_ == null, _Computer_ == null
        public ServerUpdateSoftwarePostData(string installerPath, DateTime configDateTime, List<UpdateConfig> appSettings) : base(configDateTime, appSettings)
        {
            // Config date and settings are stored by the base before the installer path.
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            // "INP" is required, so the JSON must always carry an installer path.
            InstallerPath = installerPath;
        }

        ////////////////
        // Equals Ove //
        ////////////////
        public override bool Equals(object obj)
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            // Only this subtype can be equal; a plain ServerUpdateConfigPostData is not.
            ServerUpdateSoftwarePostData B = obj as ServerUpdateSoftwarePostData;
            if (B == null) return false;

            //InstallerPath
            if (InstallerPath != B.InstallerPath)
                return false;

            // The path is compared with ordinal string ==; a null path equals only another null
            // path.
            return base.Equals(obj);
        }

        /// <summary>
        /// The installer path is not hashed; equal objects still hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            return base.GetHashCode();
        }
    }
}

/*
 * Adds a software version and a last configuration update to the licence check data of
 * ClientCheckLicencePostData, and passes the six identity arguments on to it unchanged.
 * Newtonsoft.Json requires both added properties when it reads or writes the object. Equals
 * compares SoftwareVersion, but not LastConfigUpdate, and then defers to the base comparison.
 * GetHashCode returns the base hash, so neither added property changes it.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Reflection;
using Utils.Helpers;

namespace Utils.JSON
{
    /// <summary>
    /// Data used to control version
    /// </summary>
    [JsonObject(JsonObject_ClientCheckVersionPostData, MemberSerialization = MemberSerialization.OptOut)]
    public class ClientCheckVersionPostData : ClientCheckLicencePostData
    {
        ////////////
        //Constant//
        ////////////
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        ////////////
        // Member //
        ////////////
        private Version _softwareVersion;
        private DateTime _lastConfigUpdate;


        //////////////
        // Property //
        //////////////
        [JsonProperty(JsonProperty_SoftwareVersion, Required = Required.Always)]
        public Version SoftwareVersion { get { return _softwareVersion; } set { _softwareVersion = value; } }

        /// <summary>
        /// Required.Always makes deserialization throw if this property is absent from the JSON.
        /// </summary>
        [JsonProperty(JsonProperty_LastConfigUpdate, Required = Required.Always)]
        public DateTime LastConfigUpdate { get { return _lastConfigUpdate; } set { _lastConfigUpdate = value; } }

        ////////////
        //  Ctor  //
        ////////////
        public ClientCheckVersionPostData(Guid licenceKey, string computerManufacturer, string computerModel, string computerIdentifyingNumber, Guid computerUUID, Guid computerKey, Version softwareVersion, DateTime lastConfigUpdate)
            : base(licenceKey, computerManufacturer, computerModel, computerIdentifyingNumber, computerUUID, computerKey)
        {
            // Logs the method name at debug level, as each method here does.
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            SoftwareVersion = softwareVersion;
            LastConfigUpdate = lastConfigUpdate;
        }

        ////////////////
        // Equals Ove //
        ////////////////
        public override bool Equals(object obj)
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            // The as cast yields null for null or for a different type, so those compare unequal;
            // an instance of a subclass still passes.
            ClientCheckVersionPostData B = obj as ClientCheckVersionPostData;
            if (B == null) return false;

            //SoftwareVersion
            if (SoftwareVersion != B.SoftwareVersion)
                return false;

            // The base class's Equals decides the remaining fields.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            return base.GetHashCode();
        }
    }
}

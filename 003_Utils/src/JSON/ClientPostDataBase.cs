/*
 * Abstract JSON payload base that holds a licence key and four hardware identifiers passed in by
 * the caller, plus the machine name, OS version, user domain and user name read from the running
 * process's environment at construction. Serialization is opt-in, so only the properties marked
 * JsonProperty are written and read, and each is marked Required.Always. Equality checks the
 * licence key and the four environment values before deferring to the base class.
 */
using System;
using System.Runtime;
using Newtonsoft.Json;
using log4net;
using System.Reflection;
using Utils.Helpers;
namespace Utils.JSON
{
    /// <summary>
    /// With MemberSerialization.OptIn, the private backing fields below are never serialized; only
    /// the attributed properties are.
    /// </summary>
    [JsonObject(JsonObject_ClientPostDataBase, MemberSerialization = MemberSerialization.OptIn)]
    public abstract class ClientPostDataBase:PostDataBase
    {
        private Guid mLicenceKey;
        private string mComputerManufacturer;
        private string mComputerModel;
        private string mComputerIdentifyingNumber;
        private Guid mComputerUUID;
        private string mMachineName;
        private string mOSVersion;
        private string mUserDomainName;
        private string mUserName;
        [JsonProperty(JsonProperty_LicenceKey,Required=Required.Always)]
        public Guid LicenceKey {get { return mLicenceKey;} set { mLicenceKey = value; } }

        [JsonProperty(JsonProperty_ComputerManufacturer, Required = Required.Always)]
        public string ComputerManufacturer { get { return mComputerManufacturer; } set { mComputerManufacturer = value; } }

        [JsonProperty(JsonProperty_ComputerModel, Required = Required.Always)]
        public string ComputerModel { get { return mComputerModel; } set { mComputerModel = value; } }
        
        [JsonProperty(JsonProperty_ComputerIdentifyingNumber, Required = Required.Always)]
        public string ComputerIdentifyingNumber { get { return mComputerIdentifyingNumber; } set { mComputerIdentifyingNumber = value; } }

        [JsonProperty(JsonProperty_ComputerUUID, Required = Required.Always)]
        public Guid ComputerUUID { get { return mComputerUUID; } set { mComputerUUID = value; } }

        [JsonProperty(JsonProperty_MachineName, Required = Required.Always)]
        public string MachineName { get { return mMachineName; } set { mMachineName = value; } }
        
        [JsonProperty(JsonProperty_OSVersion, Required = Required.Always)]
        public string OSVersion { get { return mOSVersion; } set { mOSVersion = value; } }

        [JsonProperty(JsonProperty_UserDomainName, Required = Required.Always)]
        public string UserDomainName { get { return mUserDomainName; } set { mUserDomainName = value; } }
        [JsonProperty(JsonProperty_UserName, Required = Required.Always)]
        public string UserName { get { return mUserName; } set { mUserName = value; } }

        public ClientPostDataBase(Guid licenceKey, string computerManufacturer, string computerModel, string computerIdentifyingNumber, Guid computerUUID):base()
        {
            
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
            
            LicenceKey = licenceKey;
            ComputerManufacturer = computerManufacturer;
            ComputerModel = computerModel;
            ComputerIdentifyingNumber = computerIdentifyingNumber;
            ComputerUUID = computerUUID;
            // These four values come from the process running the constructor, not from
            // parameters, so a caller can only change them through the property setters
            // afterwards.
            MachineName = Environment.MachineName;
            OSVersion = Environment.OSVersion.ToString();
            UserDomainName = Environment.UserDomainName;
            UserName = Environment.UserName;
        }

        public override bool Equals(object obj)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
            // The as-cast yields null both for a null argument and for any object of another type,
            // so both return false instead of throwing.
            ClientPostDataBase cpdb = obj as ClientPostDataBase;
            if (cpdb == null)
                return false;
            // ComputerManufacturer, ComputerModel, ComputerIdentifyingNumber and ComputerUUID are
            // not compared. Two instances differing only in those fields are equal whenever
            // base.Equals also agrees.
            if (LicenceKey != cpdb.LicenceKey)
                return false;
            if (MachineName != cpdb.MachineName)
                return false;
            if (OSVersion != cpdb.OSVersion)
                return false;
            if (UserDomainName != cpdb.UserDomainName)
                return false;
            if (UserName != cpdb.UserName)
                return false;
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
            // The hash uses none of the fields compared in Equals and is left entirely to the base
            // class.
            return base.GetHashCode();
        }

        /// <summary>
        /// Static readonly fields are initialized before any instance constructor runs, so the
        /// constructor can log through _log. One logger, named for ClientPostDataBase, serves every
        /// subclass.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}

/*
 * Abstract base of the JSON post data types. It holds the string constants those types use in
 * their attributes as JSON object ids and short property names, and it defines equality that
 * subclasses extend. Its Equals treats any two instances as equal, so a subclass narrows equality
 * by checking its own fields first and calling base.Equals last. The == and != operators handle
 * nulls and then defer to that virtual Equals, and JsonHelper accepts only types derived from this
 * class.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Reflection;
using Utils.Helpers;

namespace Utils.JSON
{
    /// <summary>
    /// With opt-in serialization only members tagged JsonProperty reach the JSON; this base tags
    /// none, so it adds no properties of its own.
    /// </summary>
    [JsonObject(JsonObject_PostDataBase, MemberSerialization = MemberSerialization.OptIn)]
    public abstract class PostDataBase
    {
        #region Constants

        // Level 1 classes
        public const string JsonObject_PostDataBase = "PostDataBase";
        /// <summary>
        /// Object ids used in the JsonObject attributes of the client and server classes, for
        /// example CheckLicence on ClientCheckLicencePostData.
        /// </summary>
        public const string JsonObject_ClientPostDataBase = "ClientPostDataBase";
        public const string JsonObject_ClientConnectPostData = "Connect";
        public const string JsonObject_ClientCheckLicencePostData = "CheckLicence";
        public const string JsonObject_ClientCheckVersionPostData = "CheckVersion";

        public const string JsonObject_ServerPostDataBase = "ServerPostDataBase";
        public const string JsonObject_ServerErrorPostData = "ServerErrorPostData";
        public const string JsonObject_ServerConnectPostData = "ServerConnectPostData";
        public const string JsonObject_ServerCheckLicencePostData = "ServerCheckLicencePostData";
        public const string JsonObject_ServerCheckVersionPostData = "ServerCheckVersiontPostData";
        public const string JsonObject_ServerUpdateConfigPostData = "ServerUpdateConfigPostData";
        public const string JsonObject_ServerUpdateSoftwarePostData = "ServerUpdateSoftwarePostData";
        public const string JsonObject_UpdateConfig = "UpdateConfig";

        // Level 2 classes
        public const string JsonProperty_AesKey = "AEK"; // byte[]
        /// <summary>
        /// Three-letter JSON property names, with trailing comments giving the value type each one
        /// carries. Changing a name changes the property name in serialized JSON, so JSON written
        /// under the old name no longer binds to that property.
        /// </summary>
        public const string JsonProperty_AppSettings = "STG"; // string
        public const string JsonProperty_ConfigDateTime = "CDT"; // string
        public const string JsonProperty_CheckLicenceStatus = "CLS"; // int (LicenceStatus enum)
        public const string JsonProperty_ComputerKey = "COK"; // guid
        public const string JsonProperty_ComputerManufacturer = "CMA"; // string
        public const string JsonProperty_ComputerModel = "CMO"; // string
        public const string JsonProperty_ComputerIdentifyingNumber = "CIN"; // string
        public const string JsonProperty_ComputerUUID = "CUI"; // string
        public const string JsonProperty_InstallerPath = "INP"; // string
        public const string JsonProperty_LastConfigUpdate = "LCU"; // string
        public const string JsonProperty_LicenceKey = "LIK"; // guid
        public const string JsonProperty_MachineName = "MAN"; // string
        public const string JsonProperty_OSVersion = "OSV"; // string
        public const string JsonProperty_ServerErrorCode = "SEC"; // int
        public const string JsonProperty_ServerErrorMessage = "SEM"; // string
        public const string JsonProperty_SoftwareVersion = "SOV"; // string
        public const string JsonProperty_UpdateConfig_Key = "UCK";
        public const string JsonProperty_UpdateConfig_Value = "UCV";
        public const string JsonProperty_UpdateConfig_Operation = "UCO";
        public const string JsonProperty_UpdateConfig_File = "UCF"; // byte[]

        public const string JsonProperty_UserDomainName = "UDN"; // string
        public const string JsonProperty_UserName = "USN"; // string
        

        #endregion

        #region Operators

        /// <summary>
        /// Casting to object compares references without calling this operator again, which would
        /// otherwise recurse. Two nulls are equal and a single null is not; otherwise the runtime
        /// type's Equals decides, so two ClientCheckLicencePostData with different ComputerKey
        /// values give false.
        /// </summary>
        public static bool operator ==(PostDataBase a, PostDataBase b)
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            bool result = false;

            if (((object)a == null) && ((object)b == null))
                result = true;
            else if (((object)a == null) && ((object)b != null))
                result = false;
            else if (((object)a != null) && ((object)b == null))
                result = false;
            else
                result = a.Equals(b);

            return result;
        }

        /// <summary>
        /// Follows == branch by branch with each result inverted, so a != b is always the negation
        /// of a == b.
        /// </summary>
        public static bool operator !=(PostDataBase a, PostDataBase b)
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            bool result = true;

            if (((object)a == null) && ((object)b == null))
                result = false;
            else if (((object)a == null) && ((object)b != null))
                result = true;
            else if (((object)a != null) && ((object)b == null))
                result = true;
            else
                result = !a.Equals(b);

            return result;
        }

        #endregion
        #region Variables

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Methods

        public PostDataBase()
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);
        }

        public override bool Equals(object obj)
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            // Any non-null PostDataBase of any subclass passes this check, so this level adds no
            // condition beyond the type test.
            PostDataBase pdb = obj as PostDataBase;
            if (pdb == null)
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            // Equals here holds any two post data equal, so they all share one hash.
            return 0;
        }

        #endregion
    }
}

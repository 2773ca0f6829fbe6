/*
 * Carries a licence status as a single required JSON property on top of the field-less
 * ServerPostDataBase. Equals compares the status and then defers to the base. GetHashCode ignores
 * the status.
 */
using log4net;
using Newtonsoft.Json;
using System.Reflection;
using Utils.Enums;
using Utils.Helpers;

namespace Utils.JSON
{
    /// <summary>
    /// Control licence
    /// FROM/TO Client
    /// </summary>
    [JsonObject(JsonObject_ServerCheckLicencePostData, MemberSerialization = MemberSerialization.OptOut)]
    public class ServerCheckLicencePostData : ServerPostDataBase
    {
        ////////////
        //Constant//
        ////////////
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        ////////////
        // Member //
        ////////////
        private CheckLicenceStatus _status;


        //////////////
        // Property //
        //////////////
        [JsonProperty(JsonProperty_CheckLicenceStatus, Required = Required.Always)]
        public CheckLicenceStatus Status { get { return _status; } set { _status = value; } }

        ////////////
        //  Ctor  //
        ////////////
        public ServerCheckLicencePostData(CheckLicenceStatus status)
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            // Status is a Flags value, so several states can be stored together, for example Valid
            // | AlmostExpired, which is 1 | 2 = 3.
            Status = status;
        }

        ////////////////
        // Equals Ove //
        ////////////////
        public override bool Equals(object obj)
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            ServerCheckLicencePostData B = obj as ServerCheckLicencePostData;
            // Null or foreign types return false. After that, Status must match exactly as a
            // combined value, so 3 (Valid | AlmostExpired) and 1 (Valid) are unequal.
            if (B == null) return false;

            //Status
            if (Status != B.Status)
                return false;

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            return base.GetHashCode();
        }
    }
}

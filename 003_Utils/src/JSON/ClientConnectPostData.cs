/*
 * Holds a licence key, computer identity values and a computer key. The constructor hands the
 * identity values to ClientPostDataBase and stores the key itself. Equals checks the key first and
 * lets the base class compare the rest. GetHashCode returns the base hash alone, so the key never
 * affects it.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Reflection;
using Utils.Helpers;

namespace Utils.JSON
{
    /// <summary>
    /// OptOut serializes every public member unless it is told otherwise. ComputerKey is marked
    /// Required.Default, so JSON without it still deserializes.
    /// </summary>
    [JsonObject(JsonObject_ClientConnectPostData, MemberSerialization = MemberSerialization.OptOut)]
    public class ClientConnectPostData : ClientPostDataBase
    {
        ////////////
        //Constant//
        ////////////
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        ////////////
        // Member //
        ////////////
        private Guid _computerKey;

        //////////////
        // Property //
        //////////////
        [JsonProperty(JsonProperty_ComputerKey, Required = Required.Default)]
        public Guid ComputerKey { get { return _computerKey; } set { _computerKey = value; } }

        /// <summary>
        /// Initialize a new instance of PostData
        /// </summary>
        /// <param name="licenceKey"></param>
        /// <param name="computerManufacturer"></param>
        /// <param name="computerModel"></param>
        /// <param name="computerIdentifyingNumber"></param>
        /// <param name="computerUUID"></param>
        /// <param name="computerKey"></param>
        public ClientConnectPostData(Guid licenceKey, string computerManufacturer, string computerModel, string computerIdentifyingNumber, Guid computerUUID, Guid computerKey)
            : base(licenceKey, computerManufacturer, computerModel, computerIdentifyingNumber, computerUUID)
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            ComputerKey = computerKey;
        }

        ////////////////
        // Equals Ove //
        ////////////////
        public override bool Equals(object obj)
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            // Null, or any object that is not this type or a subclass of it, gives false before
            // any field is read.
            ClientConnectPostData B = obj as ClientConnectPostData;
            if (B == null) return false;

            //ComputerKey
            if (ComputerKey != B.ComputerKey)
                return false;

            // Passing obj on lets each base level run its own type check and field comparisons.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            return base.GetHashCode();
        }
    }
}

using log4net;
using Newtonsoft.Json;
using System;
using System.Reflection;
using Utils.Helpers;

namespace Utils.JSON
{
    /// <summary>
    /// Information needed for call-back
    /// Client ==> Server
    /// </summary>
    [JsonObject(JsonObject_ServerConnectPostData, MemberSerialization = MemberSerialization.OptOut)]
    public class ServerConnectPostData : ServerPostDataBase
    {
        ////////////
        //Constant//
        ////////////
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        ////////////
        // Member //
        ////////////
        private Guid _computerKey;
        /// <summary>
        /// Key bytes are stored as given; Json.NET writes a byte[] as a base64 string.
        /// </summary>
        private byte[] _aesCryptoKey;

        //////////////
        // Property //
        //////////////
        [JsonProperty(JsonProperty_ComputerKey, Required = Required.Always)]
        public Guid ComputerKey { get { return _computerKey; } set { _computerKey = value; } }

        /// <summary>
        /// "AEK" must be present, so every connect reply carries a key.
        /// </summary>
        [JsonProperty(JsonProperty_AesKey, Required = Required.Always)]
        public byte[] AesCryptoKey { get { return _aesCryptoKey; } set { _aesCryptoKey = value; } }

        //////////////
        //  Server  //
        //////////////
        /// <summary>
        /// PostData provided for control when client send Connect request to server
        /// </summary>
        /// <param name="computerKey">Id of computer</param>
        /// <param name="aesCryptoKey">Key used for crypt data</param>
        /// Server ==> PostData ==> Client
        /// Server <== PostData <== Client
        /// Connect ==> _Licence_ = null
        public ServerConnectPostData(Guid computerKey, byte[] aesCryptoKey)
        {
            // The key array is stored as given, so later changes by the caller show here.
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            ComputerKey = computerKey;
            // Equality compares the bytes of the key through their hex text, not the array
            // reference.
            AesCryptoKey = aesCryptoKey;
        }

        ////////////////
        // Equals Ove //
        ////////////////
        public override bool Equals(object obj)
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            // Only connect replies, or subclasses, can be equal.
            ServerConnectPostData B = obj as ServerConnectPostData;
            if (B == null) return false;

            //ComputerKey
            if (ComputerKey != B.ComputerKey)
                return false;

            //AesKey
            if (CommonHelper.GetHexaString(AesCryptoKey) != CommonHelper.GetHexaString(B.AesCryptoKey))
                return false;

            return base.Equals(obj);
        }

        /// <summary>
        /// The key is not hashed, so a change to the array contents does not move the object's
        /// hash.
        /// </summary>
        public override int GetHashCode()
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            return base.GetHashCode();
        }
    }
}

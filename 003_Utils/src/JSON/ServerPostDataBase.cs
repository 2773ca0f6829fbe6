/*
 * Abstract root of the server-side post data, adding no fields of its own to PostDataBase. Its
 * constructor only logs, and Equals only adds a type check before deferring to PostDataBase.
 * GetHashCode returns the PostDataBase hash unchanged, so every server post data class shown here
 * ends up with that hash.
 */
using log4net;
using Newtonsoft.Json;
using System.Reflection;
using Utils.Helpers;

namespace Utils.JSON
{
    [JsonObject(JsonObject_ServerPostDataBase, MemberSerialization = MemberSerialization.OptOut)]
    public abstract class ServerPostDataBase : PostDataBase
    {
        ////////////
        //Constant//
        ////////////
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        //////////////
        //  Server  //
        //////////////
        /// <summary>
        /// PostData with elements common to all response send to client application.
        /// </summary>
        /// ServerPostDataBase ==> _Licence_ == null, _Computer_ == null
        public ServerPostDataBase()
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
        }

        ////////////////
        // Equals Ove //
        ////////////////
        public override bool Equals(object obj)
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            ServerPostDataBase B = obj as ServerPostDataBase;
            // Rejects null and objects outside this hierarchy before PostDataBase has its say.
            if (B == null) return false;

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);
            return base.GetHashCode();
        }
    }
}

using Newtonsoft.Json;
using System;
using Utils.Enums;
using log4net;
using Utils.Helpers;
using System.Reflection;

namespace Utils.JSON
{
    /// <summary>
    /// Error reply of the server
    /// </summary>
    [JsonObject(JsonObject_ServerErrorPostData, MemberSerialization = MemberSerialization.OptIn)]
    public class ServerErrorPostData : ServerPostDataBase
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private ServerErrorCode code;
        /// <summary>
        /// Error code
        /// </summary>
        [JsonProperty(JsonProperty_ServerErrorCode, Required = Required.Always)]
        public ServerErrorCode Code
        {
            get
            {

                return code;

            }

            set
            {

                code = value;

            }

        }

        private string message;
        /// <summary>
        /// Error message
        /// </summary>
        [JsonProperty(JsonProperty_ServerErrorMessage, Required = Required.Always)]
        public string Message
        {
            get
            {

                return message;

            }

            set
            {

                message = value;

            }

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="code">Error code</param>
        /// <param name="message">Error message</param>
        public ServerErrorPostData(ServerErrorCode code, string message)
        {
            // Logs the name of this method
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);

            this.Code = code;

            this.Message = message;
        }

        /// <summary>
        /// Tells whether another object is equal to this one
        /// </summary>
        /// <param name="obj">The other object</param>
        /// <returns>Whether they are equal</returns>
        public override bool Equals(object obj)
        {
            // Logs the name of this method
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);

            // Null or any type other than this one or a subclass yields null here.
            var dataObj = obj as ServerErrorPostData;

            if (dataObj == null)
                return false;

            if (Code != dataObj.Code)
                return false;

            // String inequality compares by value, and two null messages count as equal.
            if (Message != dataObj.Message)
                return false;

            // Code and message alone are not enough; the base data must match too.
            return base.Equals(obj);
        }

        /// <summary>
        /// Hash code of this object
        /// </summary>
        /// <returns>The hash code</returns>
        public override int GetHashCode()
        {
            // Logs the name of this method
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);

            // Only the base data feeds the hash, so two objects that Equals accepts, and which
            // therefore have matching base data, also hash alike. Code and message never change
            // the hash.
            return base.GetHashCode();

        }

    }

}

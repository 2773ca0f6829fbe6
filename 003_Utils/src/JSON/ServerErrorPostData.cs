using Newtonsoft.Json;
using System;
using Utils.Enums;
using log4net;
using Utils.Helpers;
using System.Reflection;

namespace Utils.JSON
{
    /// <summary>
    /// 服务器错误提交内容
    /// </summary>
    [JsonObject("ServerErrorPostData", MemberSerialization = MemberSerialization.OptIn)]
    public class ServerErrorPostData : ServerPostDataBase
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private ServerErrorCode code;
        /// <summary>
        /// 错误码
        /// </summary>
        [JsonProperty("SEC", Required = Required.Always)]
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
        /// 错误消息
        /// </summary>
        [JsonProperty("SEM", Required = Required.Always)]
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
        /// 构造函数
        /// </summary>
        /// <param name="code">错误码</param>
        /// <param name="message">错误消息</param>
        public ServerErrorPostData(ServerErrorCode code, string message)
        {
            //记录调用该方法的方法名
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);

            this.Code = code;

            this.Message = message;
        }

        /// <summary>
        /// 重写的判断与另一对象是否相等方法
        /// </summary>
        /// <param name="obj">另一对象</param>
        /// <returns>是否相等</returns>
        public override bool Equals(object obj)
        {
            //记录调用该方法的方法名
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
        /// 重写的获取哈希数方法
        /// </summary>
        /// <returns>哈希数</returns>
        public override int GetHashCode()
        {
            //记录调用该方法的方法名
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);

            // Only the base data feeds the hash, so two objects that Equals accepts, and which
            // therefore have matching base data, also hash alike. Code and message never change
            // the hash.
            return base.GetHashCode();

        }

    }

}

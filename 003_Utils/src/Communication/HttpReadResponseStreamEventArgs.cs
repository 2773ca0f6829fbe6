/*
 * Event arguments for the stage after the response stream has been read. They expose, through the
 * base's State, the request, the request bytes, the response, the read buffer and the response
 * bytes, and they also carry a PostData object that a handler can set.
 */
using System.Net;
using System.Reflection;
using log4net;
using Utils.Helpers;
using Utils.JSON;

namespace Utils.Communication
{
    public class HttpReadResponseStreamEventArgs : HttpWebEventArgs
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Atributos
        /// <summary>
        /// This is kept in these arguments, not in RequestState, so it stays null until a caller
        /// assigns PostData and is not seen by the other stages' arguments.
        /// </summary>
        private ServerPostDataBase _postData;
        #endregion

        #region Propiedades
        public HttpWebRequest Request
        {
            get { return State.Request; }
        }
        public byte[] RequestData
        {
            get { return State.RequestData; }
        }
        public HttpWebResponse Response
        {
            get { return State.Response; }
        }
        public byte[] BufferResponse
        {
            get { return State.BufferResponse; }
        }
        public byte[] ResponseData
        {
            get { return State.ResponseData; }
        }
        public ServerPostDataBase PostData
        {
            get { return _postData; }
            set { _postData = value; }
        }
        #endregion

        #region Constructores
        public HttpReadResponseStreamEventArgs(RequestState state)
            : base(state)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
        }
        #endregion
    }
}

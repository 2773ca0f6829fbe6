/*
 * Event arguments for the stage while the response stream is being read. They pass the
 * RequestState to the base class and expose, through the base's State, its request, request bytes,
 * response and ResponseData.
 */
using System.Net;
using System.Reflection;
using log4net;
using Utils.Helpers;

namespace Utils.Communication
{
    public class HttpReadingResponseStreamEventArgs : HttpWebEventArgs
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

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
        /// <summary>
        /// Unlike the arguments for the finished read, these do not expose BufferResponse.
        /// </summary>
        public byte[] ResponseData
        {
            get { return State.ResponseData; }
        }
        #endregion

        #region Constructores
        public HttpReadingResponseStreamEventArgs(RequestState state)
            : base(state)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
        }
        #endregion
    }
}

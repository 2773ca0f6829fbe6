/*
 * Event arguments for the stage after the HTTP response has been obtained. The RequestState is
 * passed to the base class, and read-only properties surface its request, the request body bytes
 * and the HttpWebResponse through the base's State.
 */
using System.Net;
using System.Reflection;
using log4net;
using Utils.Helpers;

namespace Utils.Communication
{
    public class HttpGotResponseEventArgs : HttpWebEventArgs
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
        #endregion

        #region Constructores
        public HttpGotResponseEventArgs(RequestState state) : base(state)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
        }
        #endregion
    }
}

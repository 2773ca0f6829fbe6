/*
 * Event arguments for the stage where an HTTP response is being obtained. The RequestState goes to
 * the base class, and Request exposes the HttpWebRequest held in the base's State.
 */
using System.Net;
using System.Reflection;
using log4net;
using Utils.Helpers;

namespace Utils.Communication
{
    public class HttpGettingResponseEventArgs : HttpWebEventArgs
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Propiedades
        public HttpWebRequest Request
        {
            get { return State.Request; }
        }
        #endregion

        #region Constructores
        public HttpGettingResponseEventArgs(RequestState state) : base(state)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
        }
        #endregion
    }
}

/*
 * Event arguments for the stage where an HTTP request's stream is being obtained. The constructor
 * hands the RequestState to the base class, and Request reads the HttpWebRequest back from the
 * base's State.
 */
using System.Net;
using System.Reflection;
using log4net;
using Utils.Helpers;

namespace Utils.Communication
{
    public class HttpGettingRequestStreamEventArgs : HttpWebEventArgs
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Propiedades
        public HttpWebRequest Request
        {
            get { return State.Request; }
        }
        #endregion

        #region Constructores
        public HttpGettingRequestStreamEventArgs(RequestState state) : base(state)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
        }
        #endregion
    }
}

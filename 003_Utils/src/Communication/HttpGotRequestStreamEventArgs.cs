/*
 * Event arguments for the stage after the request stream has been obtained. They pass the
 * RequestState to the base class and expose, read-only through the base's State, its
 * HttpWebRequest and the request body bytes.
 */
using System.Net;
using System.Reflection;
using log4net;
using Utils.Helpers;

namespace Utils.Communication
{
    public class HttpGotRequestStreamEventArgs : HttpWebEventArgs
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
        #endregion

        #region Constructores
        public HttpGotRequestStreamEventArgs(RequestState state) : base(state)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
        }
        #endregion
    }
}

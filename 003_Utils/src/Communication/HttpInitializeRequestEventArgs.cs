/*
 * Event arguments for the request initialization stage. They add no properties of their own; they
 * only pass the RequestState to the base class and send the constructor's name to
 * Log4NetHelper.LogDebug.
 */
using System.Reflection;
using log4net;
using Utils.Helpers;

namespace Utils.Communication
{
    public class HttpInitializeRequestEventArgs : HttpWebEventArgs
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Propiedades
        #endregion

        #region Constructores
        public HttpInitializeRequestEventArgs(RequestState state) : base(state)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
        }
        #endregion
    }
}

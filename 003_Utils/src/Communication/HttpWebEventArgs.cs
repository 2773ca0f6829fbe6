/*
 * Base for the client's stage events: it holds the shared RequestState, visible only to
 * subclasses, and exposes its Exception so handlers can check any stage for failure.
 */
using log4net;
using System.Reflection;

namespace Utils.Communication
{
  public abstract class HttpWebEventArgs
  {
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    protected RequestState State { get; private set; }

    public LogException Exception
    {
      get
      {
        return State.Exception;
      }
    }

    public HttpWebEventArgs(RequestState state)
    {
      Helpers.Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      State = state;
    }
  }
}

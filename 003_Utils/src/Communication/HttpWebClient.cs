/*
 * Sends one HTTP request asynchronously and reports each stage through HttpWebEvent. Set Url,
 * ContentType, Method and, for POST, PostData before calling SendRequestAsync, which builds a
 * fresh RequestState that every later step and event shares. GET goes straight to the response;
 * POST first writes PostData to the request stream, then asks for the response. The response body
 * is then read in chunks, which are appended to ResponseData until the stream ends. A failure at
 * any step is logged and stored in RequestState.Exception, and that step's event is still raised,
 * so handlers must check Exception rather than wait for a separate error event.
 */
using log4net;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;

namespace Utils.Communication
{
  public class HttpWebClient : IDisposable
  {
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Raised once per stage, each time with a stage-specific args type; handlers run synchronously
    /// on the thread that reached that stage, which for the callbacks is the one completing the
    /// asynchronous operation.
    /// </summary>
    public event HttpWebEventHandler HttpWebEvent;

    /// <summary>
    /// Replaced by each SendRequestAsync call, so Abort and Dispose reach only the most recent
    /// request.
    /// </summary>
    private RequestState _requestState;

    private string _url;
    public string Url
    {
      get { return _url; }
      set { _url = value; }
    }

    private HttpWebContentType _contentType;
    public HttpWebContentType ContentType
    {
      get { return _contentType; }
      set { _contentType = value; }
    }

    private HttpWebMethod _method;
    public HttpWebMethod Method
    {
      get { return _method; }
      set { _method = value; }
    }

    private byte[] _postData;
    public byte[] PostData
    {
      get { return _postData; }
      set { _postData = value; }
    }

    public HttpWebClient()
    {
      Helpers.Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
    }

    private void RaiseHttpWebEvent(HttpWebEventArgs e)
    {
      if (HttpWebEvent != null) HttpWebEvent(this, e);
    }

    public void SendRequestAsync()
    {
      Helpers.Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      _requestState = new RequestState();

      try
      {
        _requestState.Request = HttpWebRequest.CreateHttp(Url);
        // ContentType and Method are sent as the strings that EnumHelper.StringValue maps their
        // enum values to.
        _requestState.Request.ContentType = Helpers.EnumHelper.StringValue(ContentType);
        _requestState.Request.Method = Helpers.EnumHelper.StringValue(Method);

        // Only GET and POST start network activity; Unknow and the other methods leave the request
        // unsent, and the initialize event is then raised with no exception.
        switch (Method)
        {
          case HttpWebMethod.Unknow:
            if (System.Diagnostics.Debugger.IsAttached)
              System.Diagnostics.Debugger.Break();
            break;
          case HttpWebMethod.GET:
            // GetResponseAsync raises its getting-response event before returning, so handlers see
            // that event before this method's initialize event.
            GetResponseAsync();
            break;
          case HttpWebMethod.HEAD:
            break;
          case HttpWebMethod.POST:
            GetRequestStreamAsync();
            break;
          case HttpWebMethod.PUT:
            break;
          case HttpWebMethod.DELETE:
            break;
          case HttpWebMethod.TRACE:
            break;
          case HttpWebMethod.OPTIONS:
            break;
        }
      }
      catch (Exception e)
      {
        if (System.Diagnostics.Debugger.IsAttached)
          System.Diagnostics.Debugger.Break();

        // Wrapping keeps RequestState.Exception typed as LogException, and an exception that
        // already is one is stored as is rather than wrapped twice.
        LogException logException = e is LogException ? e as LogException : new LogException(e);
        Helpers.Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, logException);
        _requestState.Exception = logException;
      }

      // in case of success or exception
      RaiseHttpWebEvent(new HttpInitializeRequestEventArgs(_requestState));
    }

    // Asynchronous Pattern @ MSDN
    // http://msdn.microsoft.com/en-us/library/86wf6409%28v=VS.110%29.aspx
    private void GetRequestStreamAsync()
    {
      Helpers.Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      try
      {
        // BeginGetRequestStream only starts the call, so the getting-request-stream event below is
        // raised right away, while RequestStreamCallback handles the stream when it arrives.
        _requestState.Request.BeginGetRequestStream(new AsyncCallback(RequestStreamCallback), _requestState);
      }
      catch (Exception e)
      {
        if (System.Diagnostics.Debugger.IsAttached)
          System.Diagnostics.Debugger.Break();

        LogException logException = e is LogException ? e as LogException : new LogException(e);
        Helpers.Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, logException);
        _requestState.Exception = logException;
      }

      // in case of success or exception
      RaiseHttpWebEvent(new HttpGettingRequestStreamEventArgs(_requestState));
    }

    // Asynchronous Pattern @ MSDN
    // http://msdn.microsoft.com/en-us/library/86wf6409%28v=VS.110%29.aspx
    private void GetResponseAsync()
    {
      Helpers.Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      try
      {
        // BeginGetResponse only starts the call; ResponseCallback takes the result, and the event
        // below is raised without waiting for it.
        _requestState.Request.BeginGetResponse(new AsyncCallback(ResponseCallback), _requestState);
      }
      catch (Exception e)
      {
        if (System.Diagnostics.Debugger.IsAttached)
          System.Diagnostics.Debugger.Break();

        LogException logException = e is LogException ? e as LogException : new LogException(e);
        Helpers.Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, logException);
        _requestState.Exception = logException;
      }

      // in case of success or exception
      RaiseHttpWebEvent(new HttpGettingResponseEventArgs(_requestState));
    }

    /// <summary>
    /// Does nothing before the first SendRequestAsync or after Dispose, because neither leaves a
    /// request to abort.
    /// </summary>
    public void Abort()
    {
      if (_requestState != null)
      {
        if (_requestState.Request != null)
          _requestState.Request.Abort();
      }
    }

    private void RequestStreamCallback(IAsyncResult asyncResult)
    {
      Helpers.Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      try
      {
        using (Stream stream = _requestState.Request.EndGetRequestStream(asyncResult))
        {
          // PostData is handed over by reference; a null PostData makes Length throw, which lands
          // in the catch, and no response is then requested.
          _requestState.RequestData = PostData;
          stream.Write(_requestState.RequestData, 0, _requestState.RequestData.Length);
          stream.Close();
        }
        
        // The response is requested only after the whole body is written, and its getting-response
        // event comes before this method's got-request-stream event.
        GetResponseAsync();
      }
      catch (Exception e)
      {
        if (System.Diagnostics.Debugger.IsAttached)
          System.Diagnostics.Debugger.Break();

        LogException logException = e is LogException ? e as LogException : new LogException(e);
        Helpers.Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, logException);
        _requestState.Exception = logException;
      }

      RaiseHttpWebEvent(new HttpGotRequestStreamEventArgs(_requestState));
    }

    private void ResponseCallback(IAsyncResult asyncResult)
    {
      Helpers.Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      try
      {
        _requestState.Response = _requestState.Request.EndGetResponse(asyncResult) as HttpWebResponse;
        // ContentLength is -1 when the server sends no length, as with chunked bodies: such a
        // response is read to its end. An empty body is closed and recorded as an exception.
        if (_requestState.Response.ContentLength != 0)
        {
          _requestState.StreamResponse = _requestState.Response.GetResponseStream();
          // Each read asks for up to BUFFER_SIZE bytes, so BufferResponse must be at least that long
          // or BeginRead throws.
          _requestState.StreamResponse.BeginRead(_requestState.BufferResponse, 0, RequestState.BUFFER_SIZE, new AsyncCallback(ReadCallBack), _requestState);
        }
        else
        {
          // No read is started here, so no read event follows; the got-response event below
          // carries the exception.
          _requestState.Response.Close();
          _requestState.Exception = new LogException(new SerializationException("PostData should have a value"));
        }
      }
      catch (Exception e)
      {
        if (System.Diagnostics.Debugger.IsAttached)
          System.Diagnostics.Debugger.Break();

        LogException logException = e is LogException ? e as LogException : new LogException(e);
        Helpers.Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, logException);
        _requestState.Exception = logException;
      }

      // Raised on success, on an empty body and on failure alike.
      RaiseHttpWebEvent(new HttpGotResponseEventArgs(_requestState));
    }

    private void ReadCallBack(IAsyncResult asyncResult)
    {
      Helpers.Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      // Stays -1 when EndRead throws, which the catch uses to choose the still-reading event over
      // the finished one.
      int read = -1;

      try
      {
        read = _requestState.StreamResponse.EndRead(asyncResult);
        if (read > 0)
        {
          // Grows ResponseData by copying into a new array: with 10 bytes held and read = 4, a
          // 14-byte array gets the old 10 bytes at offset 0 and the 4 new ones at offset 10.
          // ResponseData must already be non-null before the first read.
          byte[] ResponseData = new byte[_requestState.ResponseData.Length + read];
          Buffer.BlockCopy(_requestState.ResponseData, 0, ResponseData, 0, _requestState.ResponseData.Length);
          Buffer.BlockCopy(_requestState.BufferResponse, 0, ResponseData, _requestState.ResponseData.Length, read);
          _requestState.ResponseData = ResponseData;

          // The next read starts before the reading event is raised, so this callback keeps
          // chaining until EndRead returns 0.
          _requestState.StreamResponse.BeginRead(_requestState.BufferResponse, 0, RequestState.BUFFER_SIZE, new AsyncCallback(ReadCallBack), _requestState);

          RaiseHttpWebEvent(new HttpReadingResponseStreamEventArgs(_requestState));
        }
        else
        {
          // A zero-byte read marks the end of the body; the stream and response are closed before
          // the finished event is raised.
          _requestState.StreamResponse.Close();
          _requestState.Response.Close();

          RaiseHttpWebEvent(new HttpReadResponseStreamEventArgs(_requestState));
        }
      }
      catch (Exception e)
      {
        if (System.Diagnostics.Debugger.IsAttached)
          System.Diagnostics.Debugger.Break();

        LogException logException = e is LogException ? e as LogException : new LogException(e);
        Helpers.Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, logException);
        _requestState.Exception = logException;

        // read is 0 here only when closing failed after the end was reached; every other failure
        // raises the still-reading event.
        if (read == 0)
          RaiseHttpWebEvent(new HttpReadResponseStreamEventArgs(_requestState));
        else
          RaiseHttpWebEvent(new HttpReadingResponseStreamEventArgs(_requestState));
      }
    }

    /// <summary>
    /// The request is only dropped, not aborted, while the response and its stream are disposed;
    /// clearing the state makes a later Abort do nothing.
    /// </summary>
    public void Dispose()
    {
      Helpers.Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      if (_requestState != null)
      {
        if (_requestState.Request != null)
        {
          _requestState.Request = null;
        }
        if (_requestState.Response != null)
        {
          _requestState.Response.Dispose();
          _requestState.Response = null;
        }
        if (_requestState.StreamResponse != null)
        {
          _requestState.StreamResponse.Dispose();
          _requestState.StreamResponse = null;
        }
        _requestState = null;
      }
    }
  }
}

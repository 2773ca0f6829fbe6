/*
 * Joins a configured multicast group on a shared, reusable port and sends and receives datagrams
 * over one UdpClient. Initialize binds the client, joins the group and starts the first
 * asynchronous receive; each receive callback raises OnReceiveEvent and then starts the next
 * receive in a finally block. The Send overloads encode a payload once and hand MulticastSendCount
 * copies to SendAsync. SendAsync sends them at once or, when a send interval is configured, queues
 * them for a timer that releases one per tick. Sent and received datagrams are remembered in two
 * lists that are cleared every 18 seconds, so repeated copies are logged only once.
 */
namespace Communication.UDP
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;
  using System.Net.Sockets;
  using System.Threading;
  using System.Reflection;

  using Utils;
  using Utils.Helpers;

  using log4net;

  using Common.Config;

  using Communication.UDP.Protocol;
  using Communication.UDP.States;

  public class UdpMulticast : IDisposable
  {
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Raised from the send callback once per copy sent, with the datagram and the byte count
    /// returned by EndSend, on the thread that completes the send.
    /// </summary>
    internal event OnSentEventHandler OnSentEvent;

    /// <summary>
    /// Raised for every datagram received, before the duplicate check, so all repeated copies reach
    /// subscribers.
    /// </summary>
    internal event OnReceiveEventHandler OnReceiveEvent;

    /// <summary>
    /// Interface address used to join the group; null means the group was joined on the default
    /// interface, and the sent log then shows "default".
    /// </summary>
    internal IPAddress LocalAddress { get; private set; }

    protected UdpClient UdpMulticastClient { get; private set; }

    /// <summary>
    /// Read from CfgManager on every access rather than cached, so these properties return whatever
    /// CfgManager holds at the time.
    /// </summary>
    protected IPAddress IpMulticast { get { Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name); return CfgManager.MulticastIpAddress; } }

    protected int MulticastPort { get { Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name); return CfgManager.MulticastPort; } }

    protected int MulticastSendCount { get { Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name); return CfgManager.MulticastSendCount; } }

    /// <summary>
    /// Built on first access and cached in _bindEp, so the port it holds is the one configured when
    /// the socket was bound.
    /// </summary>
    protected IPEndPoint BindEp { get { Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name); if (_bindEp == null) _bindEp = new IPEndPoint(IPAddress.Any, MulticastPort); return _bindEp; } }

    protected IPEndPoint _bindEp = null;

    /// <summary>
    /// Guards only the creation and disposal of _sendTimer; the queue is locked on its own
    /// instance.
    /// </summary>
    private object oSync = new Object();

    private Timer _sendTimer = null;

    /// <summary>
    /// Holds sends that wait for the timer when MulticastSendInterval is non-zero; SendAsync and
    /// OnSendTimer both lock on it.
    /// </summary>
    private Queue<StateSend> _sendQueue = new Queue<StateSend>();

    private Timer _flushDatagramTimer = null;

    /// <summary>
    /// Distinct datagrams already logged as sent, compared byte by byte and emptied by the flush
    /// timer.
    /// </summary>
    private List<byte[]> _sentDatagram = new List<byte[]>();

    /// <summary>
    /// Distinct datagrams already logged as received, compared byte by byte and emptied by the
    /// flush timer.
    /// </summary>
    private List<byte[]> _recvDatagram = new List<byte[]>();

    internal UdpMulticast()
    {
      Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      this.Initialize(CfgManager.MulticastInterfaceIP);
    }

    internal UdpMulticast(IPAddress localAddress)
    {
      Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      this.Initialize(localAddress);
    }

    private void Initialize(IPAddress localAddress)
    {
      try
      {
        this.UdpMulticastClient = new UdpClient();
        this.UdpMulticastClient.MulticastLoopback = CfgManager.MulticastLoopback;
        // Address reuse must be set before Bind so that several sockets, in this process or
        // another, can bind the same multicast port.
        this.UdpMulticastClient.ExclusiveAddressUse = false;
        this.UdpMulticastClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        // Binds to all local addresses on the multicast port, so datagrams sent to the group on
        // that port arrive on this socket.
        this.UdpMulticastClient.Client.Bind(BindEp);

        this.LocalAddress = localAddress;
        // With a null address the system picks the interface for the join; otherwise the group is
        // joined on the given local interface.
        if (this.LocalAddress == null)
          this.UdpMulticastClient.JoinMulticastGroup(IpMulticast);
        else
          this.UdpMulticastClient.JoinMulticastGroup(IpMulticast, this.LocalAddress);

        // Starts the receive loop, which OnReceiveCallback keeps going.
        this.ReceiveAsync(new IPEndPoint(IPAddress.Any, MulticastPort));
      }
      catch (Exception ex)
      {
        // Failures are logged and swallowed, so the constructor returns even when binding or
        // joining failed, and the object may then have no working receive.
        if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();

        LogException le = (ex is LogException) ? ex as LogException : new LogException(ex);

        Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, le);
      }

      // Created outside the try, so it runs even after a failed setup; it first fires after 18
      // seconds and then every 18 seconds.
      _flushDatagramTimer = new Timer(OnFlushDatagramTimer, null, 18000, 18000);
    }

    internal void Send(PayloadMessage payload)
    {
      Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      IPEndPoint endPoint = new IPEndPoint(IpMulticast, MulticastPort);
      byte[] buffer = payload.Encode(null);

      // Counts down from MulticastSendCount, so it sends that many times: with 3, i takes 2, 1 and
      // 0. A count of zero or less sends nothing, and all copies share one encoded buffer.
      for (int i = MulticastSendCount; --i >= 0; )
        this.SendAsync(new StateSend(UdpMulticastClient, buffer, endPoint));
    }

    internal void Send(PayloadMessage payload, IPEndPoint endPoint)
    {
      Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      byte[] buffer = payload.Encode(null);

      for (int i = MulticastSendCount; --i >= 0; )
        this.SendAsync(new StateSend(UdpMulticastClient, buffer, endPoint));
    }

    /// <summary>
    /// The StateSend carries the host name and port instead of an endpoint, so SendAsync picks the
    /// host-name overload of BeginSend.
    /// </summary>
    internal void Send(PayloadMessage payload, string hostname, int port)
    {
      Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      byte[] buffer = payload.Encode(null);

      for (int i = MulticastSendCount; --i >= 0; )
        this.SendAsync(new StateSend(UdpMulticastClient, buffer, hostname, port));
    }

    /// <summary>
    /// Acks are repeated MulticastSendCount times, the same as messages.
    /// </summary>
    internal void Send(PayloadAck payload, IPEndPoint endPoint)
    {
      Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      byte[] buffer = payload.Encode(null);

      for (int i = MulticastSendCount; --i >= 0; )
        this.SendAsync(new StateSend(UdpMulticastClient, buffer, endPoint));
    }

    internal void Send(PayloadPing payload)
    {
      // When ping sending is disabled in configuration, the call does nothing, not even the debug
      // log.
      if (CfgManager.MulticastSendPing)
      {
        Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

        IPEndPoint endPoint = new IPEndPoint(IpMulticast, MulticastPort);
        byte[] buffer = payload.Encode(null);

        for (int i = MulticastSendCount; --i >= 0; )
          this.SendAsync(new StateSend(UdpMulticastClient, buffer, endPoint));
      }
    }

    #region _Private_

    protected void ReceiveAsync(IPEndPoint remoteEp)
    {
      Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      try
      {
        // The state carries the client and an endpoint that EndReceive overwrites with the
        // sender's address.
        StateReceive state = new StateReceive(this.UdpMulticastClient, remoteEp);
        this.UdpMulticastClient.BeginReceive(new AsyncCallback(this.OnReceiveCallback), state);
      }
      catch (Exception ex)
      {
        if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();

        LogException le = (ex is LogException) ? ex as LogException : new LogException(ex);

        Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, le);
      }
    }

    private void SendAsync(StateSend state)
    {
      Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      try
      {
        // An interval of zero sends at once; any other value routes the send through the queue, so
        // sends are spaced that many milliseconds apart.
        if (CfgManager.MulticastSendInterval == 0)
        {
          // The overload is chosen by which destination fields are set, with Port -1 meaning no
          // port. With none set it calls the overload without a destination, EndPoint alone sends
          // to that endpoint, and Hostname with Port sends by name. Any other mix is logged and
          // dropped.
          if (state.EndPoint == null && state.Hostname == null && state.Port == -1)
            this.UdpMulticastClient.BeginSend(state.Datagram, state.Datagram.Length, new AsyncCallback(this.OnSendCallBack), state);
          else if (state.EndPoint != null && state.Hostname == null && state.Port == -1)
            this.UdpMulticastClient.BeginSend(state.Datagram, state.Datagram.Length, state.EndPoint, new AsyncCallback(this.OnSendCallBack), state);
          else if (state.EndPoint == null && state.Hostname != null && state.Port != -1)
            this.UdpMulticastClient.BeginSend(state.Datagram, state.Datagram.Length, state.Hostname, state.Port, new AsyncCallback(this.OnSendCallBack), state);
          else
          {
            if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();

            Log4NetHelper.LogError(_log, "Can't send data !!!");
          }
        }
        else
        {
          // The queue lock is released before StartSendTimer takes oSync, while OnSendTimer takes
          // the queue lock and then oSync, so the two locks are never taken in opposite order.
          lock (_sendQueue) { this._sendQueue.Enqueue(state); }

          // A tick that stops the timer for an empty queue holds the queue lock, so it finishes
          // before this item is added, and a new timer is then created here.
          this.StartSendTimer();
        }
      }
      catch (Exception ex)
      {
        if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();

        LogException le = (ex is LogException) ? ex as LogException : new LogException(ex);

        Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, le);
      }
    }

    private void StartSendTimer()
    {
      lock (this.oSync)
      {
        if (this._sendTimer == null)
        {
          // A due time of 0 sends the first queued item at once, then one item every
          // MulticastSendInterval ms; with an interval of 50 and three copies, they go at about 0,
          // 50 and 100 ms.
          this._sendTimer = new Timer(OnSendTimer, null, 0, CfgManager.MulticastSendInterval);
        }
      }
    }

    private void StopSendTimer()
    {
      lock (this.oSync)
      {
        // The null check and the reset make repeated calls do nothing, as when Dispose runs after
        // the timer has already stopped itself.
        if (this._sendTimer != null)
        {
          this._sendTimer.Dispose();
          this._sendTimer = null;
        }
      }
    }

    private void OnReceiveCallback(IAsyncResult asyncResult)
    {
      Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      try
      {
        StateReceive state = asyncResult.AsyncState as StateReceive;
        if (state != null)
        {
          IPEndPoint remoteEp = state.RemoteEp;
          // EndReceive fills remoteEp with the sender's address; it throws if the client was
          // closed, and the catch then handles it.
          byte[] recvBytes = state.UdpClient.EndReceive(asyncResult, ref remoteEp);

          if (OnReceiveEvent != null) OnReceiveEvent(this, recvBytes, remoteEp);

          lock (this._recvDatagram)
          {
            // Searches the remembered datagrams for an exact byte match; a length check first
            // skips buffers of a different size.
            bool bFound = false;
            foreach (byte[] buffers in this._recvDatagram)
            {
              if (recvBytes.Length == buffers.Length)
              {
                // Compares from the last byte down, and reaching index 0 without a mismatch marks
                // a match. An empty datagram never enters this loop, so it is never found and is
                // added each time.
                for (int i = buffers.Length; --i >= 0; )
                {
                  if (recvBytes[i] != buffers[i])
                  {
                    break;
                  }
                  if (i == 0) bFound = true;
                }
              }

              if (bFound)
              {
                break;
              }
            }

            if (!bFound)
            {
              this._recvDatagram.Add(recvBytes);

              // Byte 4 is read as the PayloadType for this log line only, so a datagram shorter
              // than five bytes throws here. The catch logs it after subscribers were already
              // notified.
              Log4NetHelper.LogInfo(_log, string.Format("Message [{0}] received from [{1}]", (PayloadType)recvBytes[4], remoteEp));
            }
          }
        }
        else if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
      }
      catch (Exception ex)
      {
        if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();

        LogException le = (ex is LogException) ? ex as LogException : new LogException(ex);

        Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, le);
      }
      finally
      {
        // Starts the next receive whether the callback succeeded or failed, so one bad datagram
        // does not end reception; after Dispose the client is null, ReceiveAsync's own catch logs
        // the failure, and no further receive starts.
        this.ReceiveAsync(new IPEndPoint(IPAddress.Any, MulticastPort));
      }
    }

    private void OnSendCallBack(IAsyncResult asyncResult)
    {
      Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      try
      {
        StateSend state = asyncResult.AsyncState as StateSend;
        if (state != null)
        {
          int sent = state.UdpClient.EndSend(asyncResult);

          if (OnSentEvent != null) OnSentEvent(this, state.Datagram, sent);

          // Same duplicate check as on receive, so the MulticastSendCount copies of one payload
          // produce a single info log.
          lock (this._sentDatagram)
          {
            bool bFound = false;
            foreach (byte[] buffers in this._sentDatagram)
            {
              if (state.Datagram.Length == buffers.Length)
              {
                for (int i = buffers.Length; --i >= 0; )
                {
                  if (state.Datagram[i] != buffers[i])
                  {
                    break;
                  }
                  if (i == 0) bFound = true;
                }
              }

              if (bFound)
              {
                break;
              }
            }

            if (!bFound)
            {
              this._sentDatagram.Add(state.Datagram);

              // EndPoint is null for host-name sends, so those log an empty destination.
              Log4NetHelper.LogInfo(_log, string.Format("Message [{0}] sent to [{1}] from [{2}]", (PayloadType)state.Datagram[4], state.EndPoint, (this.LocalAddress == null) ? (object)"default" : this.LocalAddress));
            }
          }
        }
        else if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
      }
      catch (Exception ex)
      {
        if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();

        LogException le = (ex is LogException) ? ex as LogException : new LogException(ex);

        Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, le);
      }
    }

    private void OnSendTimer(object state)
    {
      Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      // The whole tick runs under the queue lock, so enqueues wait while one item is sent and the
      // empty check is made.
      lock (this._sendQueue)
      {
        try
        {
          if (this._sendQueue.Count > 0)
          {
            // Only one item leaves the queue per tick; the rest wait for later ticks.
            StateSend dequeue = this._sendQueue.Dequeue();

            if (dequeue.EndPoint == null && dequeue.Hostname == null && dequeue.Port == -1)
              UdpMulticastClient.BeginSend(dequeue.Datagram, dequeue.Datagram.Length, new AsyncCallback(this.OnSendCallBack), dequeue);
            else if (dequeue.EndPoint != null && dequeue.Hostname == null && dequeue.Port == -1)
              UdpMulticastClient.BeginSend(dequeue.Datagram, dequeue.Datagram.Length, dequeue.EndPoint, new AsyncCallback(this.OnSendCallBack), dequeue);
            else if (dequeue.EndPoint == null && dequeue.Hostname != null && dequeue.Port != -1)
              UdpMulticastClient.BeginSend(dequeue.Datagram, dequeue.Datagram.Length, dequeue.Hostname, dequeue.Port, new AsyncCallback(this.OnSendCallBack), dequeue);
            else
            {
              if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();

              Log4NetHelper.LogError(_log, "Can't send data !!!");
            }
          }

          // Stopping when the queue is empty means no timer runs while idle; StopSendTimer
          // disposes the timer from inside its own callback while the queue lock is still held.
          if (this._sendQueue.Count == 0) this.StopSendTimer();
        }
        catch (Exception ex)
        {
          if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();

          LogException le = (ex is LogException) ? ex as LogException : new LogException(ex);

          Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, le);
        }
      }
    }

    /// <summary>
    /// Clearing both lists every 18 seconds keeps them from growing without limit and lets an
    /// identical payload be logged again after a flush.
    /// </summary>
    private void OnFlushDatagramTimer(object state)
    {
      Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      lock (this._sentDatagram)
      {
        this._sentDatagram.Clear();
      }

      lock (this._recvDatagram)
      {
        this._recvDatagram.Clear();
      }
    }

    #endregion

    public virtual void Dispose()
    {
      Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      StopSendTimer();

      // Setting the field to null makes a second Dispose skip this step, and StopSendTimer above
      // already ignores a stopped timer.
      if (this._flushDatagramTimer != null)
      {
        this._flushDatagramTimer.Dispose();
        this._flushDatagramTimer = null;
      }

      if (UdpMulticastClient != null)
      {
        // Leaves the group on dispose, then closes the client, which ends its pending receive;
        // queued sends are dropped because the send timer is stopped first.
        try
        {
          UdpMulticastClient.DropMulticastGroup(IpMulticast);
        }
        catch (Exception ex)
        {
          // A group that setup failed to join can't be left; the client is closed all the same.
          LogException le = (ex is LogException) ? ex as LogException : new LogException(ex);

          Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, le);
        }
        UdpMulticastClient.Close();
        UdpMulticastClient = null;
      }
    }
  }
}

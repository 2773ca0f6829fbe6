/*
 * Sends payloads over UDP multicast through one UdpMulticast per usable network interface, or
 * through a single default one, and turns their send and receive callbacks into deduplicated
 * events with acknowledgement counting. Initialize must run first: it fills UdpMulticasts and
 * starts a flush timer and a ping timer. Each outgoing payload is encoded, wrapped in a
 * PayloadMessage and sent through every UdpMulticast. Sent and received payloads are recorded by
 * Guid in two tables that the callbacks share and the flush timer empties. Every received payload
 * that is not an ack is answered with a PayloadAck, and incoming acks are counted against either
 * the last ping or the last message.
 */
namespace Communication.UDP
{
    using Communication.UDP.Protocol;
    using Common.Config;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Threading;
    using Utils.Helpers;

    public class UdpMulticastCom : IDisposable
    {
        public event OnSentEventHandler OnSentEvent;
        public event OnReceiveEventHandler OnReceiveEvent;

        /// <summary>
        /// Raised with a null count and a null endpoint when a message is sent, then with 1, 2, 3
        /// and so on as acks that do not match the last ping arrive.
        /// </summary>
        public event OnReceiveAckMessageEventHandler OnReceiveAckMessageEvent;
        /// <summary>
        /// Subscriptions are only kept while MulticastShowPing is on; otherwise both accessors
        /// empty the backing event.
        /// </summary>
        public event OnReceiveAckPingEventHandler OnReceiveAckPingEvent
        {
            add
            {
                // With MulticastShowPing off, adding a handler also drops any handler added
                // earlier, so the ping-ack branch of the receive callback finds no subscriber and
                // counts nothing.
                if (CfgManager.MulticastShowPing) _onReceiveAckPingEvent += value;
                else _onReceiveAckPingEvent = null;
            }
            remove
            {
                if (CfgManager.MulticastShowPing) _onReceiveAckPingEvent -= value;
                else _onReceiveAckPingEvent = null;
            }
        }
        /// <summary>
        /// Backing field raised directly inside the class, bypassing the filtering accessors.
        /// </summary>
        private event OnReceiveAckPingEventHandler _onReceiveAckPingEvent = null;

        public IPGlobalProperties IpGlobalProperties { get; private set; }
        public Dictionary<string, NetworkInterface> NetworkInterfaces { get; private set; }
        /// <summary>
        /// Keyed by IPAddress.Any in default mode, or by the single IPv4 address of each accepted
        /// interface.
        /// </summary>
        internal Dictionary<IPAddress, UdpMulticast> UdpMulticasts { get; private set; }

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Timer _flushPayloadTimer = null;
        /// <summary>
        /// Guids of payloads reported as fully sent; lets OnSentEvent fire once per Guid although
        /// each UdpMulticast reports its own send, and lets the receive callback recognise its own
        /// echoes.
        /// </summary>
        private Dictionary<Guid, PayloadBase> _sentPayload = new Dictionary<Guid, PayloadBase>();
        /// <summary>
        /// Guids already handled, so a copy arriving through another interface or a second time is
        /// ignored until the next flush.
        /// </summary>
        private Dictionary<Guid, PayloadBase> _recvPayload = new Dictionary<Guid, PayloadBase>();
        /// <summary>
        /// Number of acks counted for the last message; null means none since the last send.
        /// </summary>
        private int? _ackMessage = null;        

        private Timer _pingTimer = null;
        private PayloadPing _lastPing = null;
        /// <summary>
        /// Number of acks counted for the last ping; reset to null each time a ping goes out.
        /// </summary>
        private int? _ackPing = null;

        public UdpMulticastCom()
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            NetworkInterfaces = new Dictionary<string, NetworkInterface>();
            UdpMulticasts = new Dictionary<IPAddress, UdpMulticast>();
        }

        /// <summary>
        /// Releases the timers, then unsubscribes and disposes each UdpMulticast, so that no
        /// callback reaches the tables once they are released.
        /// </summary>
        public void Dispose()
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            if (_pingTimer != null)
            {
                _pingTimer.Dispose();
                _pingTimer = null;
            }

            if (_flushPayloadTimer != null)
            {
                _flushPayloadTimer.Dispose();
                _flushPayloadTimer = null;
            }

            foreach (UdpMulticast udpMulticast in UdpMulticasts.Values)
            {
                udpMulticast.OnSentEvent -= OnSentEventCallback;
                udpMulticast.OnReceiveEvent -= OnReceiveEventCallback;
                udpMulticast.Dispose();
            }
            UdpMulticasts.Clear();

            if (IpGlobalProperties != null)
            {
                IpGlobalProperties = null;
            }

            if (NetworkInterfaces != null)
            {
                NetworkInterfaces.Clear();
                NetworkInterfaces = null;
            }

            if (_sentPayload != null)
            {
                _sentPayload.Clear();
                _sentPayload = null;
            }            

            if (_recvPayload != null)
            {
                _recvPayload.Clear();
                _recvPayload = null;
            }
        }

        public void Initialize()
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            UdpMulticast udpMulticast;

            // check configuration
            if (!CfgManager.MulticastUseAllInterface)
            {
                // There is no interface address in default mode, so the single instance is keyed
                // by IPAddress.Any.
                udpMulticast = new UdpMulticast();
                UdpMulticasts.Add(IPAddress.Any, udpMulticast);
                udpMulticast.OnSentEvent += OnSentEventCallback;
                udpMulticast.OnReceiveEvent += OnReceiveEventCallback;
                _log.Info(string.Format("Default Interface network added to Multicast process"));
            }
            else
            {
                IpGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    Log4NetHelper.LogInfo(_log, string.Format("NetworkInterface found : Id = {0}\r\nName = {1}\r\n" +
                                                                "Description = {2}\r\nNetworkInterfaceType = {3}\r\n" +
                                                                "OperationalStatus = {4}\r\nSpeed = {5}\r\n" +
                                                                "SupportsMulticast = {6}\r\nMAC = {7}",
                                                                networkInterface.Id, networkInterface.Name,
                                                                networkInterface.Description, networkInterface.NetworkInterfaceType,
                                                                networkInterface.OperationalStatus, networkInterface.Speed,
                                                                networkInterface.SupportsMulticast, networkInterface.GetPhysicalAddress()));

                    // Only interfaces that are up, support multicast and are not loopback are
                    // considered.
                    if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        networkInterface.OperationalStatus == OperationalStatus.Up &&
                        networkInterface.SupportsMulticast)
                    {
                        IPInterfaceProperties ipProperties = networkInterface.GetIPProperties();
                        IEnumerable<IPAddress> ipV4Adresses = ipProperties.UnicastAddresses.
                                                                Select(ip => ip.Address).
                                                                Where(ip => ip.AddressFamily == AddressFamily.InterNetwork);
                        // An interface needs exactly one IPv4 address, since the instance is built
                        // with that address and the table is keyed by it; interfaces with none or
                        // with several are only logged.
                        switch (ipV4Adresses.Count())
                        {
                            case 0:
                                // Breaks only when a debugger is attached; otherwise the interface
                                // is just logged and skipped.
                                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                                _log.Info(string.Format("{0} : NO IP FOUND", networkInterface.Id));
                                break;
                            case 1:
                                IPAddress ipAdress = ipV4Adresses.ElementAt(0);
                                _log.Info(string.Format("{0} : IP = {1}", networkInterface.Id, ipAdress));
                                udpMulticast = new UdpMulticast(ipAdress);
                                // Dictionary.Add throws if two interfaces report the same address,
                                // or if Initialize runs again with the same interfaces.
                                UdpMulticasts.Add(udpMulticast.LocalAddress, udpMulticast);
                                udpMulticast.OnSentEvent += OnSentEventCallback;
                                udpMulticast.OnReceiveEvent += OnReceiveEventCallback;
                                NetworkInterfaces.Add(networkInterface.Id, networkInterface);
                                _log.Info(string.Format("{0} : Added to Multicast process", networkInterface.Id, ipAdress));
                                break;
                            default:
                                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                                _log.Info(string.Format("{0} : SEVERALS IPS FOUND", networkInterface.Id));
                                break;
                        }
                    }
                }
            }

            // Clears both Guid tables every 18000 ms, first after 18000 ms, so deduplication only
            // holds until the next flush; a Guid recorded 1 s before a flush is forgotten 1 s
            // later.
            _flushPayloadTimer = new Timer(new TimerCallback(OnFlushPayloadTimer), null, 18000, 18000);

            // A due time of 0 sends the first ping at once, then every MulticastPingPeriod
            // milliseconds.
            _pingTimer = new Timer(new TimerCallback(OnPingTimer), null, 0, CfgManager.MulticastPingPeriod);

        }

        public void Send(IPayload payload)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            // Encode runs before Datagram is read, because the wrapped content is taken from
            // Datagram.
            payload.Encode();

            PayloadMessage payloadMessage = new PayloadMessage() { ContentBytes = payload.Datagram };

            // Resets the ack count and tells listeners with a null count and endpoint, so acks for
            // the new message count from 1.
            _ackMessage = null;
            if (OnReceiveAckMessageEvent != null)
                OnReceiveAckMessageEvent(this, _ackMessage, null);

            // Sent through every UdpMulticast; if Initialize has not run, the table is empty and
            // nothing is sent.
            foreach (UdpMulticast udpMulticast in UdpMulticasts.Values)
            {
                // The cast to object gives the conditional a common type, since one branch is a
                // string and the other an IPAddress.
                Log4NetHelper.LogInfo(_log, string.Format("Send message from {0} interface",
                    (udpMulticast.LocalAddress == null) ? "default" : (object)udpMulticast.LocalAddress));
                udpMulticast.Send(payloadMessage);

            }
        }

        /// <summary>
        /// Same as the multicast Send, except each UdpMulticast sends to the given endpoint.
        /// </summary>
        public void Send(IPayload payload, IPEndPoint endPoint)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            payload.Encode();
            
            PayloadMessage payloadMessage = new PayloadMessage() { ContentBytes = payload.Datagram };

            _ackMessage = null;
            if (OnReceiveAckMessageEvent != null)
                OnReceiveAckMessageEvent(this, _ackMessage, null);

            foreach (UdpMulticast udpMulticast in UdpMulticasts.Values)
            {
                Log4NetHelper.LogInfo(_log, string.Format("Send message from {0} interface",
                    (udpMulticast.LocalAddress == null) ? "default" : (object)udpMulticast.LocalAddress));
                udpMulticast.Send(payloadMessage, endPoint);
            }
        }

        /// <summary>
        /// Same as the multicast Send, except the destination is given as a host name and port.
        /// </summary>
        public void Send(IPayload payload, string hostname, int port)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            payload.Encode();

            PayloadMessage payloadMessage = new PayloadMessage() { ContentBytes = payload.Datagram};

            _ackMessage = null;
            if (OnReceiveAckMessageEvent != null)
                OnReceiveAckMessageEvent(this, _ackMessage, null);

            foreach (UdpMulticast udpMulticast in UdpMulticasts.Values)
            {
                Log4NetHelper.LogInfo(_log, string.Format("Send message from {0} interface",
                    (udpMulticast.LocalAddress == null) ? "default" : (object)udpMulticast.LocalAddress));
                udpMulticast.Send(payloadMessage, hostname, port);
            }
        }

        /// <summary>
        /// Sends an ack as is, without wrapping it in a PayloadMessage and without touching the
        /// message ack count.
        /// </summary>
        private void Send(PayloadAck payload, IPEndPoint endPoint)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            foreach (UdpMulticast udpMulticast in UdpMulticasts.Values)
            {
                Log4NetHelper.LogInfo(_log, string.Format("Send message from {0} interface",
                    (udpMulticast.LocalAddress == null) ? "default" : (object)udpMulticast.LocalAddress));
                udpMulticast.Send(payload, endPoint);
            }
        }

        private void Send(PayloadPing payload)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            // When MulticastSendPing is off, the timer still replaces _lastPing but nothing goes
            // out.
            if (CfgManager.MulticastSendPing)
            {
                // Reset before sending, so ping acks count from 1 for each new ping.
                _ackPing = null;
                if (_onReceiveAckPingEvent != null)
                    _onReceiveAckPingEvent(this, _ackPing, null);

                foreach (UdpMulticast udpMulticast in UdpMulticasts.Values)
                {
                    Log4NetHelper.LogInfo(_log, string.Format("Send message from {0} interface",
                        (udpMulticast.LocalAddress == null) ? "default" : (object)udpMulticast.LocalAddress));
                    udpMulticast.Send(payload);
                }
            }
        }

        /// <summary>
        /// Records each fully sent payload by Guid and raises OnSentEvent for the first complete
        /// send of each Guid.
        /// </summary>
        private void OnSentEventCallback(object sender, byte[] payload, int sent)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            lock (_sentPayload)
            {
                // The payload object is rebuilt from the sent bytes so that its Guid and type can
                // be read.
                var payloadObj = PayloadBase.Factory(payload);

                // Only a complete send of an unseen Guid is recorded. If the same payload goes out
                // through two interfaces, the second callback finds the Guid and raises nothing. A
                // partial send (sent smaller than the byte count) is not recorded.
                if (!_sentPayload.ContainsKey(payloadObj.Guid) && sent == payload.Length)
                {
                    
                    _sentPayload.Add(payloadObj.Guid, payloadObj);

                    // Acks and pings are still recorded above, so their echoes are filtered, but
                    // they are never reported to OnSentEvent.
                    if (payloadObj.Type != PayloadType.Ack && payloadObj.Type != PayloadType.Ping)
                    {                        
                        Log4NetHelper.LogInfo(_log, string.Format("Message sent from {0} interface",
                            ((UdpMulticast)sender).LocalAddress == null ? "default" : (object)((UdpMulticast)sender).LocalAddress));

                        // Only message payloads carry content bytes; any other type reaching here
                        // is reported with null.
                        if (OnSentEvent != null)
                            OnSentEvent(this, (payloadObj.Type == PayloadType.Message) ? ((PayloadMessage)payloadObj).ContentBytes : null, sent);
                    }
                }
            }
        }

        /// <summary>
        /// Filters, dispatches and acknowledges each incoming payload; the two table locks are
        /// nested in this order only here.
        /// </summary>
        private void OnReceiveEventCallback(object sender, byte[] payload, IPEndPoint remoteEP)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            // The receive table is locked here, and the sent table while it is read.
            lock (_recvPayload)
            {
                var payloadObj = PayloadBase.Factory(payload);
                bool isSent;
                lock (_sentPayload) { isSent = _sentPayload.ContainsKey(payloadObj.Guid); }

                // Accepts a payload only if its Guid was not handled yet, and, unless
                // MulticastLoopback is on, only if it was not sent from here. With loopback off,
                // an echo of our own message is dropped.
                if ((CfgManager.MulticastLoopback || !isSent) && !_recvPayload.ContainsKey(payloadObj.Guid))
                {
                    Log4NetHelper.LogInfo(_log, string.Format("Message received from {0} on {1} interface", 
                                remoteEP, ((UdpMulticast)sender).LocalAddress == null ? "default" : (object)((UdpMulticast)sender).LocalAddress));

                    // Recorded before dispatch, so copies arriving later through other interfaces
                    // fail the check above.
                    _recvPayload.Add(payloadObj.Guid, payloadObj);

                    switch (payloadObj.Type)
                    {
                        case PayloadType.Ack:
                            {
                                // An ack is a ping ack only when its AckGuid matches the most
                                // recent ping; before the first ping every ack counts as a message
                                // ack.
                                bool isPingAck = (_lastPing != null ?  
                                                    _lastPing.Guid == ((PayloadAck)payloadObj).AckGuid : false);
                                                
                                if (isPingAck && _onReceiveAckPingEvent != null)
                                {
                                    // The count only advances while a subscriber exists; with no
                                    // handler, ping acks are not counted at all.
                                    _ackPing = (_ackPing.HasValue ? _ackPing.Value + 1 : 1);
                                    _onReceiveAckPingEvent(this, _ackPing, remoteEP);
                                }

                                if (!isPingAck && OnReceiveAckMessageEvent != null)
                                {
                                    _ackMessage = (_ackMessage.HasValue ? _ackMessage.Value + 1 : 1);
                                    OnReceiveAckMessageEvent(this, _ackMessage, remoteEP);
                                }
                            }
                            break;

                        case PayloadType.Message:
                            if (OnReceiveEvent != null)
                                OnReceiveEvent(this, ((PayloadMessage)payloadObj).ContentBytes, remoteEP);
                            break;

                        case PayloadType.Ping:
                            // case management on OnReceiveAckPingEvent
                            break;

                        default:
                            // Unknown types are logged and still acknowledged below.
                            if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                            Log4NetHelper.LogInfo(_log, string.Format("Unknow message Type = {0}", payloadObj.Type));
                            break;
                    }
                    // if the message is not a PingAck or Reply to a OnReceiveAckMessageEvent
                    if (payloadObj.Type != PayloadType.Ack)
                    {
                        // Send Ack to the sender
                        PayloadAck payloadAck = new PayloadAck() { AckGuid = payloadObj.Guid };
                        // The ack goes back to the sender's endpoint through every UdpMulticast.
                        // Acks are never acknowledged themselves, which keeps two peers from
                        // exchanging acks forever.
                        Send(payloadAck, remoteEP);
                    }
                }
            }
        }

        /// <summary>
        /// Empties both tables. The locks are taken one after the other, never nested, so they
        /// cannot conflict with the nested order in the receive callback.
        /// </summary>
        private void OnFlushPayloadTimer(Object state)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            lock (_sentPayload)
            {
                _sentPayload.Clear();
            }

            lock (_recvPayload)
            {
                _recvPayload.Clear();
            }
        }

        private void OnPingTimer(Object state)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            // _lastPing is replaced before sending, so acks are matched against the new ping's
            // Guid.
            _lastPing = new PayloadPing();
            Send(_lastPing);
        }
    }
}

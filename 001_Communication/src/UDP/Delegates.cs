/*
 * Declares the callback signatures for received acks, pings and raw datagrams, and for completed
 * sends; UdpMulticast raises the raw-receive and sent ones.
 */
namespace Communication.UDP
{
  using System;
  using System.Net;

  public delegate void OnReceiveAckMessageEventHandler(object sender, Nullable<int> count, IPEndPoint remoteEP);

  public delegate void OnReceiveAckPingEventHandler(object sender, Nullable<int> count, IPEndPoint remoteEP);

  public delegate void OnReceiveEventHandler(object sender, byte[] payload, IPEndPoint remoteEP);

  public delegate void OnSentEventHandler(object sender, byte[] payload, int sent);
}

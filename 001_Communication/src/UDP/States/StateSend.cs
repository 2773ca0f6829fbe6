/*
 * State object for an outgoing UDP datagram. It holds the bytes to send and one of three ways of
 * naming the target: none, an IPEndPoint, or a hostname with a port. These match the three target
 * forms of UdpClient.Send. All values are fixed by the chosen constructor.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;
using Utils.Helpers;

namespace Communication.UDP.States
{
   internal class StateSend : StateBase
   {
      #region members
      private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      #endregion

      #region properties
      private byte[] _datagram = null;
      internal byte[] Datagram
      {
         get { return (this._datagram); }
         private set { this._datagram = value; }
      }
      private IPEndPoint _endPoint = null;
      internal IPEndPoint EndPoint
      {
         get { return (this._endPoint); }
         private set { this._endPoint = value; }
      }
      private string _hostname = null;
      internal string Hostname
      {
         get { return (this._hostname); }
         private set { this._hostname = value; }
      }
      private int _port = 0;
      internal int Port
      {
         get { return (this._port); }
         private set { this._port = value; }
      }
      #endregion
      
      #region constructors/destructor
      internal StateSend(UdpClient udpClient, byte[] datagram)
         : base(udpClient)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         // No explicit target: EndPoint and Hostname stay null and Port is -1, the marker used
         // here for a port that was not given.
         this.Datagram = datagram;
         this.EndPoint = null;
         this.Hostname = null;
         this.Port = -1;
      }

      internal StateSend(UdpClient udpClient, byte[] datagram, IPEndPoint endPoint)
         : base(udpClient)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         // The target is given as an endpoint; a null Hostname and a Port of -1 show that the
         // hostname form was not used.
         this.Datagram = datagram;
         this.EndPoint = endPoint;
         this.Hostname = null;
         this.Port = -1;
      }

      internal StateSend(UdpClient udpClient, byte[] datagram, string hostname, int port)
         : base(udpClient)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         // The target is given by name; EndPoint stays null, and the port is stored as passed
         // without range checks.
         this.Datagram = datagram;
         this.EndPoint = null;
         this.Hostname = hostname;
         this.Port = port;
      }
      #endregion
   }
}

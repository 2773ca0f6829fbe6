/*
 * State object pairing a UdpClient with the remote endpoint given at construction; the endpoint's
 * setter is private, so only this class can change it.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;
using Utils.Helpers;

namespace Communication.UDP.States
{
   internal class StateReceive : StateBase
   {
      #region members
      private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      #endregion

      #region properties
      private IPEndPoint _remoteEp = null;
      public IPEndPoint RemoteEp
      {
         get { return (this._remoteEp); }
         private set { this._remoteEp = value; }
      }
      #endregion properties

      #region constructors/destructor
      internal StateReceive(UdpClient udpClient, IPEndPoint remoteEp)
         : base(udpClient)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         // Stored as the reference passed in; a null endpoint is accepted without checks.
         this.RemoteEp = remoteEp;
      }
      #endregion constructors/destructor
   }
}

/*
 * Common base for the UDP state objects. Each one holds the UdpClient it was created for, fixed at
 * construction, plus a Guid generated for that instance.
 */
using System;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;
using Utils.Helpers;

namespace Communication.UDP.States
{
   internal abstract class StateBase
   {
      #region members
      private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      #endregion

      #region properties
      /// <summary>
      /// A new value is generated for each instance, independent of the UdpClient.
      /// </summary>
      internal readonly Guid Guid = Guid.NewGuid();
      private UdpClient _udpClient = null;
      internal UdpClient UdpClient
      {
         get { return (this._udpClient); }
         private set { this._udpClient = value; }
      }
      #endregion

      #region constructors/destructor
      internal StateBase(UdpClient udpClient)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         this.UdpClient = udpClient;
      }
      #endregion constructors/destructor
   }
}

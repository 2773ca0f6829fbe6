/*
 * Ping payload with no fields of its own beyond its PayloadType.Ping. Encode passes its argument,
 * null by default, straight to PayloadBase, and Decode runs the base decoding.
 */
using Utils.Helpers;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;

namespace Communication.UDP.Protocol
{
   internal class PayloadPing : PayloadBase
   {
      #region members
      private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      #endregion members

      #region constructors/destructor
      internal PayloadPing()
         : base(PayloadType.Ping)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
      }

      internal PayloadPing(byte[] data)
         : base(data)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
      }
      #endregion constructors/destructor

      #region methods
      /// <summary>
      /// With the default argument nothing is appended after the base fields; a caller-supplied
      /// array is passed through as is.
      /// </summary>
      internal override byte[] Encode(byte[] data = null)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         return (base.Encode(data));
      }

      internal override void Decode(byte[] data)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         base.Decode(data);

         byte[] ping = new byte[data.Length > BaseSize ? data.Length - BaseSize : 0];
         if (ping.Length > 0)
            Array.Copy(data, BaseSize, ping, 0, ping.Length);
      }
      #endregion methods
   }
}

/*
 * Acknowledgement payload whose body is the 16 bytes of AckGuid. Encode writes it after the
 * PayloadBase fields, and Decode reads it back from whatever follows the first BaseSize bytes.
 */
using Utils.Helpers;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;

namespace Communication.UDP.Protocol
{
   internal class PayloadAck : PayloadBase
   {
      #region members
      private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      #endregion members

      #region properties
      internal Guid AckGuid { get; set; }
      #endregion properties

      #region constructors/destructor
      internal PayloadAck()
         : base(PayloadType.Ack)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
      }

      internal PayloadAck(byte[] data)
         : base(data)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
      }
      #endregion constructors/destructor

      #region methods
      internal override byte[] Encode(byte[] data = null)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         // Any data argument is replaced by the GUID bytes.
         data = this.AckGuid.ToByteArray();
         return (base.Encode(data));
      }

      internal override void Decode(byte[] data)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         base.Decode(data);

         // The body length is the byte count past BaseSize, or 0 for input no longer than
         // BaseSize; for example, BaseSize + 16 bytes yields a 16-byte body.
         byte[] ack = new byte[data.Length > BaseSize ? data.Length - BaseSize : 0];
         if (ack.Length > 0)
            Array.Copy(data, BaseSize, ack, 0, ack.Length);

         // Any body length other than exactly 16, including an empty body, decodes as Guid.Empty.
         this.AckGuid = ack.Length == 16 ? new Guid(ack) : Guid.Empty;
      }
      #endregion methods
   }
}

/*
 * Message payload carrying an arbitrary byte body, which can also be read and written as a string
 * through CommonHelper. Encode appends the body after the PayloadBase fields, and Decode takes
 * every byte past BaseSize as the body.
 */
using Utils.Helpers;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;

namespace Communication.UDP.Protocol
{
   internal class PayloadMessage : PayloadBase
   {
      #region members
      private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      #endregion members

      #region properties
      internal byte[] ContentBytes { get; set; }
      internal string ContentString
      {
         // Both accessors convert through CommonHelper on each call and nothing is cached, so
         // reading ContentString after setting ContentBytes reflects the new bytes.
         get { Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name); return (CommonHelper.GetString(this.ContentBytes)); }
         set { Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name); this.ContentBytes = CommonHelper.GetBytes(value); }
      }
      #endregion properties

      #region constructors/destructor
      internal PayloadMessage()
         : base(PayloadType.Message)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
      }

      internal PayloadMessage(byte[] data)
         : base(data)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
      }
      #endregion constructors/destructor

      #region methods
      internal override byte[] Encode(byte[] data = null)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         // The body is copied, so the array given to base.Encode is separate from ContentBytes;
         // any data argument is ignored.
         data = new byte[this.ContentBytes.Length];
         Array.Copy(this.ContentBytes, data, data.Length);
         return (base.Encode(data));
      }

      internal override void Decode(byte[] data)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         base.Decode(data);

         // Input of BaseSize bytes or fewer gives an empty, non-null ContentBytes; for example,
         // BaseSize + 5 bytes gives a 5-byte body.
         this.ContentBytes = new byte[data.Length > BaseSize ? data.Length - BaseSize : 0];
         if (this.ContentBytes.Length > 0)
            Array.Copy(data, BaseSize, this.ContentBytes, 0, this.ContentBytes.Length);
      }
      #endregion methods
   }
}

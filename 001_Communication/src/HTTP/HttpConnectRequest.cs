/*
 * Sends the connect POST for this computer and, on a ServerConnectPostData reply, stores the
 * returned computer key and AES key into CfgManager. HttpRequestBase copies those two values from
 * CfgManager in its constructor. Requests created after a successful connect therefore add the
 * computer key to the URL and encrypt their bodies, while requests built earlier keep the values
 * they captured.
 */
using System;
using Utils.JSON;
using log4net;
using System.Reflection;
using Utils.Communication;
using Utils.Helpers;
using Common.Config;

namespace Communication.HTTP
{
   public class HttpConnectRequest : HttpRequestBase
   {
      #region members
      private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      private ClientConnectPostData _postData = null;
      #endregion members

      #region properties
      protected override ClientPostDataBase PostData
      {
         get
         {
            // Cached on first read; the identity values are the ones captured when this request
            // was constructed.
            if (this._postData == null)
               this._postData = new ClientConnectPostData(
                  this.LicenceKey,
                  this.Computer_Manufacturer, this.Computer_Model, this.Computer_IdentifyingNumber, this.Computer_UUID, this.ComputerKey);
            return this._postData;
         }
      }
      #endregion properties

      #region methods
      public HttpConnectRequest()
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
      }

      protected override void OnHttpWebEvent(object sender, HttpWebEventArgs e)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         base.OnHttpWebEvent(sender, e);

         if (e.Exception == null)
         {
            if (e is HttpGettingRequestStreamEventArgs)
            {
            }
            else if (e is HttpGettingResponseEventArgs)
            {
            }
            else if (e is HttpGotRequestStreamEventArgs)
            {
            }
            else if (e is HttpGotResponseEventArgs)
            {
            }
            else if (e is HttpReadingResponseStreamEventArgs)
            {
            }
            else if (e is HttpReadResponseStreamEventArgs)
            {
               HttpReadResponseStreamEventArgs args = e as HttpReadResponseStreamEventArgs;

               if (args.PostData is ServerConnectPostData)
               {
                  ServerConnectPostData data = args.PostData as ServerConnectPostData;
                  // Only CfgManager is updated, not this request's ComputerKey and AesCryptoKey
                  // properties, so the new keys apply to requests constructed afterwards.
                  CfgManager.ComputerKey = data.ComputerKey;
                  CfgManager.AesCryptoKey = data.AesCryptoKey;
               }
            }
         }
         this.NotifyCallback(e);
      }
      #endregion methods
   }
}

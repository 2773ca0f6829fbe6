/*
 * Sends the version-check POST, which carries the identity fields plus the installed software
 * version and the time of the last configuration update. Both of those values are read from
 * CfgManager when the request is constructed. The base class decodes the reply. When the reply is
 * a ServerUpdateConfigPostData with settings, those settings are merged into the shared CfgManager
 * instance before the caller's callback runs. A ServerUpdateSoftwarePostData reply gets no local
 * handling and reaches the callback unchanged.
 */
using System;
using Utils.JSON;
using System.Reflection;
using log4net;
using System.Runtime.CompilerServices;
using Common.Config;
using Utils.Communication;
using Utils.Helpers;

namespace Communication.HTTP
{
   public class HttpCheckVersionRequest : HttpRequestBase
   {
      #region members
      private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      private ClientCheckVersionPostData _postData = null;
      #endregion members

      #region properties
      protected override ClientPostDataBase PostData
      {
         get
         {
            // Cached after first access, so SoftwareVersion and LastUpdateConfig must hold their
            // final values before Send serializes the body; the constructor fills both from
            // CfgManager.
            if (this._postData == null)
               this._postData = new ClientCheckVersionPostData(
                  this.LicenceKey,
                  this.Computer_Manufacturer, this.Computer_Model, this.Computer_IdentifyingNumber, this.Computer_UUID, this.ComputerKey,
                  this.SoftwareVersion, this.LastUpdateConfig);
            return this._postData;
         }
      }
      private DateTime _lastUpdateConfig = DateTime.MinValue;
      public DateTime LastUpdateConfig
      {
         get { return (this._lastUpdateConfig); }
         set { if (this._lastUpdateConfig != value) { this._lastUpdateConfig = value; } }
      }
      private Version _softwareVersion = null;
      public Version SoftwareVersion
      {
         get { return (this._softwareVersion); }
         set { if (this._softwareVersion != value) { this._softwareVersion = value; } }
      }
      #endregion properties

      #region methods
      public HttpCheckVersionRequest()
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         this.LastUpdateConfig = CfgManager.LastUpdateConfig;
         this.SoftwareVersion = CfgManager.SoftwareVersion;
      }

      protected override void OnHttpWebEvent(object sender, HttpWebEventArgs e)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         // The base handler must run first because it turns the response bytes into args.PostData,
         // and the type checks below depend on that.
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

               if (args.PostData is ServerUpdateConfigPostData)
               {
                  ServerUpdateConfigPostData data = args.PostData as ServerUpdateConfigPostData;
                  // A config reply without AppSettings leaves the configuration untouched;
                  // otherwise the settings are merged together with the reply's ConfigDateTime.
                  if (data.AppSettings != null)
                     CfgManager.Instance.MergeAppSettings(data.ConfigDateTime, data.AppSettings);

               }
               if (args.PostData is ServerUpdateSoftwarePostData)
               {
               }
            }
         }
         this.NotifyCallback(e);
      }
      #endregion methods
   }
}

/*
 * Shared machinery for the JSON-over-HTTP requests. The constructor snapshots keys, computer
 * identity and server URL templates from CfgManager, and wires an HttpWebClient whose progress
 * events come back through OnHttpWebEvent. Send builds the URL and serializes the subclass's
 * PostData. It then Base64-encodes the body, AES-encrypting it first when both a computer key and
 * an AES key are known, and starts the request. Each event is logged, and the final read event
 * decodes the reply onto the event args. Subclass overrides call this handler first, inspect the
 * reply, then pass every event to Send's callback.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Runtime.CompilerServices;
using log4net;
using Common.Config;
using Utils.Communication;
using Utils.Helpers;
using Utils.JSON;

namespace Communication.HTTP
{
   public abstract class HttpRequestBase : IDisposable
   {
      #region members
      private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      private HttpWebClient _client;

      /// <summary>
      /// Set by Send and invoked through NotifyCallback for each client event that a subclass
      /// forwards.
      /// </summary>
      public Action<HttpRequestBase, HttpWebEventArgs> _requestCallback = null;
      #endregion members

      #region properties
      /// <summary>
      /// Implemented by each request type to supply the object that Send serializes as the request
      /// body.
      /// </summary>
      protected abstract ClientPostDataBase PostData
      {
         get;
      }
      protected HttpWebClient Client
      {
         get { return this._client; }
         private set { this._client = value; }
      }
      private byte[] _aesCryptoKey = null;
      public byte[] AesCryptoKey
      {
         get { return (this._aesCryptoKey); }
         set { if (this._aesCryptoKey != value) { this._aesCryptoKey = value; } }
      }
      private string _computer_IdentifyingNumber = null;
      public string Computer_IdentifyingNumber
      {
         get { return (this._computer_IdentifyingNumber); }
         set { if (this._computer_IdentifyingNumber != value) { this._computer_IdentifyingNumber = value; } }
      }
      private string _computer_Manufacturer = null;
      public string Computer_Manufacturer
      {
         get { return (this._computer_Manufacturer); }
         set { if (this._computer_Manufacturer != value) { this._computer_Manufacturer = value; } }
      }
      private string _computer_Model = null;
      public string Computer_Model
      {
         get { return (this._computer_Model); }
         set { if (this._computer_Model != value) { this._computer_Model = value; } }
      }
      private Guid _computer_UUID = Guid.Empty;
      public Guid Computer_UUID
      {
         get { return (this._computer_UUID); }
         set { if (this._computer_UUID != value) { this._computer_UUID = value; } }
      }
      private Guid _computerKey = Guid.Empty;
      public Guid ComputerKey
      {
         get { return (this._computerKey); }
         set { if (this._computerKey != value) { this._computerKey = value; } }
      }
      private Guid _licenceKey = Guid.Empty;
      public Guid LicenceKey
      {
         get { return (this._licenceKey); }
         set { if (this._licenceKey != value) { this._licenceKey = value; } }
      }
      private string _serverUri = null;
      public string ServerUri
      {
         get { return (this._serverUri); }
         set { if (this._serverUri != value) { this._serverUri = value; } }
      }
      private string _serverUri_ComputerKeyParam = null;
      public string ServerUri_ComputerKeyParam
      {
         get { return (this._serverUri_ComputerKeyParam); }
         set { if (this._serverUri_ComputerKeyParam != value) { this._serverUri_ComputerKeyParam = value; } }
      }
      #endregion properties

      #region methods
      public HttpRequestBase()
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         // Values are copied once here, so later CfgManager changes, such as keys stored after a
         // connect, only affect requests constructed afterwards.
         this.AesCryptoKey = CfgManager.AesCryptoKey;
         this.Computer_IdentifyingNumber = CfgManager.Computer_IdentifyingNumber;
         this.Computer_Manufacturer = CfgManager.Computer_Manufacturer;
         this.Computer_Model = CfgManager.Computer_Model;
         this.Computer_UUID = CfgManager.Computer_UUID;
         this.ComputerKey = CfgManager.ComputerKey;
         this.LicenceKey = CfgManager.LicenceKey;
         this.ServerUri = CfgManager.ServerUri;
         this.ServerUri_ComputerKeyParam = CfgManager.ServerUri_ComputerKeyParam;

         // This subscription routes every client event to the virtual OnHttpWebEvent, so subclass
         // overrides receive them.
         this.Client = new HttpWebClient();
         this.Client.HttpWebEvent += new HttpWebEventHandler(this.OnHttpWebEvent);
      }

      public void Send(Action<HttpRequestBase, HttpWebEventArgs> requestCallback)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         this._requestCallback = requestCallback;

         this.Client.Method = HttpWebMethod.POST;
         // ServerUri is a format string whose {0} is filled with the licence key. The computer-key
         // parameter template is formatted with the computer key and appended only when a
         // non-empty computer key exists.
         this.Client.Url = String.Format(ServerUri, this.LicenceKey);
         if (this.ComputerKey != Guid.Empty)
            this.Client.Url += String.Format(ServerUri_ComputerKeyParam, this.ComputerKey);

         string serializedData = JsonHelper.Serialize<ClientPostDataBase>(this.PostData);
         if (Debugger.IsAttached)
            Debug.WriteLine("serializedData =\r\n" + serializedData);
         Log4NetHelper.LogInfo(_log, String.Format("Send request ({0} chars)", serializedData == null ? 0 : serializedData.Length));

         // Encryption needs both values; a computer key without an AES key, or an AES key with an
         // empty computer key, sends the body unencrypted. The content type tells the receiver
         // which encoding to expect. Either way the posted bytes are Base64 text, of the cipher
         // bytes or of the plain serialized JSON bytes.
         if (this.ComputerKey != Guid.Empty && this.AesCryptoKey != null) // encryption
         {
            this.Client.ContentType = HttpWebContentType.UtilsJSONString_EncryptedAES;
            this.Client.PostData = CommonHelper.GetBytes(CommonHelper.ToBase64(CryptographyHelper.Encrypt_AES(serializedData, this.AesCryptoKey)));
         }
         else // no encryption
         {
            this.Client.ContentType = HttpWebContentType.UtilsJSONString_NoEncryption;
            this.Client.PostData = CommonHelper.GetBytes(CommonHelper.ToBase64(CommonHelper.GetBytes(serializedData)));
         }
         if (Debugger.IsAttached)
            Debug.WriteLine("Client.PostData =\r\n" + this.Client.PostData);

         // Results are reported through the client's HttpWebEvent, which is handled in
         // OnHttpWebEvent.
         this.Client.SendRequestAsync();
      }
      public void Abort()
      {
         this.Client.Abort();
      }

      protected void NotifyCallback(HttpWebEventArgs e)
      {
         this._requestCallback(this, e);
      }
      /// <summary>
      /// Logs each stage of the request. On the final read event it reverses the encoding named by
      /// the response content type: Base64 text back to bytes, then either AES decryption with this
      /// request's key or a plain byte-to-string conversion. It then deserializes the JSON into
      /// args.PostData for the subclass to inspect. Failed events are only logged here; passing
      /// them on is left to the subclass's NotifyCallback call.
      /// </summary>
      protected virtual void OnHttpWebEvent(object sender, HttpWebEventArgs e)
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

         if (e.Exception == null)
         {
            if (e is HttpGettingRequestStreamEventArgs)
            {
               HttpGettingRequestStreamEventArgs args = e as HttpGettingRequestStreamEventArgs;

               Log4NetHelper.LogInfo(_log, String.Format("Getting Request Stream\r\n{0}", args.Request.RequestUri));
            }
            else if (e is HttpGettingResponseEventArgs)
            {
               HttpGettingResponseEventArgs args = e as HttpGettingResponseEventArgs;

               Log4NetHelper.LogInfo(_log, "Getting Response");
            }
            else if (e is HttpGotRequestStreamEventArgs)
            {
               HttpGotRequestStreamEventArgs args = e as HttpGotRequestStreamEventArgs;

               Log4NetHelper.LogInfo(_log, String.Format("Got Request Stream"));
            }
            else if (e is HttpGotResponseEventArgs)
            {
               HttpGotResponseEventArgs args = e as HttpGotResponseEventArgs;
               
               Log4NetHelper.LogInfo(_log, "Got Response");
            }
            else if (e is HttpReadingResponseStreamEventArgs)
            {
               HttpReadingResponseStreamEventArgs args = e as HttpReadingResponseStreamEventArgs;

               Log4NetHelper.LogInfo(_log, "Reading Response Stream");
            }
            else if (e is HttpReadResponseStreamEventArgs)
            {
               HttpReadResponseStreamEventArgs args = e as HttpReadResponseStreamEventArgs;

               string responseData = String.Empty;
               // The content type string is mapped to HttpWebContentType; TextPlain and any other
               // value leave responseData empty and break into an attached debugger.
               switch (EnumHelper.EnumValue<HttpWebContentType>(args.Response.ContentType))
               {
                  case HttpWebContentType.UtilsJSONString_NoEncryption:
                     responseData = CommonHelper.GetString(CommonHelper.FromBase64(CommonHelper.GetString(args.ResponseData)));
                     break;
                  case HttpWebContentType.UtilsJSONString_EncryptedAES:
                     responseData = CryptographyHelper.Decrypt_AES(CommonHelper.FromBase64(CommonHelper.GetString(args.ResponseData)), this.AesCryptoKey);
                     break;
                  case HttpWebContentType.TextPlain:
                  default:
                     if (Debugger.IsAttached)
                        Debugger.Break();
                     break;
               }
               Log4NetHelper.LogInfo(_log, String.Format("Read Response Stream ({0} chars)", responseData == null ? 0 : responseData.Length));

               // A reply that deserializes to null raises SerializationException instead of giving
               // the subclass an empty PostData.
               args.PostData = JsonHelper.Deserialize<ServerPostDataBase>(responseData);
               if (args.PostData == null)
                  throw (new SerializationException("PostData should have a value"));
            }
         }
         else
         {
            // With a debugger attached, failed events stop execution here before the exception is
            // logged.
            if (Debugger.IsAttached)
               Debugger.Break();
            Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, e.Exception);
         }
      }

      public void Dispose()
      {
         Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
         // The null check plus reset make a second Dispose call do nothing.
         if (this.Client != null)
         {
            this.Client.Dispose();
            this.Client = null;
         }
      }
      #endregion methods
   }
}

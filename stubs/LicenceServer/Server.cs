// Stand-in for the licence server, which can't be had here. It refuses every licence: each licence
// check is answered Expired, whatever the request, path, setting or argument.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Utils.Communication;
using Utils.Enums;
using Utils.Helpers;
using Utils.JSON;

namespace LicenceServer
{
    /// <summary>
    /// Answers the post data of 001_Communication's HTTP requests on a localhost prefix.
    /// </summary>
    public class Server : IDisposable
    {
        #region Fields
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _updateFile;
        // AES key given to each computer, by computer key; kept in memory only.
        private readonly Dictionary<Guid, byte[]> _aesKeys = new Dictionary<Guid, byte[]>();
        #endregion //Fields

        public Server(string prefix, string updateFile)
        {
            _listener.Prefixes.Add(prefix);
            _updateFile = updateFile;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        #region Request management
        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }

                try { Answer(context); }
                catch (Exception e) { Console.WriteLine("Request failed: {0}", e.Message); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream))
                body = reader.ReadToEnd();

            Guid computerKey;
            Guid.TryParse(context.Request.QueryString["computer"], out computerKey);
            byte[] aesKey;
            lock (_aesKeys) _aesKeys.TryGetValue(computerKey, out aesKey);

            HttpWebContentType contentType = EnumHelper.EnumValue<HttpWebContentType>(context.Request.ContentType);
            bool encrypted = contentType == HttpWebContentType.UtilsJSONString_EncryptedAES;
            ClientPostDataBase request = null;
            try
            {
                if (contentType == HttpWebContentType.UtilsJSONString_NoEncryption)
                    request = JsonHelper.Deserialize<ClientPostDataBase>(CommonHelper.GetString(CommonHelper.FromBase64(body)));
                else if (encrypted && aesKey != null)
                    request = JsonHelper.Deserialize<ClientPostDataBase>(CryptographyHelper.Decrypt_AES(CommonHelper.FromBase64(body), aesKey));
            }
            catch (Exception)
            {
                request = null;
            }

            ServerPostDataBase reply;
            if (request is ClientConnectPostData)
            {
                Guid newComputerKey = Guid.NewGuid();
                byte[] newAesKey = CryptographyHelper.Generate_AES_Key_256();
                lock (_aesKeys) _aesKeys[newComputerKey] = newAesKey;
                reply = new ServerConnectPostData(newComputerKey, newAesKey);
            }
            // A licence or version check is read only when it came encrypted with a known key.
            else if ((encrypted && aesKey == null) || (request is ClientCheckLicencePostData && !encrypted))
                reply = new ServerErrorPostData(ServerErrorCode.BadComputerKey, "Unknown computer key");
            else if (request is ClientCheckVersionPostData)
                reply = CheckVersion((ClientCheckVersionPostData)request);
            else if (request is ClientCheckLicencePostData)
                reply = new ServerCheckLicencePostData(CheckLicenceStatus.Expired);
            else
                reply = new ServerErrorPostData(ServerErrorCode.BadArguments, "Unreadable request");

            Console.WriteLine("{0} ({1}) -> {2}", request == null ? "?" : request.GetType().Name, EnumHelper.StringValue(contentType), reply.GetType().Name);
            Reply(context.Response, reply, encrypted ? aesKey : null);
        }

        private ServerPostDataBase CheckVersion(ClientCheckVersionPostData request)
        {
            UpdateData update = JsonConvert.DeserializeObject<UpdateData>(File.ReadAllText(_updateFile));

            List<DatedSetting> newer = update.Settings.Where(s => s.Date > request.LastConfigUpdate).ToList();
            DateTime configDateTime = newer.Count > 0 ? newer.Max(s => s.Date) : request.LastConfigUpdate;
            List<UpdateConfig> appSettings = newer.Select(s => new UpdateConfig() { Key = s.Key, Value = s.Value, Operation = s.Operation, File = s.File }).ToList();

            if (request.SoftwareVersion < Version.Parse(update.LatestVersion))
                return new ServerUpdateSoftwarePostData(update.InstallerPath, configDateTime, appSettings);
            return new ServerUpdateConfigPostData(configDateTime, appSettings);
        }

        private static void Reply(HttpListenerResponse response, ServerPostDataBase reply, byte[] aesKey)
        {
            string json = JsonHelper.Serialize<ServerPostDataBase>(reply);
            byte[] data = aesKey != null ? CryptographyHelper.Encrypt_AES(json, aesKey) : CommonHelper.GetBytes(json);
            byte[] buffer = CommonHelper.GetBytes(CommonHelper.ToBase64(data));

            response.ContentType = EnumHelper.StringValue(aesKey != null ? HttpWebContentType.UtilsJSONString_EncryptedAES : HttpWebContentType.UtilsJSONString_NoEncryption);
            response.ContentLength64 = buffer.Length;
            response.OutputStream.Write(buffer, 0, buffer.Length);
            response.Close();
        }
        #endregion //Request management

        #region Update data
        private class UpdateData
        {
            public string LatestVersion { get; set; }
            public string InstallerPath { get; set; }
            public List<DatedSetting> Settings { get; set; }
        }

        private class DatedSetting
        {
            public DateTime Date { get; set; }
            public string Key { get; set; }
            public string Value { get; set; }
            public UpdateConfigOperation Operation { get; set; }
            public string File { get; set; }
        }
        #endregion //Update data
    }
}

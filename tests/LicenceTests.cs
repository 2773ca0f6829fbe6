/*
 * Tests of the licence and version checks against LicenceServer.Server, run in process on a free
 * localhost port, and of HttpWebClient against a bare HttpListener. Each LicenceTests instance
 * points the ServerUri setting at a new port and builds a server. Only tests that want answers
 * call Start, so the unstarted one sees nothing listening. TestCheckProcess gathers CheckProcess
 * events in a BlockingCollection, and Next takes them in the order they were raised. Direct
 * requests go through SendAndWait, which blocks until a response body or an error arrives.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common.Config;
using Communication.HTTP;
using EntryPoint;
using Utils.Communication;
using Utils.Enums;
using Utils.Helpers;
using Utils.JSON;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A fresh CheckProcess for each test; subscribed under the class's own lock, so that no event
    /// of its first check goes by before the test listens. Left undisposed: its HTTP callbacks may
    /// still run after the events the test waits for.
    /// </summary>
    internal class TestCheckProcess : CheckProcess
    {
        /// <summary>
        /// Events are added on the check's callback threads and taken on the test thread;
        /// BlockingCollection is thread-safe and hands items out first in, first out.
        /// </summary>
        public readonly BlockingCollection<CheckProcessEventArgs> Events = new BlockingCollection<CheckProcessEventArgs>();

        /// <summary>
        /// The constructor is private so that subscription can only happen through Start.
        /// </summary>
        private TestCheckProcess() : base() { }

        public static TestCheckProcess Start()
        {
            lock (_oSync)
            {
                TestCheckProcess process = new TestCheckProcess();
                process.CheckProcessEvent += (sender, e) => process.Events.Add(e);
                return process;
            }
        }

        public CheckProcessEventArgs Next()
        {
            CheckProcessEventArgs e;
            // Waits up to 20 seconds, so a missing event fails the test with a message instead of
            // hanging it.
            Assert.True(Events.TryTake(out e, 20000), "no CheckProcess event");
            return e;
        }
    }

    public class LicenceTests : IDisposable
    {
        private readonly string _updateFile = Path.GetTempFileName();
        private readonly LicenceServer.Server _server;

        public LicenceTests()
        {
            // ServerUri keeps its {0} for the client to fill. The listener prefix stops before it,
            // and HttpListener matches any path that starts with the prefix.
            int port = FreePort();
            TestSettings.Set("ServerUri", "http://localhost:" + port + "/licence/{0}/");
            _server = new LicenceServer.Server("http://localhost:" + port + "/licence/", _updateFile);
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        internal static int FreePort()
        {
            // Port 0 makes the system pick a free port, which is read back and released so the
            // server can take it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static HttpReadResponseStreamEventArgs SendAndWait(HttpRequestBase request)
        {
            HttpReadResponseStreamEventArgs response = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // Intermediate events without an error are ignored. The first response body or the
                // first event carrying an exception sets done; an exception on any other event
                // type leaves response null, so the assertions below fail.
                request.Send((sender, e) =>
                {
                    if (e.Exception != null || e is HttpReadResponseStreamEventArgs)
                    {
                        response = e as HttpReadResponseStreamEventArgs;
                        done.Set();
                    }
                });
                Assert.True(done.WaitOne(20000), "no response");
            }
            Assert.NotNull(response);
            Assert.Null(response.Exception);
            return response;
        }

        [Fact]
        public void FirstRunConnectsThenTheEncryptedLicenceCheckStopsTheApplication()
        {
            _server.Start();
            // Both keys are cleared so that the keys found in the file afterwards can only come
            // from the server's connect reply.
            CfgManager.ComputerKey = Guid.Empty;
            CfgManager.AesCryptoKey = null;

            TestCheckProcess process = TestCheckProcess.Start();
            CheckProcessShowMessage message = Assert.IsType<CheckProcessShowMessage>(process.Next());
            Assert.Equal(CheckProcessMessageType.Error, message.Type);
            Assert.Equal("Licence expired", message.Caption);
            Assert.IsType<CheckProcessStopApplication>(process.Next());

            // The stand-in answers a licence check Expired only when it came encrypted with the key it gave.
            Assert.NotEqual(Guid.Empty, Guid.Parse(TestSettings.InFile("ComputerKey")));
            // A 256-bit key is 32 bytes once decoded from base64.
            Assert.Equal(32, Convert.FromBase64String(TestSettings.InFile("AesCryptoKey")).Length);
            Assert.NotEqual(DateTime.MinValue, CfgManager.LastServerCommunication);
        }

        [Fact]
        public void NothingListeningOnFirstRunSuspendsTheApplication()
        {
            // The server is built but not started, so nothing accepts on the port and the check
            // cannot reach it.
            TestSettings.Unset("LastServerCommunication");
            CfgManager.ComputerKey = Guid.Empty;

            TestCheckProcess process = TestCheckProcess.Start();
            CheckProcessShowMessage message = Assert.IsType<CheckProcessShowMessage>(process.Next());
            Assert.Equal("Licence server unavailable", message.Caption);
            Assert.IsType<CheckProcessSuspendApplication>(process.Next());
        }

        [Fact]
        public void StaleComputerKeyClearsTheAesKey()
        {
            _server.Start();
            // A random computer key is unknown to this new server. An encrypted request under it
            // is answered BadComputerKey, and the test waits for the client to clear its AES key
            // in response.
            CfgManager.ComputerKey = Guid.NewGuid();
            CfgManager.AesCryptoKey = CryptographyHelper.Generate_AES_Key_256();

            TestCheckProcess process = TestCheckProcess.Start();
            // Polls up to 20 seconds, since the clearing happens on the check's own thread.
            Assert.True(SpinWait.SpinUntil(() => CfgManager.AesCryptoKey == null, 20000));
            Assert.Null(TestSettings.InFile("AesCryptoKey"));
        }

        [Fact]
        public void CheckVersionMergesTheServerSettingsOrBringsTheInstaller()
        {
            _server.Start();
            // LatestVersion equals the running version, so the first version check gets settings
            // only. The two settings carry different dates, and the second unsets the interface
            // key.
            File.WriteAllText(_updateFile, "{ \"LatestVersion\": \"" + CfgManager.SoftwareVersion + "\", \"InstallerPath\": \"http://localhost/Setup.exe\", \"Settings\": [" +
                "{ \"Date\": \"2026-05-01T00:00:00Z\", \"Key\": \"Computer_Model\", \"Value\": \"Server model\", \"Operation\": \"Set\", \"File\": \"CfgManager.config\" }," +
                "{ \"Date\": \"2026-06-01T00:00:00Z\", \"Key\": \"MulticastInterfaceIP\", \"Value\": null, \"Operation\": \"Unset\", \"File\": \"CfgManager.config\" } ] }");
            // An empty merge only stores the date, set earlier than both settings, so the server
            // treats both as newer than what the client last received.
            CfgManager.Instance.MergeAppSettings(new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc), new System.Collections.Generic.List<UpdateConfig>());
            CfgManager.ComputerKey = Guid.Empty;
            CfgManager.AesCryptoKey = null;
            // The connect gives the client the computer key and AES key that the encrypted version
            // check needs.
            Assert.IsType<ServerConnectPostData>(SendAndWait(new HttpConnectRequest()).PostData);

            Assert.IsType<ServerUpdateConfigPostData>(SendAndWait(new HttpCheckVersionRequest()).PostData);
            Assert.Equal("Server model", TestSettings.InFile("Computer_Model"));
            Assert.Null(TestSettings.InFile("MulticastInterfaceIP"));
            // LastUpdateConfig becomes the latest date among the merged settings, which is the
            // date the server returned.
            Assert.Equal(new DateTime(2026, 6, 1, 0, 0, 0, DateTimeKind.Utc), CfgManager.LastUpdateConfig);

            HttpCheckVersionRequest older = new HttpCheckVersionRequest() { SoftwareVersion = new Version(1, 0, 0, 0) };
            ServerUpdateSoftwarePostData update = Assert.IsType<ServerUpdateSoftwarePostData>(SendAndWait(older).PostData);
            Assert.Equal("http://localhost/Setup.exe", update.InstallerPath);
            Assert.Empty(update.AppSettings);
        }
    }

    public class HttpWebClientTests : IDisposable
    {
        /// <summary>
        /// One member carries an empty StringValue, to tell an empty text apart from a value that
        /// has no member.
        /// </summary>
        private enum Texts
        {
            [Utils.Attributes.StringValue("")]
            Empty,
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url = "http://localhost:" + LicenceTests.FreePort() + "/";

        public HttpWebClientTests()
        {
            _listener.Prefixes.Add(_url);
            _listener.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// A GET answered with the body, chunked or with its length; returns the last event of the client.
        /// </summary>
        private HttpWebEventArgs Get(string body, bool chunked)
        {
            // Only final events are kept: a read response body, or a got-response event that
            // carries an error.
            BlockingCollection<HttpWebEventArgs> events = new BlockingCollection<HttpWebEventArgs>();
            HttpWebClient client = new HttpWebClient() { Url = _url, Method = HttpWebMethod.GET };
            client.HttpWebEvent += (sender, e) => { if (e is HttpReadResponseStreamEventArgs || (e is HttpGotResponseEventArgs && e.Exception != null)) events.Add(e); };
            // The listener was started in the constructor, so the request waits in its queue until
            // GetContextAsync picks it up.
            client.SendRequestAsync();

            Task<HttpListenerContext> context = _listener.GetContextAsync();
            Assert.True(context.Wait(20000), "no request");
            byte[] data = Encoding.UTF8.GetBytes(body);
            // A chunked reply sends no length; the other reply states its length, which is 0 for
            // an empty body.
            context.Result.Response.SendChunked = chunked;
            if (!chunked)
                context.Result.Response.ContentLength64 = data.Length;
            context.Result.Response.OutputStream.Write(data, 0, data.Length);
            context.Result.Response.Close();

            HttpWebEventArgs last;
            Assert.True(events.TryTake(out last, 20000), "no response");
            return last;
        }

        [Fact]
        public void ChunkedBodyIsReadAndEmptyBodiesReleaseTheirConnection()
        {
            HttpReadResponseStreamEventArgs read = Assert.IsType<HttpReadResponseStreamEventArgs>(Get("chunked body", true));
            Assert.Null(read.Exception);
            Assert.Equal("chunked body", Encoding.UTF8.GetString(read.ResponseData));

            for (int i = 0; i < 3; i++)
                Assert.IsType<System.Runtime.Serialization.SerializationException>(Get("", false).Exception.OriginalException);
        }

        [Fact]
        public void StringValueOfAnEmptyTextOrOfAValueWithoutMember()
        {
            Assert.Equal("", EnumHelper.StringValue(Texts.Empty));
            // Asked twice, so the second call must give the same empty text as the first.
            Assert.Equal("", EnumHelper.StringValue(Texts.Empty));
            // 99 is not a member of HttpWebMethod, so the expected result is null, not the empty
            // text above.
            Assert.Null(EnumHelper.StringValue((HttpWebMethod)99));
        }
    }
}

/*
 * Tests UdpMulticastCom end to end on one node that hears its own multicast. Open writes the
 * settings, including a fresh port, through TestSettings, then attaches handlers that feed three
 * blocking queues. Each test sends, then waits on those queues through Next. xUnit makes a new
 * instance for each test, so the queues start empty each time.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Communication.UDP;
using Communication.UDP.Protocol;
using Xunit;

namespace Tests
{
    /// <summary>
    /// UdpMulticastCom as a caller uses it, with MulticastLoopback on: a node receives and
    /// acknowledges its own messages. Each test opens its sockets on a port of its own.
    /// </summary>
    public class MulticastTests
    {
        /// <summary>
        /// Incremented before each Open, so the first node uses 5201; tests read it afterwards to
        /// address the node just opened.
        /// </summary>
        private static int _port = 5200;

        private class BytesPayload : IPayload
        {
            private readonly byte[] _content;
            public BytesPayload(string content) { _content = Encoding.UTF8.GetBytes(content); }
            public byte[] Datagram { get; private set; }
            public void Encode() { Datagram = _content; }
            public void Decode(byte[] datagram) { Datagram = datagram; }
        }

        private readonly BlockingCollection<string> _received = new BlockingCollection<string>();
        private readonly BlockingCollection<int> _messageAcks = new BlockingCollection<int>();
        private readonly BlockingCollection<int> _pingAcks = new BlockingCollection<int>();

        /// <summary>
        /// Refuses to open a socket unless loopback is the only interface, so that no multicast
        /// of a test leaves the namespace that the README's test command makes.
        /// </summary>
        private UdpMulticastCom Open(int sendCount, bool sendPing, bool showPing)
        {
            // Any interface whose status is anything but Down counts as up, not only those
            // reporting Up.
            NetworkInterface other = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(
                i => i.NetworkInterfaceType != NetworkInterfaceType.Loopback && i.OperationalStatus != OperationalStatus.Down);
            Assert.True(other == null, "Interface " + (other == null ? "" : other.Name) + " is up: run the tests with the README's command"
                + " (dotnet build Proofs.slnx && unshare -n sh -c '...'), never on this machine's network.");

            // All settings are written before the node is constructed and initialized.
            TestSettings.Set("MulticastPort", ++_port);
            TestSettings.Set("MulticastLoopback", true);
            TestSettings.Set("MulticastSendCount", sendCount);
            TestSettings.Set("MulticastSendPing", sendPing);
            TestSettings.Set("MulticastShowPing", showPing);
            TestSettings.Set("MulticastPingPeriod", 200);

            UdpMulticastCom com = new UdpMulticastCom();
            com.OnReceiveEvent += (sender, payload, remoteEP) => _received.Add(Encoding.UTF8.GetString(payload));
            // Acks with no count are dropped, so the queues hold only reported counts.
            com.OnReceiveAckMessageEvent += (sender, count, remoteEP) => { if (count.HasValue) _messageAcks.Add(count.Value); };
            com.OnReceiveAckPingEvent += (sender, count, remoteEP) => { if (count.HasValue) _pingAcks.Add(count.Value); };
            com.Initialize();
            return com;
        }

        private static T Next<T>(BlockingCollection<T> events)
        {
            T item;
            // Waits up to five seconds, then fails the test instead of blocking forever.
            Assert.True(events.TryTake(out item, 5000), "nothing arrived");
            return item;
        }

        [Fact]
        public void MessageSentSeveralTimesArrivesOnceAndItsAckIsCounted()
        {
            using (UdpMulticastCom com = Open(3, false, false))
            {
                com.Send(new BytesPayload("hello group"));

                Assert.Equal("hello group", Next(_received));
                // With a send count of 3, only one delivery and one ack with count 1 are expected.
                Assert.Equal(1, Next(_messageAcks));
                // Gives the repeated sends half a second to produce any extra delivery or ack,
                // which the two Empty checks would catch.
                System.Threading.Thread.Sleep(500);
                Assert.Empty(_received);
                Assert.Empty(_messageAcks);
            }
        }

        [Fact]
        public void PingAcksAreReportedOnlyWithShowPing()
        {
            using (UdpMulticastCom com = Open(1, true, true))
                Assert.Equal(1, Next(_pingAcks));

            // Empties ping acks the first node added after the one that was taken, since it pings
            // every 200 ms.
            while (_pingAcks.TryTake(out int ignored)) { }
            using (UdpMulticastCom com = Open(1, true, false))
            {
                // Five ping periods with ShowPing off must report no ping ack.
                System.Threading.Thread.Sleep(1000);
                Assert.Empty(_pingAcks);
            }
        }

        [Fact]
        public void MessageSentToAnEndPointOrAHostArrives()
        {
            using (UdpMulticastCom com = Open(1, false, false))
            {
                // _port is now this node's port, so the unicast goes straight to it.
                com.Send(new BytesPayload("to an end point"), new IPEndPoint(IPAddress.Loopback, _port));
                Assert.Equal("to an end point", Next(_received));

                com.Send(new BytesPayload("to a host"), "localhost", _port);
                Assert.Equal("to a host", Next(_received));
            }
        }

        [Fact]
        public void DisposeReleasesThePort()
        {
            // An exclusive bind on the same port throws if the disposed node still holds it,
            // failing the test.
            Open(1, false, false).Dispose();
            using (UdpClient client = new UdpClient() { ExclusiveAddressUse = true })
                client.Client.Bind(new IPEndPoint(IPAddress.Any, _port));
        }

        [Fact]
        public void DatagramOutsideTheProtocolIsDroppedAndTheNextMessageArrives()
        {
            using (UdpMulticastCom com = Open(1, false, false))
            using (UdpClient client = new UdpClient())
            {
                IPEndPoint node = new IPEndPoint(IPAddress.Loopback, _port);
                // A three-byte datagram and a 30-byte one with only byte 4 set are sent first; the
                // node must still deliver the real message after them.
                client.Send(new byte[] { 1, 2, 3 }, 3, node);
                byte[] unknownType = new byte[30];
                unknownType[4] = 0x09;
                client.Send(unknownType, unknownType.Length, node);

                com.Send(new BytesPayload("still listening"));
                Assert.Equal("still listening", Next(_received));
            }
        }
    }
}

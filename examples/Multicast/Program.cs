// Example: the caller's part of UdpMulticastCom. Each typed line goes to the multicast group of
// CfgManager.config; what the events report is written on the console.
using System;
using System.Text;
using Communication.UDP;
using Communication.UDP.Protocol;

namespace Multicast
{
    /// <summary>
    /// The caller's own payload: a text message in UTF-8.
    /// </summary>
    public class TextPayload : IPayload
    {
        public string Text { get; set; }
        public byte[] Datagram { get; private set; }

        public void Encode()
        {
            Datagram = Encoding.UTF8.GetBytes(Text);
        }

        public void Decode(byte[] datagram)
        {
            Datagram = datagram;
            Text = Encoding.UTF8.GetString(datagram);
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            using (UdpMulticastCom com = new UdpMulticastCom())
            {
                com.OnReceiveEvent += (sender, payload, remoteEP) =>
                {
                    TextPayload message = new TextPayload();
                    message.Decode(payload);
                    Console.WriteLine("Received from {0}: {1}", remoteEP, message.Text);
                };
                // A null count marks a new message or ping: its acks are counted from 1.
                com.OnReceiveAckMessageEvent += (sender, count, remoteEP) => { if (count.HasValue) Console.WriteLine("Message ack {0} from {1}", count, remoteEP); };
                com.OnReceiveAckPingEvent += (sender, count, remoteEP) => { if (count.HasValue) Console.WriteLine("Ping ack {0} from {1}", count, remoteEP); };
                com.OnSentEvent += (sender, payload, sent) => Console.WriteLine("Sent {0} bytes", sent);
                com.Initialize();

                Console.WriteLine("Type a line to send it to the group; end with Ctrl+D.");
                string line;
                while ((line = Console.ReadLine()) != null)
                    com.Send(new TextPayload() { Text = line });
            }
        }
    }
}

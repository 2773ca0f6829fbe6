/*
 * One-byte payload kinds; UdpMulticast reads byte 4 of a datagram as this type for its log lines.
 */
namespace Communication.UDP.Protocol
{
  enum PayloadType : byte
  {
    Ack = 0x01,

    Message = 0x02,

    Ping = 0x04,
  }
}

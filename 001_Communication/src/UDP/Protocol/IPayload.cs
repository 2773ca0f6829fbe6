/*
 * Contract for a payload that encodes itself into Datagram and decodes itself from received bytes.
 */
namespace Communication.UDP.Protocol
{
  public interface IPayload
  {
    byte[] Datagram { get; }

    void Encode();

    void Decode(byte[] datagram);
  }
}

/*
 * Checks that one received datagram holds exactly one whole stream message and tags the result
 * with the sender's address. The checks run in order: larger than bufferSize, too short for a
 * header, then a header that cannot be parsed or that declares a body longer than the datagram.
 * The first failing check gives a ReceiveResult with that invalid type; otherwise the result wraps
 * a StreamMessage built over the same array.
 */
using System.Net;
using ESFramework.Core;
using ESFramework.Engine.ContractStyle.Stream;
using ReceiveResults;

namespace UdpProtocol
{
    /// <summary>
    /// The datagrams of one sender: each datagram holds one stream message.
    /// </summary>
    internal class UdpSession
    {
        private IStreamContractHelper contractHelper;
        private UserAddress userAddress;
        private int bufferSize;

        public UdpSession(IStreamContractHelper helper, IPEndPoint endPoint, int appServerID, int bufferSize)
        {
            this.contractHelper = helper;
            this.userAddress = new UserAddress(endPoint, appServerID);
            this.bufferSize = bufferSize;
        }

        public ReceiveResult ProcessDatagram(byte[] data)
        {
            if (data.Length > this.bufferSize)
            {
                return new ReceiveResult(this.userAddress, MessageInvalidType.MessageSizeOverflow);
            }
            if (data.Length < this.contractHelper.MessageHeaderLength)
            {
                return new ReceiveResult(this.userAddress, MessageInvalidType.InvalidHeader);
            }
            IStreamMessageHeader header = this.contractHelper.ParseMessageHeader(data, 0);
            // Example: a header length of 8 and a body length of 20 need at least 28 bytes, so a
            // 27-byte datagram is InvalidHeader. Any bytes past 28 are accepted.
            if (header == null || header.MessageBodyLength < 0 || header.HeaderLength + header.MessageBodyLength > data.Length)
            {
                return new ReceiveResult(this.userAddress, MessageInvalidType.InvalidHeader);
            }
            // The whole datagram array is passed, with the body starting at the HeaderLength
            // offset; a zero-length body is passed as null.
            byte[] body = header.MessageBodyLength > 0 ? data : null;
            return new ReceiveResult(this.userAddress, new StreamMessage(header, body, header.HeaderLength, this.userAddress));
        }
    }
}

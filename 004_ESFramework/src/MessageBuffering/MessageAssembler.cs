/*
 * Cuts framed messages out of a byte buffer whose received data starts at offset zero. Bytes
 * written through GetBuffer count only once SetBufferedCount records them; TryReadMessage then
 * takes one header-plus-body frame off the front, or returns null while no complete frame is
 * buffered.
 */
using System;
using ESFramework.SL.Application.Basic;
using ContractSerialization;
using Messaging;

namespace MessageBuffering
{
    internal class MessageAssembler
    {
        private ContractSerializer contractSerializer;
        private byte[] buffer;
        private int bufferedCount = 0;


        public MessageAssembler(int buffSize, ContractSerializer contractHelper)
        {
            buffer = new byte[buffSize];
            this.contractSerializer = contractHelper;
        }

        public byte[] GetBuffer()
        {
            return buffer;
        }

        public int GetBufferedCount()
        {
            return bufferedCount;
        }

        public void SetBufferedCount(int value)
        {
            bufferedCount = value;
        }

        public NetworkMessage TryReadMessage()
        {
            if (bufferedCount < contractSerializer.GetHeaderLength())
            {
                return null;
            }

            var header = this.contractSerializer.ParseHeader(buffer, 0);
            byte[] body = null;

            if (header.MessageBodyLength > 0)
            {
                // Compared with the bytes after the header, so a partial body returns null and
                // leaves the buffer and count untouched for a later call.
                if (header.MessageBodyLength > bufferedCount - contractSerializer.GetHeaderLength())
                {
                    return null;
                }

                // A body length of zero skips this, and the message is built with a null body.
                body = new byte[header.MessageBodyLength];
                System.Buffer.BlockCopy(buffer, contractSerializer.GetHeaderLength(), body, 0, header.MessageBodyLength);
            }

            int messageLength = contractSerializer.GetHeaderLength() + header.MessageBodyLength;

            // Leftover bytes move to the front: with an 8-byte header, a 20-byte body and 40 bytes
            // buffered, 12 bytes go to offset 0 and the count becomes 12.
            if (bufferedCount > messageLength)
            {
                System.Buffer.BlockCopy(buffer, messageLength, buffer, 0, bufferedCount - messageLength);
            }

            bufferedCount = bufferedCount - messageLength;

            return new NetworkMessage(header, body, 0);
        }
    }
}

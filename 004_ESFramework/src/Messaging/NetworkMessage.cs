/*
 * Pairs a stream message header with a body buffer and an offset into it, so a body can sit inside
 * a larger received array without being copied out. ToBytes writes the header and then copies
 * MessageBodyLength bytes from that offset into one packet sized from the header's two lengths.
 */
using System;



namespace Messaging
{
    /// <summary>
    /// 定制响应
    /// </summary>
    internal class NetworkMessage
    {
        public NetworkMessage(ESFramework.SL.StreamMessageHeader msgHeader, byte[] _body, int _bodyOffset)
        {
            this._msgHeader = msgHeader;
            this._body = _body;
            this._bodyOffset = _bodyOffset;
        }
        //响应消息头
        private ESFramework.SL.StreamMessageHeader _msgHeader;
        //响应字节数组
        private byte[] _body;
        //响应字节数组偏移量
        private int _bodyOffset = 0;

        public ESFramework.SL.StreamMessageHeader GetHeader()
        {
            return this._msgHeader;
        }

        public byte[] GetBody()
        {
            return this._body;
        }
        /// <summary>
        /// 替换原始消息体
        /// </summary>
        public void SetBody(byte[] body)
        {
            this._body = body;
        }

        public int GetBodyOffset()
        {
            return this._bodyOffset;
        }
        public void SetBodyOffset(int offset)
        {
            this._bodyOffset = offset;
        }

        /// <summary>
        /// 获取信息总长度
        /// </summary>
        public int GetTotalLength()
        {
            // Computed from the header, not from the body array, so it does not change when
            // SetBody swaps the buffer.
            return this._msgHeader.HeaderLength + this._msgHeader.MessageBodyLength;
        }
        /// <summary>
        /// 获取Header信息及Body信息
        /// </summary>
        public byte[] ToBytes()
        {
            byte[] packages = new byte[this._msgHeader.HeaderLength + this._msgHeader.MessageBodyLength];
            this._msgHeader.ToStream(packages, 0);
            // With a zero body length the body array is never read, so it may then be null.
            if (this._msgHeader.MessageBodyLength > 0)
            {
                // The header fills the array from index 0, so the body starts at HeaderLength; a
                // 20-byte header and 5-byte body give a 25-byte array with the body at 20..24.
                Buffer.BlockCopy(this._body, this._bodyOffset, packages, this._msgHeader.HeaderLength, this._msgHeader.MessageBodyLength);
            }
            return packages;
        }

        public override string ToString()
        {
            return string.Format(StringCodec.FromBase64Unicode("TQBlAHMAcwBhAGcAZQBUAHkAcABlADoAewAwAH0ALABVAHMAZQByAEkARAA6AHsAMQB9ACwARABlAHMAdABVAHMAZQByAEkARAA6AHsAMgB9AA=="), this._msgHeader.MessageType, this._msgHeader.UserID, this._msgHeader.DestUserID);
        }
    }
}

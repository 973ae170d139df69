/*
 * Represents a binary message as a header plus a body window (array, offset and length) into a
 * byte array, and flattens both into one contiguous buffer for sending. The header's
 * MessageBodyLength alone decides the body length. The constructors size or drop the body by it,
 * and GetMessageLength and ToStream count and copy by it. Clone is shallow, so a clone shares its
 * header, body buffer and source with the original.
 */
using System;

using ESBasic;

namespace ESFramework.Engine.ContractStyle.Stream
{
    /// <summary>
    /// 基于流(二进制)的消息.
    /// 非线程安全.
    /// </summary>
    [Serializable]
    public class StreamMessage : Core.IMessage
    {
        private Core.IUserAddress source;//消息的来源地址
        private IStreamMessageHeader header;
        private DataBuffer body;        
        
        /// <summary>
        /// 构造器.
        /// </summary>
        /// <param name="msgHeader">消息头</param>
        /// <param name="_body">消息体</param>
        /// <param name="bodyOffset">表示_body中的有效起始位置</param>
        /// <param name="source">消息的来源地址</param>
        public StreamMessage(IStreamMessageHeader msgHeader, byte[] _body, int bodyOffset, Core.IUserAddress source)
        {
            this.header = msgHeader;
            this.source = source;
            if (_body != null)
            {
                // The window starts at bodyOffset and spans the header's MessageBodyLength bytes.
                // A null array leaves body null.
                body = new DataBuffer(_body, bodyOffset, msgHeader.MessageBodyLength);
            }   
        }

        public StreamMessage(IStreamMessageHeader msgHeader, DataBuffer _body, Core.IUserAddress source)
        {
            this.header = msgHeader;
            this.body = _body;
            this.source = source;
            // A zero body length discards any buffer passed in, so an empty message always has a
            // null body.
            if (this.header.MessageBodyLength == 0)
            {
                this.body = null;
            }      
        }

        #region IMessage成员

        /// <summary>
        /// 消息的来源地址
        /// </summary>
        public Core.IUserAddress SourceAddress
        {
            get { return this.source; }
        }

        /// <summary>
        /// 消息的头
        /// </summary>
        public Core.IMessageHeader Header
        {
            get { return this.header; }
        }

        /// <summary>
        /// 消息流头.
        /// </summary>
        public IStreamMessageHeader StreamMessageHeader
        {
            get
            {
                return this.header;
            }

            set
            {
                this.header = value;
            }
        }

        public DataBuffer Body
        {
            get
            {
                return body;
            }
            set
            {
                this.body = value;
            }
        }

        public int GetMessageLength()
        {
            // For example, a 12-byte header with a 100-byte body gives 112.
            return this.header.HeaderLength + this.header.MessageBodyLength;
        }

        /// <summary>
        /// 转化成字节数组用于通过Socket传输.
        /// </summary>
        public byte[] ToStream()
        {
            // The buffer is sized from the header lengths, not from body.Data, so only
            // MessageBodyLength bytes of the body are sent.
            byte[] rawData = new byte[this.header.HeaderLength + this.header.MessageBodyLength];            
                       
            // The header is written from offset 0; the body bytes follow, starting at
            // HeaderLength.
            this.header.ToStream(rawData, 0);
            // This guard skips the copy for an empty body, where body is null.
            if (this.header.MessageBodyLength > 0)
            {
                Buffer.BlockCopy(this.body.Data, this.body.Offset, rawData, this.header.HeaderLength, this.header.MessageBodyLength);
            }                
            return rawData;
        }

        /// <summary>
        /// 浅拷贝.
        /// </summary>
        public object Clone()
        {
            // A shared header object that is changed afterwards changes both messages, but
            // assigning a new header or body to the clone replaces only the clone's reference.
            return this.MemberwiseClone();
        }

        #endregion

        public override string ToString()
        {
            // The format arguments are the header's MessageType, UserID and DestUserID.
            return string.Format(StringLookup.DecodeBase64Unicode("TQBlAHMAcwBhAGcAZQBUAHkAcABlADoAewAwAH0ALABVAHMAZQByAEkARAA6AHsAMQB9ACwARABlAHMAdABVAHMAZQByAEkARAA6AHsAMgB9AA=="), this.header.MessageType, this.header.UserID, this.header.DestUserID);
        }
    }
}

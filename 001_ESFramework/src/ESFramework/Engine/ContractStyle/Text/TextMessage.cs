/*
 * Wraps a string body with its header and source address. The header's StringEncoder turns the
 * text into bytes for sending, and Content can be replaced at any time.
 */
using System;

namespace ESFramework.Engine.ContractStyle.Text
{
    [Serializable]
    public class TextMessage : Core.IMessage
    {
        private string content;//消息的正文
        private Core.IMessageHeader header;//消息的头
        private Core.IUserAddress source;
        
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="msg">消息的正文</param>
        public TextMessage(Core.IMessageHeader msgHeader, string msg, Core.IUserAddress source)
        {
            this.header = msgHeader;
            this.content = msg;
            this.source = source;
        }

        public string Content
        {
            get
            {
                return this.content;
            }
            set
            {
                this.content = value;
            }
        }

        #region IMessage 成员

        public Core.IMessageHeader Header
        {
            get { return this.header; }
        }

        public Core.IUserAddress SourceAddress
        {
            get { return this.source; }
        }

        public int GetMessageLength()
        {
            // This counts characters, not encoded bytes. For example, 3 characters that encode to
            // 6 bytes give 3 here but a 6-byte array from ToStream.
            return this.content.Length;
        }

        public byte[] ToStream()
        {
            // Only the content is encoded; no header bytes are written into the returned array.
            return this.header.StringEncoder.GetBytesFromStr(this.content);
        }

        /// <summary>
        /// 浅拷贝.
        /// </summary>
        public object Clone()
        {
            // The clone shares the header and source objects. Reassigning Content on the clone
            // leaves the original's text unchanged.
            return this.MemberwiseClone();
        }

        #endregion

        public override string ToString()
        {
            // This uses the same format as StreamMessage, with the header's MessageType, UserID
            // and DestUserID as arguments.
            return string.Format(StringLookup.DecodeBase64Unicode("TQBlAHMAcwBhAGcAZQBUAHkAcABlADoAewAwAH0ALABVAHMAZQByAEkARAA6AHsAMQB9ACwARABlAHMAdABVAHMAZQByAEkARAA6AHsAMgB9AA=="), this.header.MessageType, this.header.UserID, this.header.DestUserID);
        }
    }
}

/*
 * Holds the routing header of a stream message and turns it into, and back from, a fixed 78-byte
 * block. ToStream writes the fields at fixed offsets and ParseHeader reads the same offsets, so
 * the two must be changed together. Each ID takes a 32-byte slot: WriteID pads it with zeros, and
 * ReadID stops at the first zero or at the slot's end. Both slots use the same string encoder that
 * StringEncoder exposes.
 */
using System;
using ESFramework.Core;
using ESFramework.Engine.ContractStyle.Stream;

namespace ESPlus.Core
{
    /// <summary>
    /// 流消息头，定长78字节：StartToken(2)、MessageType(4)、MessageID(4)、MessageBodyLength(4)、
    /// UserID(32)、DestUserID(32)。整数用BitConverter写，ID为UTF-8并以0补足。
    /// </summary>
    [Serializable]
    public class StreamMessageHeader : IStreamMessageHeader
    {
        /// <summary>
        /// Written first in each header; ParseHeader rejects a block whose first two bytes do not
        /// read back as this value.
        /// </summary>
        public const ushort StartToken = 0x5E5E;
        public const int HeaderLength = 78;
        private const int IDLength = 32;

        private ushort startToken = StartToken;
        private int messageType;
        private int messageID;
        private int messageBodyLength;
        private string userID;
        private string destUserID;

        public StreamMessageHeader(string _userID, int _messageType, int _bodyLength, string _destID, int _messageID)
        {
            this.userID = _userID;
            this.messageType = _messageType;
            this.messageBodyLength = _bodyLength;
            this.destUserID = _destID;
            this.messageID = _messageID;
        }

        /// <summary>
        /// 解析消息头；起始标志不符时返回null。
        /// </summary>
        public static StreamMessageHeader ParseHeader(byte[] data, int offset)
        {
            // Precondition: at least HeaderLength bytes from offset, since the reads below reach
            // up to offset + 77.
            if (BitConverter.ToUInt16(data, offset) != StartToken)
            {
                return null;
            }
            // Arguments follow the constructor's order, not the byte order: user ID at 14, type at
            // 2, body length at 10, destination ID at 46, message ID at 6.
            return new StreamMessageHeader(ReadID(data, offset + 14), BitConverter.ToInt32(data, offset + 2), BitConverter.ToInt32(data, offset + 10),
                ReadID(data, offset + 14 + IDLength), BitConverter.ToInt32(data, offset + 6));
        }

        ushort IStreamMessageHeader.StartToken
        {
            get { return this.startToken; }
            set { this.startToken = value; }
        }

        int IStreamMessageHeader.HeaderLength
        {
            get { return HeaderLength; }
        }

        public int MessageBodyLength
        {
            get { return this.messageBodyLength; }
            set { this.messageBodyLength = value; }
        }

        public string UserID
        {
            get { return this.userID; }
            set { this.userID = value; }
        }

        public string DestUserID
        {
            get { return this.destUserID; }
            set { this.destUserID = value; }
        }

        public int MessageType
        {
            get { return this.messageType; }
            set { this.messageType = value; }
        }

        public int MessageID
        {
            get { return this.messageID; }
            set { this.messageID = value; }
        }

        public IStringEncoder StringEncoder
        {
            get { return DefaultStringEncoder.Instance; }
        }

        public byte[] ToStream()
        {
            byte[] buff = new byte[HeaderLength];
            this.ToStream(buff, 0);
            return buff;
        }

        public void ToStream(byte[] buff, int offset)
        {
            // BitConverter uses the machine's byte order, so both ends must share it for the
            // integers to read back.
            Buffer.BlockCopy(BitConverter.GetBytes(this.startToken), 0, buff, offset, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(this.messageType), 0, buff, offset + 2, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(this.messageID), 0, buff, offset + 6, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(this.messageBodyLength), 0, buff, offset + 10, 4);
            WriteID(this.userID, buff, offset + 14);
            WriteID(this.destUserID, buff, offset + 14 + IDLength);
        }

        public object Clone()
        {
            // Shallow copy: each field is copied, and the two ID strings are shared between the
            // copies.
            return this.MemberwiseClone();
        }

        private static void WriteID(string id, byte[] buff, int offset)
        {
            byte[] bytes = DefaultStringEncoder.Instance.GetBytesFromStr(id);
            // The limit is in encoded bytes, not characters, so a shorter string of multi-byte
            // characters can still exceed 32.
            if (bytes.Length > IDLength)
            {
                throw new ArgumentException("An ID of more than 32 bytes does not fit the header: " + id);
            }
            Buffer.BlockCopy(bytes, 0, buff, offset, bytes.Length);
            // Zeroing the rest matters when buff is reused: leftover bytes from an earlier, longer
            // ID would otherwise be read back by ReadID as part of this one.
            Array.Clear(buff, offset + bytes.Length, IDLength - bytes.Length);
        }

        private static string ReadID(byte[] data, int offset)
        {
            int count = 0;
            // A 32-byte ID has no terminating zero, so the count limit ends the scan; an all-zero
            // slot yields a zero-length read.
            while (count < IDLength && data[offset + count] != 0)
            {
                count++;
            }
            return DefaultStringEncoder.Instance.GetStrFromStream(data, offset, count);
        }
    }
}

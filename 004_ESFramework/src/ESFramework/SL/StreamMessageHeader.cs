/*
 * Holds a message's routing fields and converts them to and from the fixed wire layout. One
 * constructor builds a header for sending, and the other parses one from received bytes. ToStream
 * writes the fields out, and ReadID and WriteID handle the fixed-width ID fields. MessageType and
 * MessageBodyLength can be set after construction; the two IDs and MessageID cannot.
 */
using System;
using Text;

namespace ESFramework.SL
{
    /// <summary>
    /// Fixed 78-byte header: StartToken (2), MessageType (4), MessageID (4), MessageBodyLength (4),
    /// UserID (32) and DestUserID (32). Integers go through BitConverter; the two IDs are UTF-8,
    /// zero-padded, and an empty field reads back as "".
    /// </summary>
    internal class StreamMessageHeader
    {
        /// <summary>
        /// 0x5E5E has equal high and low bytes, so it comes out the same in either byte order.
        /// </summary>
        private const ushort StartToken = 0x5E5E;
        private const int IDLength = 32;
        /// <summary>
        /// With 2 + 4 + 4 + 4 bytes before them, UserID starts at offset 14 and DestUserID at 46,
        /// the offsets that ReadID and WriteID are given.
        /// </summary>
        internal const int Length = 2 + 4 + 4 + 4 + IDLength + IDLength;

        private int messageType;
        private int messageID;
        private int messageBodyLength;
        private string userID;
        private string destUserID;

        /// <summary>
        /// No check is made here: an ID longer than 32 bytes only fails when ToStream writes it.
        /// </summary>
        public StreamMessageHeader(string _userID, int _messageType, int _messageBodyLength, string _destUserID, int _messageID)
        {
            userID = _userID;
            messageType = _messageType;
            messageBodyLength = _messageBodyLength;
            destUserID = _destUserID;
            messageID = _messageID;
        }

        /// <summary>
        /// Reads a header from the buffer; the start token is not checked.
        /// </summary>
        public StreamMessageHeader(byte[] buffer, int offset)
        {
            // Each offset skips the 2-byte token: type at +2, ID at +6, body length at +10.
            messageType = BitConverter.ToInt32(buffer, offset + 2);
            messageID = BitConverter.ToInt32(buffer, offset + 6);
            messageBodyLength = BitConverter.ToInt32(buffer, offset + 10);
            userID = ReadID(buffer, offset + 14);
            destUserID = ReadID(buffer, offset + 14 + IDLength);
        }

        public int HeaderLength
        {
            get
            {
                return Length;
            }
        }

        public int MessageType
        {
            get
            {
                return messageType;
            }
            set
            {
                messageType = value;
            }
        }

        public int MessageID
        {
            get
            {
                return messageID;
            }
        }

        public int MessageBodyLength
        {
            get
            {
                return messageBodyLength;
            }
            set
            {
                messageBodyLength = value;
            }
        }

        public string UserID
        {
            get
            {
                return userID;
            }
        }

        public string DestUserID
        {
            get
            {
                return destUserID;
            }
        }

        /// <summary>
        /// Writes the 78 header bytes at offset; the buffer must hold them.
        /// </summary>
        public void ToStream(byte[] buffer, int offset)
        {
            // BitConverter uses the machine's byte order both here and in the parsing constructor,
            // so the integers match only between machines with the same order.
            Buffer.BlockCopy(BitConverter.GetBytes(StartToken), 0, buffer, offset, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(messageType), 0, buffer, offset + 2, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(messageID), 0, buffer, offset + 6, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(messageBodyLength), 0, buffer, offset + 10, 4);
            WriteID(userID, buffer, offset + 14);
            WriteID(destUserID, buffer, offset + 14 + IDLength);
        }

        private static void WriteID(string id, byte[] buffer, int offset)
        {
            // A null ID is written like "", as 32 zero bytes.
            byte[] bytes = Utf8TextEncoder.GetInstance().Encode(id);
            // The limit is counted in encoded bytes. Thirty-two ASCII letters fit, but 11
            // three-byte characters (33 bytes) throw.
            if (bytes.Length > IDLength)
            {
                throw new ArgumentException("An ID longer than 32 bytes does not fit the header: " + id);
            }
            Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
            // Zeroing the rest matters when a buffer is reused. Writing "ab" over an old "abcd"
            // leaves "ab" and zeros, not "abcd".
            Array.Clear(buffer, offset + bytes.Length, IDLength - bytes.Length);
        }

        private static string ReadID(byte[] buffer, int offset)
        {
            int count = 0;
            // Reading stops at the first zero byte or after 32 bytes. A full 32-byte ID needs no
            // terminator, and an ID cannot contain a zero byte.
            while (count < IDLength && buffer[offset + count] != 0)
            {
                count++;
            }
            return Utf8TextEncoder.GetInstance().Decode(buffer, offset, count);
        }
    }
}

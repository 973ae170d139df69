/*
 * Shared base for contract helpers. Derived classes supply the format, the five-argument
 * CreateMessage and ParseBody, and this class adds message ID numbering, reply headers and string
 * encoding through DefaultStringEncoder.Instance.
 */
using System.Threading;
using ESFramework.Core;

namespace ESPlus.Core
{
    /// <summary>
    /// 契约辅助类的基类
    /// </summary>
    public abstract class BasePlusContractHelper : IPlusContractHelper
    {
        /// <summary>
        /// Static, so it is shared by every instance of every derived type. Interlocked.Increment
        /// gives unique IDs across threads, starting at 1, and wraps to negative after
        /// int.MaxValue.
        /// </summary>
        private static int lastMessageID = 0;

        public abstract ContractFormatStyle ContractFormatStyle { get; }

        public abstract IMessage CreateMessage<TBody>(string userID, int messageType, TBody body, string destID, int messageID) where TBody : class;

        public abstract TBody ParseBody<TBody>(IMessage msg) where TBody : class, new();

        public IMessage CreateMessage<TBody>(string userID, int messageType, TBody body, string destID) where TBody : class
        {
            return this.CreateMessage<TBody>(userID, messageType, body, destID, Interlocked.Increment(ref lastMessageID));
        }

        public IMessage CreateMessage<TBody>(IMessageHeader header, TBody body) where TBody : class
        {
            // Reuses the header's message ID instead of drawing a new one, so a reply built from a
            // swapped request header carries the request's ID.
            return this.CreateMessage<TBody>(header.UserID, header.MessageType, body, header.DestUserID, header.MessageID);
        }

        public IMessageHeader CloneAndOverturnSourceDest(IMessageHeader header)
        {
            // Cloning leaves the request header untouched; only the copy gets its source and
            // destination swapped.
            IMessageHeader result = (IMessageHeader)header.Clone();
            result.UserID = header.DestUserID;
            result.DestUserID = header.UserID;
            return result;
        }

        public string GetStrFromStream(byte[] stream, int offset, int len)
        {
            return DefaultStringEncoder.Instance.GetStrFromStream(stream, offset, len);
        }

        public byte[] GetBytesFromStr(string ss)
        {
            return DefaultStringEncoder.Instance.GetBytesFromStr(ss);
        }
    }
}

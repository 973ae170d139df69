/*
 * Extends the framework contract helper with the format style in use, with factories that build a
 * message from sender, message type, typed body and destination, and with header cloning that
 * swaps both ends.
 */
using ESFramework.Core;

namespace ESPlus.Core
{
    /// <summary>
    /// ESPlus的契约辅助接口
    /// </summary>
    public interface IPlusContractHelper : IContractHelper
    {
        ContractFormatStyle ContractFormatStyle { get; }

        /// <summary>
        /// 创建消息，使用新的MessageID。
        /// </summary>
        IMessage CreateMessage<TBody>(string userID, int messageType, TBody body, string destID) where TBody : class;
        IMessage CreateMessage<TBody>(string userID, int messageType, TBody body, string destID, int messageID) where TBody : class;

        /// <summary>
        /// 复制消息头，并交换UserID与DestUserID（MessageID不变）。
        /// </summary>
        IMessageHeader CloneAndOverturnSourceDest(IMessageHeader header);
    }
}

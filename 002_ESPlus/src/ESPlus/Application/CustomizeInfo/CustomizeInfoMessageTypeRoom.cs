/*
 * Custom-information message types, stored as offsets 1 to 6 from start key 200. After the base
 * Initialize they become 201 to 206, and the room's range covers exactly those types.
 */
using ESPlus.Core;

namespace ESPlus.Application.CustomizeInfo
{
    /// <summary>
    /// 自定义信息的消息类型（与客户端的房间相同：200起，Information 201 ... Ack 206）。
    /// </summary>
    public class CustomizeInfoMessageTypeRoom : BaseMessageTypeRoom
    {
        public CustomizeInfoMessageTypeRoom() : base(200)
        {
        }

        public int Information { get; set; } = 1;
        public int Broadcast { get; set; } = 2;
        public int Request { get; set; } = 3;
        public int Response { get; set; } = 4;
        public int InformationNeedAck { get; set; } = 5;
        public int Ack { get; set; } = 6;
    }
}

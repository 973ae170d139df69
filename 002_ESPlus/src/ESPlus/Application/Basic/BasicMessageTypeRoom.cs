/*
 * Lists the basic-function message types as offsets 1 to 16 from a start key of 100. After the
 * base Initialize adds the start key, they become 101 to 116.
 */
using ESPlus.Core;

namespace ESPlus.Application.Basic
{
    /// <summary>
    /// 基础功能的消息类型（与客户端的房间相同：100起，GetMyIPE 101 ... Logon 116）。
    /// </summary>
    public class BasicMessageTypeRoom : BaseMessageTypeRoom
    {
        public BasicMessageTypeRoom() : base(100)
        {
        }

        /// <summary>
        /// Each value stays a relative offset until Initialize runs. Changing one changes the
        /// absolute message type it maps to, which must stay the same on client and server.
        /// </summary>
        public int GetMyIPE { get; set; } = 1;
        public int Broadcast { get; set; } = 2;
        public int Logout { get; set; } = 3;
        public int HeartBeat { get; set; } = 4;
        public int BeingPushedOutNotify { get; set; } = 5;
        public int TimeoutNotify { get; set; } = 6;
        public int HaveLogonNotify { get; set; } = 7;
        public int KickOut { get; set; } = 8;
        public int BeingKickedOutNotify { get; set; } = 9;
        public int FriendNotify { get; set; } = 10;
        public int GroupMemberNotify { get; set; } = 11;
        public int GetAllOnlineUsers { get; set; } = 12;
        public int QueryOnline { get; set; } = 13;
        public int GetFriends { get; set; } = 14;
        public int GetAllOnlineGroupmates { get; set; } = 15;
        public int Logon { get; set; } = 16;
    }
}

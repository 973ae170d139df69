using System.Collections.Generic;

namespace ESPlus.Core.Server
{
    /// <summary>
    /// 好友的来源。没有提供时，每个在线用户都是其他在线用户的好友。
    /// </summary>
    public interface IFriendsManager
    {
        /// <summary>
        /// 该用户的全部好友（包括离线的）
        /// </summary>
        List<string> GetFriendsList(string userID);
    }
}

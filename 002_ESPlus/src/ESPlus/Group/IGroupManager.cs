using System.Collections.Generic;

namespace ESPlus.Group
{
    /// <summary>
    /// 分组管理器
    /// </summary>
    public interface IGroupManager
    {
        /// <summary>
        /// 分组的全部成员
        /// </summary>
        List<string> GetMemberList(string groupID);

        /// <summary>
        /// 与该用户同在某个分组中的全部用户
        /// </summary>
        List<string> GetGroupmates(string userID);
    }
}

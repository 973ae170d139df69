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
    }
}

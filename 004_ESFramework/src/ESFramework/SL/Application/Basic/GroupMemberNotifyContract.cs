/*
 * Reports a group member's change of online state, pairing the member's user ID with a connected
 * flag; it mirrors the friend notice but for groupmates.
 */
namespace ESFramework.SL.Application.Basic
{
    public class GroupMemberNotifyContract
    {
        private string memberID;
        /// <summary>
        /// Defaults to true unless set through the constructor or setter; the default constructor
        /// leaves memberID null.
        /// </summary>
        private bool connected = true;
        /// <summary>
        /// 缺省构造器.
        /// </summary>
        public GroupMemberNotifyContract()
        {
        }
        /// <summary>
        /// 构造器.
        /// </summary>
        public GroupMemberNotifyContract(string userID, bool _connected)
        {
            memberID = userID;
            connected = _connected;
        }
        public string MemberID
        {
            get
            {
                return memberID;
            }
            set
            {
                memberID = value;
            }
        }
        /// <summary>
        /// 用户是否在线.
        /// </summary>
        public bool Connected
        {
            get
            {
                return connected;
            }
            set
            {
                connected = value;
            }
        }
    }
}

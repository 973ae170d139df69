/*
 * Reports a friend's change of online state: the friend's user ID plus a flag that is true when
 * connected.
 */
namespace ESFramework.SL.Application.Basic
{
    public class FriendNotifyContract
    {
        /// <summary>
        /// Left null by the default constructor until FriendUserID is set.
        /// </summary>
        private string friendUserID;
        /// <summary>
        /// Defaults to true, so an instance built without arguments reads as a connection notice.
        /// </summary>
        private bool connected = true;
        /// <summary>
        /// 缺省构造器.
        /// </summary>
        public FriendNotifyContract()
        {
        }
        /// <summary>
        /// 构造器.
        /// </summary>
        public FriendNotifyContract(string friendID, bool _connected)
        {
            friendUserID = friendID;
            connected = _connected;
        }
        /// <summary>
        /// 好友的ID.
        /// </summary>
        public string FriendUserID
        {
            get
            {
                return friendUserID;
            }
            set
            {
                friendUserID = value;
            }
        }
        /// <summary>
        /// 好友是否在线.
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

/*
 * Handles the basic message types on the server: logon, logout, the sender's own address, online
 * lists, friend and groupmate lists, online queries, kick-out and broadcast. Collaborators are set
 * through the setters, and Initialize must run after them. Initialize hooks user manager events
 * that send online and offline notices to friends and groupmates, and that notify and then close
 * pushed-out or timed-out sessions. ProcessMessage chooses a branch by message type. Branches that
 * build a response are answered with the request's type and ID, with source and destination
 * swapped; the other branches return null.
 */
using System.Collections.Generic;
using ESFramework;
using ESFramework.Core;
using ESFramework.Engine.Tcp.Server;
using ESFramework.Server;
using ESFramework.Server.UserManagement;
using ESPlus.Core;
using ESPlus.Core.Server;
using ESPlus.Group;

namespace ESPlus.Application.Basic.Server
{
    /// <summary>
    /// 基础功能消息处理器：登录、注销、心跳、在线查询、踢人、广播，以及上下线等通知。
    /// </summary>
    public class BasicMessageProcesser : IMessageProcesser
    {
        private IPlusContractHelper plusContractHelper = null;
        public IPlusContractHelper PlusContractHelper
        {
            set { this.plusContractHelper = value; }
        }
        private BasicMessageTypeRoom basicMessageTypeRoom = null;
        public BasicMessageTypeRoom BasicMessageTypeRoom
        {
            set { this.basicMessageTypeRoom = value; }
        }
        private IBasicBusinessHandler basicBusinessHandler = null;
        public IBasicBusinessHandler BasicBusinessHandler
        {
            set { this.basicBusinessHandler = value; }
        }
        private IUserManager userManager = null;
        public IUserManager UserManager
        {
            set { this.userManager = value; }
        }
        private IRegularSender regularSender = null;
        public IRegularSender RegularSender
        {
            set { this.regularSender = value; }
        }
        private ITcpServerEngine tcpServerEngine = null;
        public ITcpServerEngine TcpServerEngine
        {
            set { this.tcpServerEngine = value; }
        }
        /// <summary>
        /// 为null时，每个在线用户都是其他在线用户的好友。
        /// </summary>
        private IFriendsManager friendsManager = null;
        public IFriendsManager FriendsManager
        {
            set { this.friendsManager = value; }
        }
        /// <summary>
        /// 为null时，没有分组。
        /// </summary>
        private IGroupManager groupManager = null;
        public IGroupManager GroupManager
        {
            set { this.groupManager = value; }
        }

        /// <summary>
        /// 在设置好各属性之后调用：订阅用户管理器的事件，以发出通知。
        /// </summary>
        public void Initialize()
        {
            // Connect and disconnect both notify friends first, then groupmates. The user's own ID
            // is taken out of each recipient list.
            this.userManager.SomeOneConnected += delegate(UserData data) { this.NotifyFriends(data.UserID, true); this.NotifyGroupmates(data.UserID, true); };
            this.userManager.SomeOneDisconnected += delegate(UserData data) { this.NotifyFriends(data.UserID, false); this.NotifyGroupmates(data.UserID, false); };
            // For a pushed-out or timed-out user, only that user's session gets the notice, and
            // its connection is then closed.
            this.userManager.SomeOneBeingPushedOut += delegate(UserData data) { this.NotifyAndClose(data, this.basicMessageTypeRoom.BeingPushedOutNotify); };
            this.userManager.SomeOneTimeOuted += delegate(UserData data) { this.NotifyAndClose(data, this.basicMessageTypeRoom.TimeoutNotify); };
        }

        public bool CanProcess(int messageType)
        {
            // Works only after the room's Initialize has made its keys absolute. Before that,
            // maxKey is 0, so no positive type matches.
            return this.basicMessageTypeRoom.Contains(messageType);
        }

        public IMessage ProcessMessage(IMessage message)
        {
            string userID = message.Header.UserID;
            int messageType = message.Header.MessageType;
            object response = null;
            if (messageType == this.basicMessageTypeRoom.Logon)
            {
                // A logon always gets a reply, whether it succeeds or fails.
                response = new ResLogonContract(this.Logon(message));
            }
            else if (messageType == this.basicMessageTypeRoom.Logout)
            {
                // Logout gets no reply; the user named in the header is unregistered.
                this.userManager.UnregisterUser(userID);
            }
            else if (messageType == this.basicMessageTypeRoom.GetMyIPE)
            {
                // The cast requires the source address to be a UserAddress. The reply gives the IP
                // and port as the server sees them.
                UserAddress address = (UserAddress)message.SourceAddress;
                response = new UserIpeResContract(address.Ipe.Address.ToString(), address.Ipe.Port);
            }
            else if (messageType == this.basicMessageTypeRoom.GetAllOnlineUsers)
            {
                response = new ResUsersContract(this.userManager.GetOnlineUserList());
            }
            else if (messageType == this.basicMessageTypeRoom.GetFriends)
            {
                List<string> friends = this.GetFriends(userID);
                // With JustOnline, the list is filtered through the user manager. Otherwise the
                // full list is returned, which includes offline friends only when a friends
                // manager is set.
                response = new ResUsersContract(this.plusContractHelper.ParseBody<ReqFriendsContract>(message).JustOnline ? this.userManager.SelectOnlineUserFrom(friends) : friends);
            }
            else if (messageType == this.basicMessageTypeRoom.GetAllOnlineGroupmates)
            {
                response = new ResUsersContract(this.GetOnlineGroupmates(userID));
            }
            else if (messageType == this.basicMessageTypeRoom.QueryOnline)
            {
                response = new ResOnlineContract(this.userManager.IsUserOnLine(this.plusContractHelper.ParseBody<QueryOnlineContract>(message).UserID));
            }
            else if (messageType == this.basicMessageTypeRoom.KickOut)
            {
                // When no user data comes back for the target, nothing happens. Either way, the
                // requester gets no reply.
                UserData target = this.userManager.GetUserData(this.plusContractHelper.ParseBody<KickOutContract>(message).UserBeKickedOut);
                if (target != null)
                {
                    // The target is unregistered first, then sent BeingKickedOutNotify, and then
                    // its connection is closed.
                    this.userManager.UnregisterUser(target.UserID);
                    this.NotifyAndClose(target, this.basicMessageTypeRoom.BeingKickedOutNotify);
                }
            }
            else if (messageType == this.basicMessageTypeRoom.Broadcast)
            {
                // The request itself, not a new message, is posted to every online user except the
                // sender. The sender gets no reply.
                List<string> others = this.userManager.GetOnlineUserList();
                others.Remove(userID);
                this.regularSender.PostMessage(message, others);
            }
            // HeartBeat：每条消息都已激活该用户，无须回复。
            if (response == null)
            {
                return null;
            }
            return this.plusContractHelper.CreateMessage(this.plusContractHelper.CloneAndOverturnSourceDest(message.Header), response);
        }

        private LogonResult Logon(IMessage message)
        {
            ReqLogonContract contract = this.plusContractHelper.ParseBody<ReqLogonContract>(message);
            string userID = message.Header.UserID;
            // Credentials are checked first, so a failed check returns before the relogon rule is
            // considered.
            if (!this.basicBusinessHandler.VerifyUser(contract.SystemToken, userID, contract.Password))
            {
                return LogonResult.ErrorUserOrPassword;
            }
            // Under IgnoreNew, an online user keeps its session and the new logon is refused. In
            // other modes RegisterUser is reached, and the user manager decides what happens to
            // the old session.
            if (this.userManager.RelogonMode == RelogonMode.IgnoreNew && this.userManager.IsUserOnLine(userID))
            {
                return LogonResult.HadLoggedOn;
            }
            this.userManager.RegisterUser(userID, message.SourceAddress);
            return LogonResult.Succeed;
        }

        private List<string> GetFriends(string userID)
        {
            if (this.friendsManager != null)
            {
                // A null list from the friends manager becomes an empty list, so callers can
                // filter it and call Remove on it.
                return this.friendsManager.GetFriendsList(userID) ?? new List<string>();
            }
            List<string> friends = this.userManager.GetOnlineUserList();
            friends.Remove(userID);
            return friends;
        }

        /// <summary>
        /// 告知该用户的在线好友：该用户上线或下线。
        /// </summary>
        private void NotifyFriends(string userID, bool connected)
        {
            // The user is removed again because a list from the friends manager may contain the
            // user.
            List<string> friends = this.userManager.SelectOnlineUserFrom(this.GetFriends(userID));
            friends.Remove(userID);
            // The notice comes from the server identity and has no destination ID; PostMessage
            // delivers it to each listed friend.
            IMessage msg = this.plusContractHelper.CreateMessage<FriendNotifyContract>(NetServerID, this.basicMessageTypeRoom.FriendNotify, new FriendNotifyContract(userID, connected), null);
            this.regularSender.PostMessage(msg, friends);
        }

        private List<string> GetOnlineGroupmates(string userID)
        {
            // Without a group manager the result is empty, so the groupmate query and the
            // groupmate notices reach no one.
            List<string> groupmates = this.groupManager == null ? new List<string>() : this.userManager.SelectOnlineUserFrom(this.groupManager.GetGroupmates(userID));
            groupmates.Remove(userID);
            return groupmates;
        }

        /// <summary>
        /// 告知该用户的在线组友：该用户上线或下线。没有分组时不发。
        /// </summary>
        private void NotifyGroupmates(string userID, bool connected)
        {
            if (this.groupManager != null)
            {
                IMessage msg = this.plusContractHelper.CreateMessage<GroupMemberNotifyContract>(NetServerID, this.basicMessageTypeRoom.GroupMemberNotify, new GroupMemberNotifyContract(userID, connected), null);
                this.regularSender.PostMessage(msg, this.GetOnlineGroupmates(userID));
            }
        }

        /// <summary>
        /// 告知该会话被挤掉、超时或被踢出，然后关闭其连接。
        /// </summary>
        private void NotifyAndClose(UserData data, int notifyType)
        {
            // Sending comes before closing; closing first would leave no connection to carry the
            // notice.
            IMessage msg = this.plusContractHelper.CreateMessage<NullBodyContract>(NetServerID, notifyType, null, data.UserID);
            this.regularSender.SendMessage(msg, data.Address);
            this.tcpServerEngine.CloseOneConnection(data.Address);
        }

        private static string NetServerID
        {
            // Decoded on every access. This is the source ID of every notice this class creates.
            get { return EncodedStringLookup.DecodeBase64Unicode("XwAwAA=="); }
        }
    }
}

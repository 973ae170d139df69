/*
 * Keeps the table of online users by ID and raises events when users log on, are pushed out,
 * disconnect or time out. All table reads and writes, and the counter updates on RichUserData,
 * happen under one lock; every event and display update is raised after that lock is released.
 * Initialize subscribes to and starts an optional heartbeat checker, whose timeout reports come
 * back through OnSomeOneTimeOuted, which removes the user. An optional displayer mirrors each
 * change.
 */
using System;
using System.Collections.Generic;
using ESBasic;
using ESFramework.Core;

namespace ESFramework.Server.UserManagement
{
    /// <summary>
    /// 在线用户管理器（线程安全）。事件都在锁外触发。
    /// </summary>
    public class UserManager : IUserManager, IPlatformUserManager
    {
        /// <summary>
        /// Guards users and the mutable counters of every RichUserData it holds.
        /// </summary>
        private object locker = new object();
        private Dictionary<string, RichUserData> users = new Dictionary<string, RichUserData>();
        private IUserDisplayer userDisplayer;
        private IHeartBeatChecker heartBeatChecker;
        /// <summary>
        /// Until Initialize runs, setting HeartBeatChecker only stores it.
        /// </summary>
        private bool initialized = false;

        public UserManager()
        {
        }

        #region Properties
        public IUserDisplayer UserDisplayer
        {
            set { this.userDisplayer = value; }
        }

        /// <summary>
        /// 初始化之后再设置时，换下并停止原来的检查器，启动新的。
        /// </summary>
        public IHeartBeatChecker HeartBeatChecker
        {
            set
            {
                if (this.initialized && this.heartBeatChecker != null)
                {
                    this.heartBeatChecker.Stop();
                    // A new delegate for the same method and target compares equal, so this
                    // removes the earlier subscription.
                    this.heartBeatChecker.SomeOneTimeOuted -= new CbGeneric<string>(this.OnSomeOneTimeOuted);
                }
                this.heartBeatChecker = value;
                // Setting null after Initialize only stops the old checker.
                if (this.initialized)
                {
                    this.StartHeartBeatChecker();
                }
            }
        }

        public RelogonMode RelogonMode { get; set; }

        public int UserCount
        {
            get
            {
                lock (this.locker)
                {
                    return this.users.Count;
                }
            }
        }
        #endregion

        #region Events
        public event CbGeneric<UserData> SomeOneDisconnected;
        public event CbGeneric<UserData> SomeOneConnected;
        public event CbGeneric<UserData> SomeOneBeingPushedOut;
        public event CbGeneric<string, IUserAddress> NewConnectionIgnored;
        public event CbGeneric<UserData> SomeOneTimeOuted;
        public event CbGeneric<int> UserCountChanged;
        #endregion

        /// <summary>
        /// 设置了HeartBeatChecker时，订阅其超时事件并启动它。
        /// </summary>
        public void Initialize()
        {
            if (this.initialized)
            {
                return;
            }
            // Set before starting, so a second call cannot subscribe the same checker twice.
            this.initialized = true;
            this.StartHeartBeatChecker();
        }

        private void StartHeartBeatChecker()
        {
            if (this.heartBeatChecker != null)
            {
                this.heartBeatChecker.SomeOneTimeOuted += new CbGeneric<string>(this.OnSomeOneTimeOuted);
                this.heartBeatChecker.Start(this);
            }
        }

        /// <summary>
        /// 登记用户。已在线时按RelogonMode忽略新的连接或挤掉旧的登录。
        /// </summary>
        public void RegisterUser(string userID, IUserAddress address)
        {
            RichUserData old;
            // A fresh record is built on every call, so a replacing login starts with zeroed
            // counters.
            RichUserData fresh = new RichUserData(userID, address);
            int count;
            lock (this.locker)
            {
                this.users.TryGetValue(userID, out old);
                // Three outcomes: the same address means a repeated registration, which is dropped
                // with no events; a different address under IgnoreNew is dropped with
                // NewConnectionIgnored; any other mode replaces the old record.
                if (old != null && (this.RelogonMode == RelogonMode.IgnoreNew || object.Equals(old.Address, address)))
                {
                    fresh = null;
                }
                else
                {
                    this.users[userID] = fresh;
                }
                count = this.users.Count;
            }

            if (fresh == null)
            {
                // Checked again because a repeat from the same address must stay silent.
                if (!object.Equals(old.Address, address) && this.NewConnectionIgnored != null)
                {
                    this.NewConnectionIgnored(userID, address);
                }
                return;
            }
            // Example: user A on address X registers again from Y in a replacing mode. Pushed-out
            // is raised for the X record and connected for the Y record, and the count event is
            // skipped because the count did not change.
            if (old != null && this.SomeOneBeingPushedOut != null)
            {
                this.SomeOneBeingPushedOut(old);
            }
            if (this.SomeOneConnected != null)
            {
                this.SomeOneConnected(fresh);
            }
            if (old == null && this.UserCountChanged != null)
            {
                this.UserCountChanged(count);
            }
            this.DisplayUser(fresh);
        }

        /// <summary>
        /// 激活用户（每收到一条消息调用一次），不改变最近的服务类型。
        /// </summary>
        public void ActivateUser(string userID)
        {
            this.ActivateUser(userID, null);
        }

        /// <summary>
        /// 激活用户并记下最近的服务类型（如消息类型）。
        /// </summary>
        public void ActivateUser(string userID, int? justServiceKey)
        {
            RichUserData data = this.GetRichUserData(userID);
            if (data == null)
            {
                return;
            }
            // The lookup above takes the lock separately; the fields are updated under the lock
            // again so they do not race with AfterSentMessageToUser or another activation.
            lock (this.locker)
            {
                data.LastActiveTime = DateTime.Now;
                data.RequestCount++;
                if (justServiceKey != null)
                {
                    data.JustServiceKey = justServiceKey.Value;
                }
            }
            this.DisplayUser(data);
        }

        public void UnregisterUser(IUserAddress address)
        {
            // Linear search by address; the first user with an equal address is removed.
            string userID = this.GetUserID(address);
            if (userID != null)
            {
                this.Unregister(userID, null, "Disconnected");
            }
        }

        public void UnregisterUser(string userID)
        {
            this.Unregister(userID, null, "Disconnected");
        }

        /// <summary>
        /// 去除用户；expected不为null时只在当前登记的正是它时才去除。
        /// </summary>
        private void Unregister(string userID, RichUserData expected, string cause)
        {
            RichUserData data;
            int count;
            lock (this.locker)
            {
                // expected guards the timeout path: if the user re-registered after the checker
                // read the old record, the entry no longer equals it and the new login stays.
                if (userID == null || !this.users.TryGetValue(userID, out data) || (expected != null && data != expected))
                {
                    return;
                }
                this.users.Remove(userID);
                count = this.users.Count;
            }
            if (this.SomeOneDisconnected != null)
            {
                this.SomeOneDisconnected(data);
            }
            if (this.UserCountChanged != null)
            {
                this.UserCountChanged(count);
            }
            if (this.userDisplayer != null)
            {
                this.userDisplayer.RemoveUser(userID, cause);
            }
        }

        /// <summary>
        /// 心跳超时：先触发SomeOneTimeOuted，再去除该用户（随后触发SomeOneDisconnected）。
        /// </summary>
        private void OnSomeOneTimeOuted(string userID)
        {
            // Runs on the heartbeat checker's thread.
            RichUserData data = this.GetRichUserData(userID);
            if (data == null)
            {
                return;
            }
            if (this.SomeOneTimeOuted != null)
            {
                this.SomeOneTimeOuted(data);
            }
            // The record found here is passed as expected, so only that login is removed.
            this.Unregister(userID, data, "TimeOut");
        }

        public string GetUserID(IUserAddress address)
        {
            lock (this.locker)
            {
                foreach (RichUserData data in this.users.Values)
                {
                    // object.Equals uses the address type's Equals, so distinct but equal address
                    // objects match.
                    if (object.Equals(data.Address, address))
                    {
                        return data.UserID;
                    }
                }
            }
            return null;
        }

        public IUserAddress GetUserAddress(string userID)
        {
            UserData data = this.GetUserData(userID);
            return data == null ? null : data.Address;
        }

        public List<string> GetOnlineUserList()
        {
            lock (this.locker)
            {
                // Returns a copy, so callers such as the heartbeat scan can iterate while users
                // change.
                return new List<string>(this.users.Keys);
            }
        }

        public List<string> SelectOnlineUserFrom(IEnumerable<string> users)
        {
            List<string> list = new List<string>();
            if (users == null)
            {
                return list;
            }
            lock (this.locker)
            {
                // Input order is kept, null and offline IDs are dropped, and a repeated online ID
                // appears as many times as it is given.
                foreach (string userID in users)
                {
                    if (userID != null && this.users.ContainsKey(userID))
                    {
                        list.Add(userID);
                    }
                }
            }
            return list;
        }

        public bool IsUserOnLine(string userID)
        {
            return this.GetRichUserData(userID) != null;
        }

        public UserData GetUserData(string userID)
        {
            return this.GetRichUserData(userID);
        }

        public RichUserData GetRichUserData(string userID)
        {
            // A null ID is reported as offline instead of reaching the dictionary, whose lookup
            // would throw.
            if (userID == null)
            {
                return null;
            }
            RichUserData data;
            lock (this.locker)
            {
                this.users.TryGetValue(userID, out data);
            }
            return data;
        }

        /// <summary>
        /// 清空所有在线用户（不逐个触发SomeOneDisconnected）。
        /// </summary>
        public void Clear()
        {
            lock (this.locker)
            {
                this.users.Clear();
            }
            if (this.userDisplayer != null)
            {
                this.userDisplayer.ClearAll();
            }
            // Raised with 0 even if the table was already empty.
            if (this.UserCountChanged != null)
            {
                this.UserCountChanged(0);
            }
        }

        /// <summary>
        /// 记下发给该用户的数据长度。
        /// </summary>
        public void AfterSentMessageToUser(string userID, IUserAddress address, IMessage msg)
        {
            RichUserData data = this.GetRichUserData(userID);
            if (data == null || msg == null)
            {
                return;
            }
            // Done under the lock because the add is a read-modify-write on a shared record.
            lock (this.locker)
            {
                data.TotalDataLen += msg.GetMessageLength();
            }
        }

        /// <summary>
        /// 该用户已登录到另一台服务器：从本服务器去除。
        /// </summary>
        public void LogonOtherServer(string userID, int newServerID)
        {
            // Removal with cause LogonOtherServer raises the same disconnect and count events as a
            // plain logout.
            this.Unregister(userID, null, "LogonOtherServer");
        }

        private void DisplayUser(RichUserData data)
        {
            if (this.userDisplayer != null)
            {
                // A null address is shown as a null string rather than calling ToString on it.
                this.userDisplayer.SetOrUpdateUserItem(data.UserID, data.JustServiceKey, data.TotalDataLen, data.Address == null ? null : data.Address.ToString(), data.RequestCount);
            }
        }
    }
}

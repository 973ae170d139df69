/*
 * Defines the per-user record kept by the user manager, its subclass with activity counters, and
 * the contract of a heartbeat checker that scans those records.
 */
using System;
using ESFramework.Core;

namespace ESFramework.Server.UserManagement
{
    /// <summary>
    /// 在线用户的数据
    /// </summary>
    public class UserData
    {
        public UserData(string userID, IUserAddress address)
        {
            this.UserID = userID;
            this.Address = address;
        }

        public string UserID { get; private set; }
        public IUserAddress Address { get; set; }
        public DateTime TimeLogon { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// 在线用户的数据，以及其活动的统计
    /// </summary>
    public class RichUserData : UserData
    {
        public RichUserData(string userID, IUserAddress address) : base(userID, address)
        {
        }

        public long TotalDataLen { get; set; }
        /// <summary>
        /// Holds the last key passed to UserManager.ActivateUser; it stays 0 until one is given.
        /// </summary>
        public int JustServiceKey { get; set; }
        public long RequestCount { get; set; }
        /// <summary>
        /// Starts at creation time, so a newly registered user is not reported as timed out before
        /// its first activity.
        /// </summary>
        public DateTime LastActiveTime { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// 心跳检查器：沉默超过SurviveSpanInSecs的用户被视为超时
    /// </summary>
    public interface IHeartBeatChecker
    {
        int SurviveSpanInSecs { get; set; }
        int DetectSpanInSecs { get; set; }

        /// <summary>
        /// 开始检查该用户管理器中的用户
        /// </summary>
        void Start(IUserManager userManager);
        void Stop();

        event ESBasic.CbGeneric<string> SomeOneTimeOuted;
    }
}

/*
 * Sends a message to users by ID. Each ID is resolved to an address through the user manager, the
 * message goes to the server engine either directly or through its post queue, and the user
 * manager is then told about the send. Overloads that take an IUserAddress skip both the lookup
 * and the notification.
 */
using System.Collections.Generic;
using ESFramework.Core;
using ESFramework.Server.UserManagement;

namespace ESFramework.Server
{
    /// <summary>
    /// 常规发送器：按用户ID从用户管理器找到地址，通过服务端引擎发送。不在线的用户被跳过。
    /// Post*经由引擎的PostMessageToClient排队（一个后台线程按顺序发送）。
    /// </summary>
    public class RegularSender : IRegularSender
    {
        private IServerEngine serverEngine;
        private IUserManager userManager;

        public RegularSender(IServerEngine serverEngine, IUserManager userManager)
        {
            this.serverEngine = serverEngine;
            this.userManager = userManager;
        }

        /// <summary>
        /// 发给msg.Header.DestUserID。
        /// </summary>
        public void SendMessage(IMessage msg)
        {
            // The destination ID is passed as a one-element array; an ID with no address is
            // skipped.
            this.SendMessage(msg, msg.Header.DestUserID);
        }

        public void SendMessage(IMessage msg, params string[] userIDArray)
        {
            this.Send(msg, userIDArray, false);
        }

        public void SendMessage(IMessage msg, IList<string> userIDList)
        {
            this.Send(msg, userIDList, false);
        }

        public void SendMessage(IMessage msg, IUserAddress addr)
        {
            // The user manager is not involved, so the user's sent-data total is not updated.
            this.serverEngine.SendMessageToClient(addr, msg);
        }

        public void PostMessage(IMessage msg)
        {
            this.PostMessage(msg, msg.Header.DestUserID);
        }

        public void PostMessage(IMessage msg, params string[] userIDArray)
        {
            this.Send(msg, userIDArray, true);
        }

        public void PostMessage(IMessage msg, IList<string> userIDList)
        {
            this.Send(msg, userIDList, true);
        }

        public void PostMessage(IMessage msg, IUserAddress addr)
        {
            this.serverEngine.PostMessageToClient(addr, msg);
        }

        private void Send(IMessage msg, IList<string> userIDList, bool post)
        {
            if (userIDList == null)
            {
                return;
            }
            // IDs are handled in list order; a repeated ID gets the message again.
            foreach (string userID in userIDList)
            {
                IUserAddress address = this.userManager.GetUserAddress(userID);
                if (address == null)
                {
                    continue;
                }
                if (post)
                {
                    this.serverEngine.PostMessageToClient(address, msg);
                }
                else
                {
                    this.serverEngine.SendMessageToClient(address, msg);
                }
                // For posts this runs when the message is queued, before it is written.
                this.userManager.AfterSentMessageToUser(userID, address, msg);
            }
        }
    }
}

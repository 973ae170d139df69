/*
 * Handles custom information messages on the server. ProcessMessage sorts each incoming message by
 * its type. A message addressed to the server user goes to the business handler or to the response
 * manager, and any other message is relayed to its destination user through TransmitMessage. The
 * Send, Post, query and broadcast methods build outgoing messages of the same types.
 * SendCertainlyToLocal and QueryLocalClient rely on the shared responseManager, into which
 * ProcessMessage pushes the matching Ack or Response when it arrives. Initialize copies
 * WaitResponseTimeoutSec into the response manager, so the timeout has to be set before Initialize
 * is called.
 */
using System;
using System.Collections.Generic;

using ESBasic;
using ESBasic.ObjectManagement;
using ESBasic.ObjectManagement.Managers;

using ESFramework;
using ESFramework.Core;


using ESFramework.Core.Messages;
using ESFramework.Server;
using ESFramework.Server.UserManagement;

using ESPlus.Core;
using ESPlus.Group;


namespace ESPlus.Application.CustomizeInfo.Server
{
    /// <summary>
    /// 自定义信息消息处理器（管理本地CS模型的信息发送）
    /// </summary>
    public class CustomizeInfoMessageProcesser : ICustomizeInfoController, IMessageProcesser
    {
        #region ICustomizeInfoController 成员
        /// <summary>
        /// Raised at the start of ProcessMessage for every incoming message except Ack, before the
        /// type-specific branch runs. It fires even for messages that are only relayed to another
        /// user or posted to a group.
        /// </summary>
        public event CbGeneric<Information> InformationReceived;
        private IPlusContractHelper plusContractHelper = null;
        public IPlusContractHelper PlusContractHelper
        {
            set { this.plusContractHelper = value; }
        }
        private ICustomizeInfoBusinessHandler customizeInfoBusinessHandler = null;
        public ICustomizeInfoBusinessHandler CustomizeInfoBusinessHandler
        {
            set { this.customizeInfoBusinessHandler = value; }
        }
        private IRegularSender regularSender = null;
        public IRegularSender RegularSender
        {
            set { this.regularSender = value; }
        }
        /// <summary>
        /// Keeps the Ack and Response messages addressed to the server until a PickupResponse call
        /// claims them by message type and message ID. Initialize replaces its timeout with
        /// waitResponseTimeoutSec.
        /// </summary>
        private IResponseManager responseManager = new ResponseManager(5, 30);
        /// <summary>
        /// Supplies the type numbers (Information, InformationNeedAck, Request, Response, Ack,
        /// Broadcast) that CanProcess claims and ProcessMessage branches on, and that the outgoing
        /// methods stamp on their messages.
        /// </summary>
        private CustomizeInfoMessageTypeRoom customizeInfoMessageTypeRoom = null;

        public CustomizeInfoMessageTypeRoom CustomizeInfoMessageTypeRoom
        {
            get { return this.customizeInfoMessageTypeRoom; }
            set { this.customizeInfoMessageTypeRoom = value; }
        }
        private IGroupManager groupManager = null;

        public IGroupManager GroupManager
        {
            set { this.groupManager = value; }
        }
        private IUserManager userManager = null;

        public IUserManager UserManager
        {
            get { return this.userManager; }
            set { this.userManager = value; }
        }
        /// <summary>
        /// A number of seconds, 60 by default. It is read only in Initialize, so a change made
        /// after Initialize does not reach the response manager.
        /// </summary>
        private int waitResponseTimeoutSec = 60;

        public int WaitResponseTimeoutSec
        {
            get { return this.waitResponseTimeoutSec; }
            set { this.waitResponseTimeoutSec = value; }
        }
        private IPlatformUserManager platformUserManager = null;
        public IPlatformUserManager PlatformUserManager
        {
            set { this.platformUserManager = value; }
        }
        public void Initialize()
        {
            this.responseManager.TimeoutSec = this.waitResponseTimeoutSec;
            this.responseManager.Initialize();
        }
        #endregion
        #region IMessageProcesser 成员
        /// <summary>
        /// Returns true for any type registered in the type room, so Ack and Response messages are
        /// routed here as well as information, requests and broadcasts.
        /// </summary>
        public bool CanProcess(int messageType)
        {
            return customizeInfoMessageTypeRoom.Contains(messageType);
        }
        /// <summary>
        /// Returns a message only for a Request addressed to the server. Every other path returns
        /// null, and the Ack reply is sent directly through regularSender instead.
        /// </summary>
        public IMessage ProcessMessage(IMessage message)
        {
            // The body is parsed at most once. If the event branch parses it, the branches below
            // and TransmitMessage reuse it; each of them parses only while the contract is still
            // null.
            BinaryInformationContract contract = null;
            // Ack messages are skipped here because the Acks this class builds carry a
            // NullBodyContract rather than a BinaryInformationContract.
            if (this.InformationReceived != null && message.Header.MessageType != customizeInfoMessageTypeRoom.Ack)
            {
                contract = plusContractHelper.ParseBody<BinaryInformationContract>(message);
                Information info = new Information(message.Header.UserID, message.Header.DestUserID, contract.InformationType, contract.Content);
                this.InformationReceived(info);
            }

            if (message.Header.MessageType == this.customizeInfoMessageTypeRoom.Information)
            {
                // A message addressed to the server itself is consumed by the business handler and
                // nothing is returned. Otherwise the message is relayed unchanged to its
                // destination user.
                if (NetServer.IsServerUser(message.Header.DestUserID))
                {
                    contract = contract == null ? plusContractHelper.ParseBody<BinaryInformationContract>(message) : contract;
                    this.customizeInfoBusinessHandler.HandleInformation(message.Header.UserID, contract.InformationType, contract.Content);
                    return null; //不返回。直接请求的方式。
                }
                else
                {
                    this.TransmitMessage(message, contract);
                }
            }
            else if (message.Header.MessageType == this.customizeInfoMessageTypeRoom.InformationNeedAck)
            {
                if (NetServer.IsServerUser(message.Header.DestUserID))
                {
                    // The Ack reuses the incoming header with source and destination swapped, so
                    // it returns to the sender with the same message ID. It is sent before
                    // HandleInformation runs, so the sender is acknowledged even if the handler
                    // later throws.
                    IMessageHeader header = this.plusContractHelper.CloneAndOverturnSourceDest(message.Header);
                    header.MessageType = this.customizeInfoMessageTypeRoom.Ack;
                    IMessage msg4Ack = plusContractHelper.CreateMessage<NullBodyContract>(header, null);
                    regularSender.SendMessage(msg4Ack);

                    contract = contract == null ? plusContractHelper.ParseBody<BinaryInformationContract>(message) : contract;
                    this.customizeInfoBusinessHandler.HandleInformation(message.Header.UserID, contract.InformationType, contract.Content);
                    return null; 
                }
                else
                {
                    this.TransmitMessage(message, contract);
                }
            }
            else if (message.Header.MessageType == this.customizeInfoMessageTypeRoom.Response)
            {
                 
                // A Response addressed to the server is the answer to a QueryLocalClient call, and
                // pushing it lets that call pick it up by message ID. Responses between clients
                // are relayed.
                if (NetServer.IsServerUser(message.Header.DestUserID))
                {
                    this.responseManager.PushResponse(message);
                    return null;
                }
                else
                {
                    this.TransmitMessage(message, contract);
                }
            }
            else if (message.Header.MessageType == this.customizeInfoMessageTypeRoom.Ack)
            {
                // An Ack addressed to the server answers a SendCertainlyToLocal call and is pushed
                // for that call to pick up.
                if (NetServer.IsServerUser(message.Header.DestUserID))
                {
                    this.responseManager.PushResponse(message);
                    return null;
                }
                else
                {
                    this.TransmitMessage(message, contract);
                }
            }
            else if (message.Header.MessageType == this.customizeInfoMessageTypeRoom.Request)
            {
                if (NetServer.IsServerUser(message.Header.DestUserID))
                {
                    // The reply header is the request header with source and destination swapped
                    // and the type changed to Response. The reply is returned rather than sent
                    // here, unlike the Ack branch above.
                    IMessageHeader header = this.plusContractHelper.CloneAndOverturnSourceDest(message.Header);
                    header.MessageType = this.customizeInfoMessageTypeRoom.Response;

                    contract = contract == null ? plusContractHelper.ParseBody<BinaryInformationContract>(message) : contract;
                    byte[] content = this.customizeInfoBusinessHandler.HandleRequest(message.Header.UserID, contract.InformationType, contract.Content);
                    // The response body wraps only the bytes that HandleRequest returned.
                    BinaryInformationContract contractResponse = new BinaryInformationContract(content);
                    return plusContractHelper.CreateMessage(header, contractResponse);
                }
                else
                {
                    this.TransmitMessage(message, contract);
                }
            }
            else if (message.Header.MessageType == this.customizeInfoMessageTypeRoom.Broadcast)
            {
                // For a broadcast, DestUserID holds a group ID. The message is posted unchanged to
                // those group members that the platform user manager reports as online, without
                // checking whether the server is the destination.
                string groupId = message.Header.DestUserID;
                List<string> list = this.platformUserManager.SelectOnlineUserFrom(this.groupManager.GetMemberList(groupId));
                regularSender.PostMessage(message, list);
            }

            // Relayed messages and broadcasts arrive here and get no reply.
            return null;
        }
        /// <summary>
        /// Forwards the message unchanged when the destination user is online. Otherwise the body
        /// is parsed, reusing the contract if it was already parsed, and the business handler is
        /// told through OnTransmitFailed; the message is not sent.
        /// </summary>
        private void TransmitMessage(IMessage message, BinaryInformationContract contract)
        {
            if (platformUserManager.IsUserOnLine(message.Header.DestUserID)) //转发
            {
                regularSender.SendMessage(message, message.Header.DestUserID);
            }
            else //告知业务层转发失链
            {
                contract = contract == null ? plusContractHelper.ParseBody<BinaryInformationContract>(message) : contract;
                Information info = new Information(message.Header.UserID, message.Header.DestUserID, contract.InformationType, contract.Content);
                this.customizeInfoBusinessHandler.OnTransmitFailed(info);
            }
        }
        /// <summary>
        /// 向指定客户端发送自定义信息（正常情况下，用户离线则发送失败）。
        /// </summary>
        public void Send(string userID, int informationType, byte[] info)
        {
            // The source ID comes from EncodedStringLookup, and every outgoing method in this
            // class uses the same expression. Send delivers through SendMessage, while Post builds
            // the identical message and uses PostMessage.
            IMessage msg = plusContractHelper.CreateMessage<BinaryInformationContract>(EncodedStringLookup.DecodeBase64Unicode("XwAwAA=="), customizeInfoMessageTypeRoom.Information, new BinaryInformationContract(informationType, info), userID);
            regularSender.SendMessage(msg, userID);
        }
        /// <summary>
        /// 向指定客户端发送自定义信息（将确保信息送往本机相应的对象，但不保证送往客户端）。
        /// 若本机相应的对象不在线，则发送失败。
        /// 若对方超时或会话断开，也会发送失败。
        /// </summary>
        public void SendCertainlyToLocal(string userID, int informationType, byte[] info)
        {
            IMessage msg = plusContractHelper.CreateMessage<BinaryInformationContract>(EncodedStringLookup.DecodeBase64Unicode("XwAwAA=="), customizeInfoMessageTypeRoom.InformationNeedAck, new BinaryInformationContract(informationType, info), userID);
            regularSender.SendMessage(msg, userID);
            // Claims the Ack with this message's ID, which ProcessMessage pushes when the client
            // answers. Only the Ack's arrival matters; the Ack message itself is discarded.
            this.responseManager.PickupResponse(this.customizeInfoMessageTypeRoom.Ack, msg.Header.MessageID);
        }
        /// <summary>
        /// 向指定客户端发送自定义信息（正常情况下，用户离线则发送失败）。
        /// </summary>
        public void Post(string userID, int informationType, byte[] info)
        {
            IMessage msg = plusContractHelper.CreateMessage<BinaryInformationContract>(EncodedStringLookup.DecodeBase64Unicode("XwAwAA=="), customizeInfoMessageTypeRoom.Information, new BinaryInformationContract(informationType, info), userID);
            regularSender.PostMessage(msg, userID);
        }
        /// <summary>
        /// 向单个本机在线的用户发起请求服务器不处理。
        /// </summary>
        public byte[] QueryLocalClient(string userID, int informationType, byte[] info)
        {
            IMessage msg = plusContractHelper.CreateMessage<BinaryInformationContract>(EncodedStringLookup.DecodeBase64Unicode("XwAwAA=="), customizeInfoMessageTypeRoom.Request, new BinaryInformationContract(informationType, info), userID);
            regularSender.SendMessage(msg, userID);
            // Claims the Response carrying this request's message ID, which ProcessMessage pushes
            // when the client replies. Its body is parsed back into the raw bytes produced by the
            // client's handler.
            IMessage msgResp = this.responseManager.PickupResponse(this.customizeInfoMessageTypeRoom.Response, msg.Header.MessageID);
            BinaryInformationContract contract = plusContractHelper.ParseBody<BinaryInformationContract>(msgResp);
            return contract.Content;
        }
        /// <summary>
        /// 向特定分组发送消息。
        /// </summary>
        public void SendBroacast(string groupID, int informationType, byte[] info)
        {
            // The message's destination is the group ID, and it goes only to the group members
            // that are currently online. Recipients are selected here once, at call time.
            IMessage msg = plusContractHelper.CreateMessage<BinaryInformationContract>(EncodedStringLookup.DecodeBase64Unicode("XwAwAA=="), customizeInfoMessageTypeRoom.Broadcast, new BinaryInformationContract(informationType, info), groupID);
            List<string> list = this.platformUserManager.SelectOnlineUserFrom(this.groupManager.GetMemberList(groupID));
            regularSender.SendMessage(msg, list);
        }
        public void PostBroacast(string groupID, int informationType, byte[] info)
        {
            // Selects recipients the same way as SendBroacast but delivers through PostMessage,
            // which is also what ProcessMessage uses for incoming broadcasts.
            IMessage msg = plusContractHelper.CreateMessage<BinaryInformationContract>(EncodedStringLookup.DecodeBase64Unicode("XwAwAA=="), customizeInfoMessageTypeRoom.Broadcast, new BinaryInformationContract(informationType, info), groupID);
            List<string> list = this.platformUserManager.SelectOnlineUserFrom(this.groupManager.GetMemberList(groupID));
            regularSender.PostMessage(msg, list);
        }
        #endregion
    }

    /// <summary>
    /// A handler that does nothing. Information and transmit failures are ignored, and
    /// HandleRequest returns null, which ProcessMessage then wraps as the body of the Response.
    /// </summary>
    public class EmptyCustomizeInfoBusinessHandler : ICustomizeInfoBusinessHandler
    {
        #region ICustomizeInfoBusinessHandler 成员

        public void HandleInformation(string sourceUserID, int informationType, byte[] info)
        {
        }

        public void OnTransmitFailed(Information information)
        {
        }

        public byte[] HandleRequest(string sourceUserID, int requestInfoType, byte[] requestInfo)
        {
            return null;
        }

        #endregion
    }
}

/*
 * Turns server notifications into calls on an IBasicBusinessHandler. Process compares the message
 * type in each header with the codes held by a BasicMessageTypeRoom. On a match it either closes
 * the TCP engine and reports a forced disconnection, or reads a contract body with the
 * ContractSerializer and reports a friend, group-member or broadcast event. The fields start null
 * and Process and CanAccept use them unchecked, so the setters must be called first.
 */
using System;
using ESFramework.SL.Application.Basic;
using ESFramework.SL.Core;
using ContractSerialization;
using MessageProcessing;
using Messaging;
using TcpNetworking;

namespace MessageDispatch
{
    class BasicMessageRouter : IMessageProcessor
    {
        /// <summary>
        /// Supplies the codes that CanAccept tests and that Process compares against in a fixed
        /// order; the first matching code decides how the message is handled.
        /// </summary>
        private BasicMessageTypeRoom messageTypes = null;

        private IBasicBusinessHandler businessHandler = null;

        private ContractSerializer contractSerializer = null;
        private TcpPassiveEngine tcpEngine = null;

        public BasicMessageTypeRoom GetMessageTypes()
        {
            return messageTypes;
        }

        public void SetMessageTypes(BasicMessageTypeRoom types)
        {
            messageTypes = types;
        }

        public void SetBusinessHandler(IBasicBusinessHandler handler)
        {
            businessHandler = handler;
        }

        public void SetSerializer(ContractSerializer serializer)
        {
            contractSerializer = serializer;
        }

        public void SetTcpEngine(TcpPassiveEngine engine)
        {
            tcpEngine = engine;
        }

        public bool CanAccept(int messageType)
        {
            return messageTypes.Contains(messageType);
        }

        /// <summary>
        /// Returns null for every type, so a caller that sends back non-null results never replies
        /// to these messages. A type matching none of the codes is ignored.
        /// </summary>
        public NetworkMessage Process(NetworkMessage message)
        {
            if (message.GetHeader().MessageType == messageTypes.BeingPushedOutNotify)
            {
                // The engine is disposed before the handler runs, so the handler sees the
                // connection already closed. Dispose also turns auto-reconnect off, so no
                // reconnect follows any of these four notifications.
                tcpEngine.Dispose();
                businessHandler.OnBeingPushedOut();
                return null;
            }
            if (message.GetHeader().MessageType == messageTypes.TimeoutNotify)
            {
                tcpEngine.Dispose();
                businessHandler.OnTimeoutOffline();
                return null;
            }
            if (message.GetHeader().MessageType == messageTypes.HaveLogonNotify)
            {
                tcpEngine.Dispose();
                businessHandler.OnHaveLogonNotify();
                return null;
            }
            if (message.GetHeader().MessageType == messageTypes.BeingKickedOutNotify)
            {
                tcpEngine.Dispose();
                businessHandler.OnBeingKickedOut();
                return null;
            }
            if (message.GetHeader().MessageType == messageTypes.FriendNotify)
            {
                FriendNotifyContract friendNotifyContract = contractSerializer.ReadBody<FriendNotifyContract>(message);
                if (friendNotifyContract.Connected)
                {
                    businessHandler.OnFriendConnected(friendNotifyContract.FriendUserID);
                }
                else
                {
                    businessHandler.OnFriendOffline(friendNotifyContract.FriendUserID);
                }
                return null;
            }
            if (message.GetHeader().MessageType == messageTypes.GroupMemberNotify)
            {
                GroupMemberNotifyContract groupMemberNotifyContract = contractSerializer.ReadBody<GroupMemberNotifyContract>(message);
                if (groupMemberNotifyContract.Connected)
                {
                    businessHandler.OnGroupmateConnected(groupMemberNotifyContract.MemberID);
                }
                else
                {
                    businessHandler.OnGroupmateOffline(groupMemberNotifyContract.MemberID);
                }
                return null;
            }
            if (message.GetHeader().MessageType == messageTypes.Broadcast)
            {
                BroadcastContract broadcastContract = contractSerializer.ReadBody<BroadcastContract>(message);
                // A sender ID equal to the fixed string decoded here, or a null sender ID, marks
                // the broadcast as coming from the server. Any other ID is passed to
                // HandleBroadcast as the sending user.
                if (message.GetHeader().UserID == StringCodec.FromBase64Unicode("XwAwAA==") || message.GetHeader().UserID == null)
                {
                    businessHandler.HandleBroadcastFromServer(broadcastContract.Message);
                }
                else
                {
                    businessHandler.HandleBroadcast(message.GetHeader().UserID, broadcastContract.Message);
                }
                return null;
            }
            return null;
        }
    }
}

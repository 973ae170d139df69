/*
 * Implements IBasicOutter by turning each call into a contract message from the current user and
 * handing it to the TCP engine. Queries go through Query<T>, which sends with SendRequest and
 * decodes the reply body. One-way requests use SendMessage and return at once. All collaborators
 * are injected through the Set methods, and every request reads currentUserID.
 */
using System.Collections.Generic;
using System.Net;
using ESFramework.SL.Application.Basic;
using ContractSerialization;
using Messaging;
using TcpNetworking;

namespace Outbound
{
    /// <summary>
    /// Sends the basic requests through the engine. A query waits for a reply of its own message
    /// type; logout, heartbeat, kick-out and broadcast wait for nothing. SetMessageTypes,
    /// SetSerializer and SetTcpEngine must be called before any request.
    /// </summary>
    internal class BasicClient : IBasicOutter
    {
        /// <summary>
        /// Only SetCurrentUserID sets this, and nothing resets it. It records that a user ID was
        /// given, not that the other Set methods ran.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Any request sent before SetCurrentUserID carries an empty UserID field.
        /// </summary>
        private string currentUserID = "";
        private BasicMessageTypeRoom messageTypes = null;
        private ContractSerializer serializer = null;
        private TcpPassiveEngine tcpEngine = null;

        public bool Initialized
        {
            get
            {
                return initialized;
            }
        }

        /// <summary>
        /// The heartbeat sends nothing until this has been called.
        /// </summary>
        public void SetCurrentUserID(string userID)
        {
            currentUserID = userID;
            initialized = true;
        }

        public void SetMessageTypes(BasicMessageTypeRoom types)
        {
            messageTypes = types;
        }

        public void SetSerializer(ContractSerializer _serializer)
        {
            serializer = _serializer;
        }

        public void SetTcpEngine(TcpPassiveEngine engine)
        {
            tcpEngine = engine;
        }

        private T Query<T>(NetworkMessage request)
        {
            // The request's own message type is the type to wait for. If the reply has no body,
            // ReadBody gives null and the caller's property access throws NullReferenceException.
            NetworkMessage response = tcpEngine.SendRequest(request, request.GetHeader().MessageType);
            return serializer.ReadBody<T>(response);
        }

        public LogonResult Logon(string systemToken, string password)
        {
            ReqLogonContract contract = new ReqLogonContract(password, systemToken);
            return Query<ResLogonContract>(serializer.CreateBodyMessage(currentUserID, messageTypes.Logon, contract)).LogonResult;
        }

        public IPEndPoint GetMyIPE()
        {
            // Placeholder with a null body sends a message with no body bytes.
            UserIpeResContract contract = Query<UserIpeResContract>(serializer.CreateBodyMessage<Placeholder>(currentUserID, messageTypes.GetMyIPE, null));
            // IPAddress.Parse throws for null or for text that is not an address.
            return new IPEndPoint(IPAddress.Parse(contract.IP), contract.Port);
        }

        public List<string> GetAllOnlineUsers()
        {
            return Query<ResUsersContract>(serializer.CreateBodyMessage<Placeholder>(currentUserID, messageTypes.GetAllOnlineUsers, null)).UserList;
        }

        public List<string> GetAllOnlineFriends()
        {
            // This and GetFriends() send the same message type and differ only in the flag carried
            // by ReqFriendsContract.
            return GetFriends(true);
        }

        public List<string> GetFriends()
        {
            return GetFriends(false);
        }

        private List<string> GetFriends(bool justOnline)
        {
            return Query<ResUsersContract>(serializer.CreateBodyMessage(currentUserID, messageTypes.GetFriends, new ReqFriendsContract(justOnline))).UserList;
        }

        public List<string> GetAllOnlineGroupmates()
        {
            return Query<ResUsersContract>(serializer.CreateBodyMessage<Placeholder>(currentUserID, messageTypes.GetAllOnlineGroupmates, null)).UserList;
        }

        public bool IsUserOnline(string userID)
        {
            return Query<ResOnlineContract>(serializer.CreateBodyMessage(currentUserID, messageTypes.QueryOnline, new QueryOnlineContract(userID))).Online;
        }

        public void Logout()
        {
            // No reply is awaited, so nothing here reports whether the server acted on it.
            tcpEngine.SendMessage(serializer.CreateBodyMessage<Placeholder>(currentUserID, messageTypes.Logout, null));
        }

        public void SendHeartBeatMessage()
        {
            tcpEngine.SendMessage(serializer.CreateBodyMessage<Placeholder>(currentUserID, messageTypes.HeartBeat, null));
        }

        public void KickOut(string targetUserID)
        {
            tcpEngine.SendMessage(serializer.CreateBodyMessage(currentUserID, messageTypes.KickOut, new KickOutContract(targetUserID)));
        }

        public void Broadcast(string msg)
        {
            tcpEngine.SendMessage(serializer.CreateBodyMessage(currentUserID, messageTypes.Broadcast, new BroadcastContract(msg)));
        }
    }
}

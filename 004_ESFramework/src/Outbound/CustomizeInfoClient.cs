/*
 * Builds outbound custom-information messages for the current user and hands them to a TCP engine.
 * Each send wraps the info type and bytes in a BinaryInformationContract, picks a message type
 * from the configured room, and serializes with or without a destination id. Plain sends and
 * broadcasts go out through SendMessage with no reply expected, while the certain sends and the
 * requests go through SendRequest together with the reply type expected back, Ack or Response.
 * Requests then read the reply body and return its content bytes.
 */
using ESFramework.SL.Application.CustomizeInfo;
using ContractSerialization;
using TcpNetworking;

namespace Outbound
{
    /// <summary>
    /// Sends custom information through the engine. SetMessageTypes, SetSerializer and
    /// SetTcpEngine must be called before any send, since every send dereferences all three.
    /// </summary>
    internal class CustomizeInfoClient : ICustomizeInfoOutter
    {
        //是否已设置用户ID
        bool _informationReady = false;
        //用户ID
        private string _userId = "";
        //应用情景配置
        private CustomizeInfoMessageTypeRoom _configurator = null;
        //序列化器
        private ContractSerializer serializer = null;
        //传输器
        private TcpPassiveEngine transmitOutter = null;

        public CustomizeInfoClient()
        {
        }

        /// <summary>
        /// Becomes true only after SetCurrentUserID; the send methods do not check it and use
        /// whatever id is held, an empty string until it is set.
        /// </summary>
        public bool GetInformationReady()
        {
            return _informationReady;
        }

        public void SetCurrentUserID(string userId)
        {
            this._userId = userId;
            this._informationReady = true;
        }
        /// <summary>
        /// 应用情景配置器
        /// </summary>
        public CustomizeInfoMessageTypeRoom GetRoomInfo()
        {
            return this._configurator;
        }
        /// <summary>
        /// 应用情景配置器
        /// </summary>
        public void SetMessageTypes(CustomizeInfoMessageTypeRoom messageTypes)
        {
            this._configurator = messageTypes;
        }
        /// <summary>
        /// 注册序列化器
        /// </summary>
        public void SetSerializer(ContractSerializer _serializer)
        {
            serializer = _serializer;
        }
        /// <summary>
        /// 注册传输器
        /// </summary>
        public void SetTcpEngine(TcpPassiveEngine engine)
        {
            transmitOutter = engine;
        }
        /// <summary>
        /// 发送(点到服务器)
        /// </summary>
        public void Send(int infoType, byte[] info)
        {
            // Uses the room's Information type, and the sender id is the one stored by
            // SetCurrentUserID.
            var requestRes = this.serializer.CreateBodyMessage(_userId, _configurator.Information, new BinaryInformationContract(infoType, info));
            transmitOutter.SendMessage(requestRes);
        }
        /// <summary>
        /// P2P发送(点到用户)
        /// </summary>
        public void Send(string tarUserId, int infoType, byte[] info)
        {
            var requestRes = this.serializer.CreateDestinedBodyMessage(_userId, _configurator.Information, new BinaryInformationContract(infoType, info), tarUserId);
            transmitOutter.SendMessage(requestRes);
        }
        /// <summary>
        /// 发送(点到服务器)(确保达到)
        /// </summary>
        public void SendCertainly(int infoType, byte[] info)
        {
            var requestRes = this.serializer.CreateBodyMessage(_userId, _configurator.InformationNeedAck, new BinaryInformationContract(infoType, info));
            // The Ack type tells the engine which reply answers this request; the reply returned
            // by SendRequest is not used.
            transmitOutter.SendRequest(requestRes, _configurator.Ack);
        }
        /// <summary>
        /// P2P发送(点到用户)(确保达到)
        /// </summary>
        public void SendCertainly(string tarUserId, int infoType, byte[] info)
        {
            var requestRes = this.serializer.CreateDestinedBodyMessage(_userId, _configurator.InformationNeedAck, new BinaryInformationContract(infoType, info), tarUserId);
            transmitOutter.SendRequest(requestRes, _configurator.Ack);
        }
        /// <summary>
        /// 向组广播消息
        /// </summary>
        public void BroadcastInGroup(string group, int infoType, byte[] info)
        {
            // The group name travels in the destination slot, the same one the P2P sends use for a
            // target user id.
            var requestRes = this.serializer.CreateDestinedBodyMessage(_userId, _configurator.Broadcast, new BinaryInformationContract(infoType, info), group);
            transmitOutter.SendMessage(requestRes);
        }
        /// <summary>
        /// 发出请求(非P2P)
        /// </summary>
        public byte[] CommitRequest(int infoType, byte[] reqInfo)
        {
            var requestRes = this.serializer.CreateBodyMessage(_userId, _configurator.Request, new BinaryInformationContract(infoType, reqInfo));
            // SendRequest returns the reply whose type is Response, and its body is then read as a
            // BinaryInformationContract.
            var responseRes = transmitOutter.SendRequest(requestRes, _configurator.Response);
            BinaryInformationContract resInfo = this.serializer.ReadBody<BinaryInformationContract>(responseRes);
            return resInfo.Content;

        }
        /// <summary>
        /// P2P发出请求
        /// </summary>
        public byte[] CommitP2PRequest(string tarUserId, int infoType, byte[] reqInfo)
        {
            // Differs from CommitRequest only in carrying tarUserId as the destination; both use
            // the Request type, so a receiving CustomizeInfoBuilder tells them apart by the sender
            // id, not by the type.
            var requestRes = this.serializer.CreateDestinedBodyMessage(_userId, _configurator.Request, new BinaryInformationContract(infoType, reqInfo), tarUserId);
            var responseRes = transmitOutter.SendRequest(requestRes, _configurator.Response);
            BinaryInformationContract resInfo = serializer.ReadBody<BinaryInformationContract>(responseRes);
            return resInfo.Content;
        }
    }
}

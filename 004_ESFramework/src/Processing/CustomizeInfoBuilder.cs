/*
 * Handles incoming custom-information messages whose type belongs to the configured room,
 * branching on the exact type and calling an ICustomizeInfoBusinessHandler. Plain information and
 * broadcasts are delivered to the handler and produce no reply. Information needing
 * acknowledgement first sends an Ack through the TCP engine and then delivers. Requests are
 * answered with a Response built from the handler's return value, which is returned to the caller
 * rather than sent here. Messages from a null or reserved sender id go to the handler's FromServer
 * methods. The serializer, message types, handler and engine setters must all be called before
 * CanAccept or Process.
 */
using System;
using System.Linq;

using ESFramework.SL.Application.CustomizeInfo;


namespace Processing
{
    using Common;
    using Messaging;
    using MessageProcessing;
    using ContractSerialization;
    using TcpNetworking;

    /// <summary>
    /// 定制服务提供者
    /// </summary>
    internal  class CustomizeInfoBuilder : IMessageProcessor
    {
        //自定义信息处理器
        ICustomizeInfoBusinessHandler customizeInfoHandler;
           
        /// <summary>
        /// 用户数据编码
        /// </summary>
        ContractSerializer serializer = null;


        //消息类型
        CustomizeInfoMessageTypeRoom _myType=null;

        //传输器
        TcpPassiveEngine _transmitter = null;

        public CustomizeInfoBuilder() { }

        public void SetSerializer(ContractSerializer serializer)
        {
            this.serializer = serializer;
        }

        /// <summary>
        /// 句柄信息
        /// </summary>
        public CustomizeInfoMessageTypeRoom GetMessageTypes()
        {
            return this._myType;
        }

        /// <summary>
        /// 句柄信息
        /// </summary>
        public void SetMessageTypes(CustomizeInfoMessageTypeRoom messageTypes)
        {
            this._myType = messageTypes;
        }

        /// <summary>
        /// 句柄信息
        /// </summary>
        public void SetBusinessHandler(ICustomizeInfoBusinessHandler customizeInfoHandler)
        {
            this.customizeInfoHandler = customizeInfoHandler;
        }

        /// <summary>
        /// 句柄信息
        /// </summary>
        public void SetTcpEngine(TcpPassiveEngine transmitter)
        {
            this._transmitter = transmitter;
        }

        /// <summary>
        /// 处理是否包括
        /// </summary>
        /// <param name="messageType"></param>
        /// <returns></returns>
        public bool CanAccept(int messageType)
        {
            // Checks membership in the whole room, so a type can be accepted here yet match no
            // branch in Process, which then returns null.
            return this._myType.Contains(messageType);
        }
        /// <summary>
        /// 进行消息操作
        /// </summary>
        /// <param name="_input"></param>
        /// <returns></returns>
        public NetworkMessage Process(NetworkMessage _input)
        {
            if (_input.GetHeader().MessageType == _myType.Information)
            {
                var info = serializer.ReadBody<BinaryInformationContract>(_input);
                // A null id or one particular decoded reserved id marks a message from the server
                // rather than from another user; an empty id does not count here, unlike the check
                // used for requests.
                if (_input.GetHeader().UserID == null || _input.GetHeader().UserID == StringCodec.FromBase64Unicode("XwAwAA=="))
                {
                    //服务端给客户端的信息： 虽然是不在线用户，但是可以由服务器端接收，表示响应是指到服务器
                    customizeInfoHandler.HandleInformationFromServer(info.InformationType, info.Content);
                }
                else
                {
                    customizeInfoHandler.HandleInformation(_input.GetHeader().UserID, info.InformationType, info.Content);
                }

                return null;
            }
            else if (_input.GetHeader().MessageType == _myType.InformationNeedAck)
            {
                //构建ack包
                var ackHeader = serializer.CreateReplyHeader(_input.GetHeader());
                // The reply header is derived from the incoming header, and only its type is
                // overwritten to Ack, which is the type a SendCertainly caller waits for.
                ackHeader.MessageType = this._myType.Ack;

                NetworkMessage ackStream = serializer.CreateFromHeader<Placeholder>(ackHeader, null);
                // The ack goes out before the handler runs, so the sender gets it even if handling
                // then throws.
                this._transmitter.SendMessage(ackStream);

                var info = serializer.ReadBody<BinaryInformationContract>(_input);
                if (_input.GetHeader().UserID == null || _input.GetHeader().UserID == StringCodec.FromBase64Unicode("XwAwAA=="))
                {
                    //服务端给客户端的信息： 虽然是不在线用户，但是可以由服务器端接收，表示响应是指到服务器
                    customizeInfoHandler.HandleInformationFromServer(info.InformationType, info.Content);
                }
                else
                {
                    customizeInfoHandler.HandleInformation(_input.GetHeader().UserID, info.InformationType, info.Content);
                }
                return null;
            }
            else if (_input.GetHeader().MessageType == _myType.Broadcast)
            {
                var info = serializer.ReadBody<BinaryInformationContract>(_input);
                if (_input.GetHeader().UserID == null || _input.GetHeader().UserID == StringCodec.FromBase64Unicode("XwAwAA=="))
                {
                    //服务端给客户端的信息： 虽然是不在线用户，但是可以由服务器端接收，表示响应是指到服务器
                    customizeInfoHandler.HandleBroadcastFromServer(_input.GetHeader().DestUserID, info.InformationType, info.Content);
                }
                else
                {
                    customizeInfoHandler.HandleBroadcast(_input.GetHeader().UserID, _input.GetHeader().DestUserID, info.InformationType, info.Content);
                }

                return null;
            }
            else if (_input.GetHeader().MessageType == this._myType.Request)
            {
                //构建响应体
                var responseHeader = serializer.CreateReplyHeader(_input.GetHeader());
                responseHeader.MessageType = this._myType.Response;

                var info = serializer.ReadBody<BinaryInformationContract>(_input);
                byte[] res = null;
                // Uses IsAnonymousUserId, which also treats an empty id as the server, unlike the
                // checks in the other branches.
                if (ReservedUserIds.IsAnonymousUserId(_input.GetHeader().UserID))
                {
                    //服务器请求
                    //返回查询信息
                    res = customizeInfoHandler.HandleQueryFromServer(info.InformationType, info.Content);
                }
                else
                {
                    //客户端请求
                    //返回查询信息
                    res = customizeInfoHandler.HandleP2PRequest(_input.GetHeader().UserID, info.InformationType, info.Content);
                }
                // Even a null handler result is wrapped into a Response, so the requester still
                // gets an answer.
                BinaryInformationContract resInfo = new BinaryInformationContract(res);
                // Returned rather than sent; the dispatcher's worker thread transmits any non-null
                // result through the engine.
                return serializer.CreateFromHeader<BinaryInformationContract>(responseHeader, resInfo);
            }
            else
            {
                return null;
            }
        }

    }
}

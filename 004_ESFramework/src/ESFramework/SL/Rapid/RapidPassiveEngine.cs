/*
 * Builds and owns a client connection. Initialize wires one TCP engine to message-type rooms,
 * inbound processors, a dispatcher and two outbound clients, then connects, logs on and, on
 * success, starts heartbeats. The settings properties are read inside Initialize, so they must be
 * set before it; changing them afterwards does not reach the parts already built. Close stops the
 * heartbeat and disposes the engine.
 */
using ESFramework.SL.Core;
using ESFramework.SL.Application.Basic;
using ESFramework.SL.Application.CustomizeInfo;
using ContractSerialization;
using Outbound;
using Processing;

namespace ESFramework.SL.Rapid
{
    /// <summary>
    /// 快速开发引擎(被动连接型).
    /// </summary>
    public class RapidPassiveEngine : IRapidPassiveEngine
    {
        private TcpNetworking.TcpPassiveEngine tcpEngine;

        private Heartbeat.HeartBeatSender heartBeatSender;

        private CustomizeInfoClient customizeInfoClient;

        private BasicClient basicClient;

        /// <summary>
        /// Handed to the heartbeat sender only after a successful logon.
        /// </summary>
        private int heartBeatSpanInSecs = 10;

        /// <summary>
        /// Copied into the response waiter when Initialize starts.
        /// </summary>
        private int waitResponseTimeoutInSecs = 60;

        /// <summary>
        /// Sent with the logon request, so it has to be set before Initialize.
        /// </summary>
        private string systemToken = "";

        /// <summary>
        /// Keeps its old value when logon fails; it changes only after heartbeats have started.
        /// </summary>
        private string currentUserID = "";
        /// <summary>
        /// Tcp被动引擎.
        /// </summary>
        public ITcpPassiveEngine TcpPassiveEngine
        {
            get
            {
                return tcpEngine;
            }
        }
        /// <summary>
        /// CustomizeInfoOutter.
        /// </summary>
        public ICustomizeInfoOutter CustomizeInfoOutter
        {
            get
            {
                return customizeInfoClient;
            }
        }
        /// <summary>
        /// BasicOutter.
        /// </summary>
        public IBasicOutter BasicOutter
        {
            get
            {
                return basicClient;
            }
        }
        /// <summary>
        /// 心跳间隔(单位：秒).
        /// </summary>
        public int HeartBeatSpanInSecs
        {
            get
            {
                return heartBeatSpanInSecs;
            }
            set
            {
                heartBeatSpanInSecs = value;
            }
        }
        /// <summary>
        /// 等待响应的超时时间(单位：秒).
        /// </summary>
        public int WaitResponseTimeoutInSecs
        {
            get
            {
                return waitResponseTimeoutInSecs;
            }
            set
            {
                waitResponseTimeoutInSecs = value;
            }
        }
        /// <summary>
        /// SystemToken.
        /// </summary>
        public string SystemToken
        {
            get
            {
                return systemToken;
            }
            set
            {
                systemToken = value;
            }
        }
        /// <summary>
        /// 当前用户.
        /// </summary>
        public string CurrentUserID
        {
            get
            {
                return currentUserID;
            }
        }
        /// <summary>
        /// 初始化.
        /// </summary>
        public LogonResult Initialize(string userID, string logonPassword, string serverIP, int serverPort, IBasicBusinessHandler basicHandler, ICustomizeInfoBusinessHandler customizeHandler)
        {
            tcpEngine = new TcpNetworking.TcpPassiveEngine();
            RequestTracking.ResponseWaiter responseWaiter = new RequestTracking.ResponseWaiter(waitResponseTimeoutInSecs);
            CustomizeInfoMessageTypeRoom customizeRoom = new CustomizeInfoMessageTypeRoom();
            // Rooms are initialized before anything reads their keys, so the builders, clients and
            // dispatcher all see the shifted values rather than raw offsets.
            customizeRoom.Initialize();
            BasicMessageTypeRoom basicRoom = new BasicMessageTypeRoom();
            basicRoom.Initialize();

            CustomizeInfoBuilder customizeBuilder = new CustomizeInfoBuilder();
            customizeBuilder.SetBusinessHandler(customizeHandler);
            customizeBuilder.SetSerializer(new ContractSerializer());
            customizeBuilder.SetMessageTypes(customizeRoom);
            customizeBuilder.SetTcpEngine(tcpEngine);
            MessageDispatch.BasicMessageRouter basicRouter = new MessageDispatch.BasicMessageRouter();
            basicRouter.SetBusinessHandler(basicHandler);
            basicRouter.SetSerializer(new ContractSerializer());
            basicRouter.SetMessageTypes(basicRoom);
            basicRouter.SetTcpEngine(tcpEngine);
            // Set before Connect so it is in place from the first connection.
            tcpEngine.AutoReconnect = true;
            // The same response waiter instance goes to the distributor here and to Connect below.
            MessageDispatch.ReceivedMessageDispatcher distributor = new MessageDispatch.ReceivedMessageDispatcher(tcpEngine, new MessageProcessing.IMessageProcessor[]
			{
				customizeBuilder,
				basicRouter
			}, responseWaiter);
            tcpEngine.Connect(serverIP, serverPort, 10240, distributor, responseWaiter);
            KeyTracking.IKeyTracker[] rooms = new KeyTracking.IKeyTracker[2];
            rooms[0] = basicRoom;
            rooms[1] = customizeRoom;
            // Registers each room's push keys with the distributor after the connection is made.
            BroadcastDispatch.BroadcastDispatcher dispatcher = new BroadcastDispatch.BroadcastDispatcher(rooms, distributor);
            dispatcher.Dispatch();
            basicClient = new BasicClient();
            basicClient.SetSerializer(new ContractSerializer());
            basicClient.SetMessageTypes(basicRoom);
            basicClient.SetTcpEngine(tcpEngine);
            // Both outbound clients share the TCP engine and user ID, but each gets its own room
            // and serializer.
            basicClient.SetCurrentUserID(userID);
            customizeInfoClient = new CustomizeInfoClient();
            customizeInfoClient.SetSerializer(new ContractSerializer());
            customizeInfoClient.SetMessageTypes(customizeRoom);
            customizeInfoClient.SetTcpEngine(tcpEngine);
            customizeInfoClient.SetCurrentUserID(userID);
            // Logon runs over the live connection. Any result other than Succeed disposes the
            // engine and is returned, with no heartbeat started and currentUserID unchanged.
            LogonResult result = basicClient.Logon(systemToken, logonPassword);
            if (result != LogonResult.Succeed)
            {
                tcpEngine.Dispose();
                return result;
            }
            heartBeatSender = new Heartbeat.HeartBeatSender(basicClient, heartBeatSpanInSecs);
            heartBeatSender.Start();
            // Sends one heartbeat immediately instead of waiting for the sender's first span.
            basicClient.SendHeartBeatMessage();
            currentUserID = userID;
            return LogonResult.Succeed;
        }
        /// <summary>
        /// 关闭.
        /// </summary>
        public void Close()
        {
            // There is nothing to release when Initialize was never called.
            if (tcpEngine == null)
                return;
            // Checked because the sender is created only after a successful logon.
            if (heartBeatSender != null)
                heartBeatSender.Stop();
            tcpEngine.Dispose();
        }
    }
}

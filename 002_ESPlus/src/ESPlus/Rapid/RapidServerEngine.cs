/*
 * Builds a complete server in one Initialize call. One contract helper, one user manager and one
 * regular sender are handed to all three message processors, which are then placed in a factory
 * behind a dispatcher on the TCP engine. Engine events keep the user list current: a received
 * message refreshes its sender, and a dropped connection unregisters it. Each call subscribes the
 * handlers anew, so a second call would attach them twice.
 */
using ESFramework.Core;
using ESFramework.Engine.Tcp.Server;
using ESFramework.Server;
using ESFramework.Server.UserManagement;
using ESPlus.Application.Basic;
using ESPlus.Application.Basic.Server;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Application.CustomizeInfo.Server;
using ESPlus.Application.FileTransfering;
using ESPlus.Application.FileTransfering.Server;
using ESPlus.Core;
using ESPlus.Core.Server;
using ESPlus.FileTransceiver;
using ESPlus.Group;
using ESPlus.Widgets;

namespace ESPlus.Rapid
{
    /// <summary>
    /// 快速服务端引擎：把契约辅助类、消息类型房间、各消息处理器、TCP服务端引擎、用户管理器与常规发送器组装在一起。
    /// </summary>
    public class RapidServerEngine
    {
        /// <summary>
        /// Created with the engine, so UserManager and CustomizeInfoController can be read before
        /// Initialize, although they are only wired up inside it.
        /// </summary>
        private UserManager userManager = new UserManager();
        private TcpServerEngine tcpServerEngine = new TcpServerEngine();
        private CustomizeInfoMessageProcesser customizeInfoMessageProcesser = new CustomizeInfoMessageProcesser();

        /// <summary>
        /// 在线用户管理器
        /// </summary>
        public IUserManager UserManager
        {
            get { return this.userManager; }
        }

        /// <summary>
        /// 服务端向客户端发送自定义信息
        /// </summary>
        public ICustomizeInfoController CustomizeInfoController
        {
            // Returns the processor itself, so sends go through the same instance that Initialize
            // configures.
            get { return this.customizeInfoMessageProcesser; }
        }

        /// <summary>
        /// 初始化并在port上开始监听。friendsManager为null时，每个在线用户都是其他在线用户的好友；groupManager为null时，没有分组。
        /// </summary>
        public void Initialize(int port, ICustomizeInfoBusinessHandler customizeInfoBusinessHandler, IBasicBusinessHandler basicBusinessHandler, IFileBusinessHandler fileBusinessHandler, IFriendsManager friendsManager, IGroupManager groupManager)
        {
            StreamPlusContractHelper contractHelper = new StreamPlusContractHelper();
            BasicMessageTypeRoom basicRoom = new BasicMessageTypeRoom();
            basicRoom.Initialize();
            CustomizeInfoMessageTypeRoom customizeInfoRoom = new CustomizeInfoMessageTypeRoom();
            customizeInfoRoom.Initialize();
            FileMessageTypeRoom fileRoom = new FileMessageTypeRoom();
            fileRoom.Initialize();

            this.userManager.HeartBeatChecker = new HeartBeatChecker();
            // One sender shared by all processors, built over the same TCP engine and user manager
            // this engine exposes.
            RegularSender regularSender = new RegularSender(this.tcpServerEngine, this.userManager);

            BasicMessageProcesser basicProcesser = new BasicMessageProcesser();
            basicProcesser.PlusContractHelper = contractHelper;
            basicProcesser.BasicMessageTypeRoom = basicRoom;
            basicProcesser.BasicBusinessHandler = basicBusinessHandler;
            basicProcesser.UserManager = this.userManager;
            basicProcesser.RegularSender = regularSender;
            basicProcesser.TcpServerEngine = this.tcpServerEngine;
            basicProcesser.FriendsManager = friendsManager;
            basicProcesser.GroupManager = groupManager;
            // Initialize comes after every property is set, so the processor starts with its
            // collaborators in place.
            basicProcesser.Initialize();

            this.customizeInfoMessageProcesser.PlusContractHelper = contractHelper;
            this.customizeInfoMessageProcesser.CustomizeInfoMessageTypeRoom = customizeInfoRoom;
            this.customizeInfoMessageProcesser.CustomizeInfoBusinessHandler = customizeInfoBusinessHandler;
            this.customizeInfoMessageProcesser.RegularSender = regularSender;
            this.customizeInfoMessageProcesser.UserManager = this.userManager;
            // The same user manager fills both roles.
            this.customizeInfoMessageProcesser.PlatformUserManager = this.userManager;
            this.customizeInfoMessageProcesser.GroupManager = groupManager;
            this.customizeInfoMessageProcesser.Initialize();

            FileMessageProcesser fileProcesser = new FileMessageProcesser();
            fileProcesser.FileMessageTypeRoom = fileRoom;
            fileProcesser.PlusContractHelper = contractHelper;
            fileProcesser.FileBusinessHandler = fileBusinessHandler;
            fileProcesser.RegularSender = regularSender;
            fileProcesser.PlatformUserManager = this.userManager;
            // 发送者下线时，取消其正在发来的文件并删除临时文件。
            FileReceiverManager fileReceiverManager = new FileReceiverManager();
            // The local reference is kept so the disconnect handler below reaches the same
            // receiver manager the file processor uses.
            fileProcesser.FileReceiverManager = fileReceiverManager;
            this.userManager.SomeOneDisconnected += delegate(UserData data) { fileReceiverManager.OnDestUserOffline(data.UserID); };

            ProcesserFactory processerFactory = new ProcesserFactory(new IMessageProcesser[] { basicProcesser, this.customizeInfoMessageProcesser, fileProcesser });
            // Received messages go through this dispatcher, built over the factory holding the
            // three processors.
            this.tcpServerEngine.MessageDispatcher = new MessageDispatcher(new NakeDispatcher(processerFactory), new MessagePipe());
            this.tcpServerEngine.ContractHelper = contractHelper;
            this.tcpServerEngine.Port = port;
            // 每条消息都激活其发送者；连接断开则注销其用户。
            this.tcpServerEngine.MessageReceived += delegate(IUserAddress address, IMessage msg)
            {
                // Activation happens only when the message came from the address already
                // registered for the header's UserID, so a message naming another user from a
                // different connection does not refresh that user.
                if (address.Equals(this.userManager.GetUserAddress(msg.Header.UserID)))
                {
                    this.userManager.ActivateUser(msg.Header.UserID, msg.Header.MessageType);
                }
            };
            // Unregistering is keyed by address, not by user ID.
            this.tcpServerEngine.SomeOneDisconnect += delegate(IUserAddress address) { this.userManager.UnregisterUser(address); };

            this.userManager.Initialize();
            this.tcpServerEngine.Initialize();
            // Start comes last, after the dispatcher, contract helper, port and handlers are set
            // and the user manager is initialized.
            this.tcpServerEngine.Start();
        }

        /// <summary>
        /// 让主窗体显示在线用户。
        /// </summary>
        public void ConfigMainServerForm(MainServerForm mainServerForm)
        {
            // Hands the form's list control to the user manager as its displayer.
            this.userManager.UserDisplayer = mainServerForm.UserDisplayer;
        }
    }
}

/*
 * Client-side entry point for file transfers. It checks that a file can be opened, registers it
 * with the sender manager and offers it to the receiver with a BeginSendFile message. It also
 * cancels transfers in either direction and notifies the other party. The injected sender and
 * receiver managers keep all transfer state and serve as the event sources, while this class only
 * packs messages with plusContractHelper and commits them through messageTransceiver. Initialize
 * has to be called first, because currentUserID is the source of every message and the seed for
 * new file IDs.
 */
using System.Collections.Generic;
using System.IO;

using ESFramework;
using ESFramework.Core;
using ESFramework.Passive;

using ESPlus.Serialization;
using ESPlus.FileTransceiver;
using ESPlus.FileTransceiver.Widgets;

using UniqueIdentifiers;

namespace ESPlus.Application.FileTransfering.Passive
{
    /// <summary>
    /// 文件消息的外观类(负责消息的打包、解析，业务逻辑的访问和调用)
    /// </summary>
    public class FileOutter : IFileController
    {
        private FileMessageTypeRoom fileMessageTypeRoom;//消息类型房间
        private string currentUserID = "";//当前用户ID
        /// <summary>
        /// Set only by Initialize and reported by Initialized; it is never cleared.
        /// </summary>
        private bool initialized = false;//是否已经初始化
        private IFileSenderManager fileSenderManager = null;//发送文件管理接口，本外观类和客户端UI层交互的接口
        private IFileReceiverManager fileReceiverManager = null;//接收文件管理接口，本外观类和客户端UI层交互的接口

        private IMessageTransceiver messageTransceiver = null;//消息收发对象
        private IPlusContractHelper plusContractHelper = null;//消息打包与解析对象
        /// <summary>
        /// The priority handed to the sender manager for the file data. The control messages built
        /// here are always committed as Urgent.
        /// </summary>
        private DataPriority dataPriority4SendingFile = DataPriority.Normal;

        public FileOutter()
            : base()
        {
        }

        #region IOutter 成员

        /// <summary>
        /// 初始化。
        /// </summary>
        virtual public void Initialize(string _currentUserID)
        {
            this.currentUserID = _currentUserID;
            this.initialized = true;
        }

        /// <summary>
        /// 是否已经初始化
        /// </summary>
        public bool Initialized
        {
            get { return this.initialized; }
        }

        /// <summary>
        /// Returns the sender manager through its events interface, so this property is null until
        /// FileSenderManager has been set.
        /// </summary>
        public IFileTransferingEvents FileSendingEvents
        {
            get
            {
                return this.fileSenderManager;
            }
        }
        public IFileTransferingEvents FileReceivingEvents
        {
            get
            {
                return this.fileReceiverManager;
            }
        }
        /// <summary>
        /// 设置发送文件管理器
        /// </summary>
        public IFileSenderManager FileSenderManager
        {
            set { this.fileSenderManager = value; }
        }
        /// <summary>
        /// 设置接收文件管理器
        /// </summary>
        public IFileReceiverManager FileReceiverManager
        {
            set { this.fileReceiverManager = value; }
        }
        /// <summary>
        /// 设置文件消息类型房间。
        /// </summary>
        public FileMessageTypeRoom FileMessageTypeRoom
        {
            set { this.fileMessageTypeRoom = value; }
        }
        /// <summary>
        /// 设置客户端网络消息收发句柄类。
        /// </summary>
        public IMessageTransceiver MessageTransceiver
        {
            set { this.messageTransceiver = value; }
        }
        /// <summary>
        /// 设置消息的打包、解析对象
        /// </summary>
        public IPlusContractHelper PlusContractHelper
        {
            set { this.plusContractHelper = value; }
        }

        public ESFramework.Passive.DataPriority DataPriority4SendingFile
        {
            get { return dataPriority4SendingFile; }
            set { dataPriority4SendingFile = value; }
        }

        #endregion

        #region IFileOutter 成员


        /// <summary>
        /// 发起发送文件请求。使用默认参数。
        /// </summary>
        public void BeginSendFile(string accepterID, string filePath, string comment, out string fileID)
        {
            // Passes null for paras, which leaves block size and retry behaviour to the sender
            // manager.
            this.BeginSendFile(accepterID, filePath, comment, null, out fileID);
        }

        /// <summary>
        /// 发起发送文件请求。可指定参数：分块大小，最大持续尝试次数，失败后延迟的秒数。
        /// </summary>
        public void BeginSendFile(string accepterID, string filePath, string comment, SendingFileParas paras, out string fileID)
        {
            //文件不存在或被占用抛异常。
            FileStream filestream = File.OpenRead(filePath);
            // The stream is closed right away so the check holds no lock on the file. Its only
            // effect is to make a failure happen before any ID is created, anything is registered
            // or any message is sent.
            filestream.Close();
            filestream.Dispose();

            // The ID is derived from currentUserID. The caller receives it through the out
            // parameter and uses it for GetFileInfo or CancelFileTransfering.
            fileID = UniqueIdGenerator.CreateUniqueId(this.currentUserID);

            FileInfo fileInfo = new FileInfo(filePath);
            // The file is registered before the offer goes out, so the RejectOrAcceptFile reply
            // that FilePassiveProcesser handles can find it by this ID.
            this.fileSenderManager.ReadyToSendFile(accepterID, filePath, fileInfo.Length, fileInfo.LastWriteTime, fileID, this.dataPriority4SendingFile, paras);

            // The full local path is sent. The receiving FilePassiveProcesser reduces it to a bare
            // file name before passing it to its handler.
            BeginSendFileContract contract = new BeginSendFileContract(filePath, fileInfo.Length, fileInfo.LastWriteTime, comment, fileID);
            IMessage message = this.plusContractHelper.CreateMessage<BeginSendFileContract>(this.currentUserID, this.fileMessageTypeRoom.BeginSendFile, contract, accepterID);
            this.messageTransceiver.CommitRequest(message, DataPriority.Urgent);
        }
        /// <summary>
        /// 取消文件传输。
        /// </summary>
        public void CancelFileTransfering(string fileID)
        {
            // The sender manager is checked first, so an ID known to both managers is treated as a
            // send, and an unknown ID is ignored.
            TransmittingFileInfo info = this.fileSenderManager.GetFileInfo(fileID);//检测是不是发送的文件
            if (info == null)
            {
                info = this.fileReceiverManager.GetFileInfo(fileID);//检测是不是接收的文件
            }
            if (info == null)
            {
                return;//不存在此ID的文件
            }

            // For a send, local sending is cancelled before the accepter is told. For a receive,
            // the sender is told first and then the receiver manager is cleared. The message type
            // tells the peer which side cancelled, so it cancels its own opposite role.
            if (info.IsSending)//发送的文件
            {
                this.fileSenderManager.CancelFileSending(fileID, FileTransDisrupttedType.ActiveCancel);
                CancelFileContract contract = new CancelFileContract(fileID);
                IMessage message = this.plusContractHelper.CreateMessage<CancelFileContract>(this.currentUserID, this.fileMessageTypeRoom.CancelFileSending, contract, info.AccepterID);
                this.messageTransceiver.CommitRequest(message, DataPriority.Urgent);
            }
            else//接收的文件
            {
                //发起通知
                CancelFileContract contract = new CancelFileContract(fileID);
                IMessage message = this.plusContractHelper.CreateMessage<CancelFileContract>(this.currentUserID, this.fileMessageTypeRoom.CancelFileReceiving, contract, info.SenderID);
                this.messageTransceiver.CommitRequest(message, DataPriority.Urgent);
                //在收文件管理类中，清除，并通知给客户端UI
                this.fileReceiverManager.CancelFileReceiving(fileID, FileTransDisrupttedType.ActiveCancel);
            }
        }

        /// <summary>
        /// Cancels every receive and then every send involving destUserID. Each one goes through
        /// CancelFileTransfering, so the peer gets one message per file.
        /// </summary>
        public void CancelFileTransferingAbout(string destUserID)
        {
            List<string> fileIDs = this.fileReceiverManager.GetAllReceivingFileIDs(destUserID);
            foreach (string fileID in fileIDs)
            {
                this.CancelFileTransfering(fileID);
            }
            List<string> fileIDs2 = this.fileSenderManager.GetAllSendingFileIDs(destUserID);
            foreach (string fileID in fileIDs2)
            {
                this.CancelFileTransfering(fileID);
            }
        }
        /// <summary>
        /// 获取文件正在传输或者等待接收的详情。
        /// </summary>
        public TransmittingFileInfo GetFileInfo(string fileID)
        {
            // Uses the same lookup order as CancelFileTransfering, sending first and then
            // receiving, and returns null when neither manager knows the ID.
            return this.fileSenderManager.GetFileInfo(fileID) ?? this.fileReceiverManager.GetFileInfo(fileID);
        }
        #endregion
        /// <summary>
        /// 初始化传输的查看器。并处理用户取消传输的方法。
        /// </summary>
        public void InitializeFileTransferingViewer(FileTransferingViewer viewer, string destUserID)
        {
            viewer.CancelFileButtonClicked += new CbCancelFile(this.viewer_CancelFileButtonClicked);
            viewer.Initialize(destUserID, fileSenderManager, fileReceiverManager);
        }

        /// <summary>
        /// The direction flag is ignored, because CancelFileTransfering works out the direction
        /// from the managers.
        /// </summary>
        private void viewer_CancelFileButtonClicked(string fileID, bool sendOrReceive)
        {
            this.CancelFileTransfering(fileID);
        }
    }
}

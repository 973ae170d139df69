/*
 * Handles file-transfer messages on the server. A message not addressed to the server is forwarded
 * unchanged if the destination user is online and dropped otherwise, with no reply either way. For
 * files sent to the server, BeginSendFile asks the business handler for a save path, registers an
 * accepted file with the receiver manager, and replies with RejectOrAcceptFile. Package data and
 * sender cancellations go to the receiver manager without a reply. Setting the business handler to
 * null puts a default instance back.
 */
using System.IO;
using ESFramework;
using ESFramework.Core;
using ESFramework.Server;
using ESFramework.Server.UserManagement;
using ESPlus.Core;
using ESPlus.FileTransceiver;

namespace ESPlus.Application.FileTransfering.Server
{
    /// <summary>
    /// 文件传送消息处理器：接收发给服务端的文件，并转发发给其他在线用户的文件消息。
    /// </summary>
    public class FileMessageProcesser : IMessageProcesser
    {
        private FileMessageTypeRoom fileMessageTypeRoom = null;
        public FileMessageTypeRoom FileMessageTypeRoom
        {
            set { this.fileMessageTypeRoom = value; }
        }
        private IPlusContractHelper plusContractHelper = null;
        public IPlusContractHelper PlusContractHelper
        {
            set { this.plusContractHelper = value; }
        }
        private IFileBusinessHandler fileBusinessHandler = new FileBusinessHandler();
        public IFileBusinessHandler FileBusinessHandler
        {
            set { this.fileBusinessHandler = value ?? new FileBusinessHandler(); }
        }
        private IFileReceiverManager fileReceiverManager = new FileReceiverManager();
        public IFileReceiverManager FileReceiverManager
        {
            set { this.fileReceiverManager = value; }
        }
        private IRegularSender regularSender = null;
        public IRegularSender RegularSender
        {
            set { this.regularSender = value; }
        }
        private IPlatformUserManager platformUserManager = null;
        public IPlatformUserManager PlatformUserManager
        {
            set { this.platformUserManager = value; }
        }

        public bool CanProcess(int messageType)
        {
            return this.fileMessageTypeRoom.Contains(messageType);
        }

        public IMessage ProcessMessage(IMessage message)
        {
            if (!NetServer.IsServerUser(message.Header.DestUserID))
            {
                if (this.platformUserManager.IsUserOnLine(message.Header.DestUserID)) //转发
                {
                    this.regularSender.SendMessage(message, message.Header.DestUserID);
                }
                return null;
            }
            if (message.Header.MessageType == this.fileMessageTypeRoom.BeginSendFile)
            {
                BeginSendFileContract contract = this.plusContractHelper.ParseBody<BeginSendFileContract>(message);
                TransmittingFileInfo fileInfo = new TransmittingFileInfo(contract.FileID, contract.OriginFilePath, contract.LastUpdateTime,
                    message.Header.DestUserID, message.Header.UserID, contract.FileLength, false);
                // Looks up an earlier partial receive of this file, which the business handler
                // sees before it chooses a path.
                ResumedFileItem resumedFileItem = this.fileReceiverManager.MappingResumedFile4Receive(fileInfo);
                //应用层来选择此文件放在哪里。
                string savePath = this.fileBusinessHandler.ReadyToAcceptFile(message.Header.UserID, Path.GetFileName(contract.OriginFilePath), contract.FileLength, contract.Comment, contract.FileID, resumedFileItem);
                // A null path means the file is rejected; the sender still gets a reply saying so.
                bool agreed = savePath != null;
                bool isResumedFile = agreed && resumedFileItem != null && resumedFileItem.LocalFileSavePath == savePath; //指定同一路径则续传
                if (agreed)
                {
                    fileInfo.LocalSaveFilePath = savePath;
                    this.fileReceiverManager.ReadyToAcceptFile(fileInfo, resumedFileItem, isResumedFile);
                }
                // The reply reuses the request header with source and destination swapped and only
                // the type changed, so it keeps the request's message ID.
                IMessageHeader header = this.plusContractHelper.CloneAndOverturnSourceDest(message.Header);
                header.MessageType = this.fileMessageTypeRoom.RejectOrAcceptFile;
                // The third value tells the sender how much was already received, so it knows
                // where to resume. It is 0, meaning start from the beginning, for a new or
                // rejected file.
                return this.plusContractHelper.CreateMessage(header, new RejectOrAcceptFileContract(contract.FileID, agreed, isResumedFile ? resumedFileItem.ReceivedCount : 0));
            }
            if (message.Header.MessageType == this.fileMessageTypeRoom.FilePackageData)
            {
                FilePackageContract contract = this.plusContractHelper.ParseBody<FilePackageContract>(message);
                this.fileReceiverManager.HandleFilePackage(message.Header.UserID, contract.GetFilePackage());
            }
            else if (message.Header.MessageType == this.fileMessageTypeRoom.CancelFileSending)
            {
                CancelFileContract contract = this.plusContractHelper.ParseBody<CancelFileContract>(message);
                // A sender's cancellation is passed on as DestCancel. Other types in the room,
                // such as CancelFileReceiving or RejectOrAcceptFile sent to the server, reach the
                // final return null without handling.
                this.fileReceiverManager.CancelFileReceiving(contract.FileID, FileTransDisrupttedType.DestCancel);
            }
            return null;
        }
    }
}

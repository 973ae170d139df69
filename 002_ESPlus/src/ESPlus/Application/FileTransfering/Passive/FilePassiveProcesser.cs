/*
 * Handles incoming file-transfer messages for both roles. As receiver it processes offers, data
 * packages and the sender's cancellations; as sender it reacts to accept or reject replies and to
 * the receiver's cancellations. An offer is passed to the business handler asynchronously.
 * ReadyToAcceptFileCallback then registers the file with the receiver manager and commits the
 * RejectOrAcceptFile reply that makes the sender start or cancel. ProcessMessage always returns
 * null, because replies are committed through messageTransceiver instead.
 */
using System;

using ESBasic;
using ESBasic.Threading;
using ESBasic.Helpers;
using ESFramework;
using ESFramework.Core;
using ESFramework.Passive;


using ESPlus.FileTransceiver;
using ESPlus.Serialization;

namespace ESPlus.Application.FileTransfering.Passive
{
    public class FilePassiveProcesser : IMessageProcesser
    {
        private FileMessageTypeRoom fileMessageTypeRoom;
        private IPlusContractHelper plusContractHelper = null;
        /// <summary>
        /// Defaults to the Passive FileBusinessHandler, so offers are decided by that class unless
        /// another handler is set.
        /// </summary>
        private IFileBusinessHandler fileBusinessHandler = new FileBusinessHandler();

        private IFileReceiverManager fileReceiverManager = null;
        private IFileSenderManager fileSenderManager = null;
        private IMessageTransceiver messageTransceiver = null;


        public FilePassiveProcesser()
            : base()
		{

		}

        #region IFileProcesser 成员
        public FileMessageTypeRoom FileMessageTypeRoom
        {
            set { this.fileMessageTypeRoom = value; }
        }
        /// <summary>
        /// 消息的打包、解析对象。
        /// </summary>
        public IPlusContractHelper PlusContractHelper
        {
            set { this.plusContractHelper = value; }
        }
        public IFileBusinessHandler FileBusinessHandler
        {
            set { this.fileBusinessHandler = value; }
        }

        public IFileReceiverManager FileReceiverManager
        {
            set { this.fileReceiverManager = value; }
        }
        public IFileSenderManager FileSenderManager
        {
            set { this.fileSenderManager = value; }
        }
        public IMessageTransceiver MessageTransceiver
        {
            set { this.messageTransceiver = value; }
        }
        public bool CanProcess(int messageType)
        {
            return this.fileMessageTypeRoom.Contains(messageType);
        }

        public IMessage ProcessMessage(IMessage message)
        {
            if (message.Header.MessageType == this.fileMessageTypeRoom.BeginSendFile)
            {
                BeginSendFileContract beginSendFileContract = this.plusContractHelper.ParseBody<BeginSendFileContract>(message);
                TransmittingFileInfo fileInfo = new TransmittingFileInfo(beginSendFileContract.FileID, beginSendFileContract.OriginFilePath, beginSendFileContract.LastUpdateTime,
                    message.Header.DestUserID, message.Header.UserID, beginSendFileContract.FileLength, false);
                // Looks for an earlier partial receive of this file. The result may be null; it is
                // offered to the handler and later compared with the path the handler chooses.
                ResumedFileItem resumedFileItem = this.fileReceiverManager.MappingResumedFile4Receive(fileInfo);

                ReadyToAcceptFileHandler handler = new ReadyToAcceptFileHandler(fileBusinessHandler.ReadyToAcceptFile);
                // BeginInvoke runs the handler on a thread-pool thread, so ProcessMessage returns
                // without waiting for the application to choose a path. The handler, the file info
                // and the resume item travel to the callback as its async state.
                handler.BeginInvoke(message.Header.UserID, FileHelper.GetFileNameNoPath(beginSendFileContract.OriginFilePath), beginSendFileContract.FileLength, beginSendFileContract.Comment, beginSendFileContract.FileID, resumedFileItem, new AsyncCallback(this.ReadyToAcceptFileCallback), new Parameter<ReadyToAcceptFileHandler, TransmittingFileInfo, ResumedFileItem>(handler, fileInfo, resumedFileItem));
                //应用层来选择此文件放在哪里。

                return null;
            }
            else if (message.Header.MessageType == this.fileMessageTypeRoom.RejectOrAcceptFile)
            {
                RejectOrAcceptFileContract contract = this.plusContractHelper.ParseBody<RejectOrAcceptFileContract>(message);
                TransmittingFileInfo fileInfo = this.fileSenderManager.GetFileInfo(contract.FileID);
                // A reply whose file ID the sender manager does not know is ignored.
                if (fileInfo != null)
                {
                    this.fileBusinessHandler.OnResponseOfReceiver(fileInfo, contract.Agree);//业务处理
                    if (contract.Agree)
                    {
                        // Sending starts from the count the receiver reported, which is 0 for a
                        // fresh file.
                        this.fileSenderManager.SendFile(contract.FileID, contract.ReceivedCount4ResumeFile);
                    }
                    else
                    {
                        this.fileSenderManager.CancelFileSending(contract.FileID, FileTransDisrupttedType.DestCancel);
                    }
                }

                return null;
            }
            else if (message.Header.MessageType == this.fileMessageTypeRoom.FilePackageData)
            {
                FilePackageContract contract = this.plusContractHelper.ParseBody<FilePackageContract>(message);
                // The package is handed to the receiver manager together with the sending user's
                // ID.
                this.fileReceiverManager.HandleFilePackage(message.Header.UserID, contract.GetFilePackage());

                return null;
            }
            else if (message.Header.MessageType == this.fileMessageTypeRoom.CancelFileSending)
            {
                // A CancelFileSending from the sender ends the local receive, and the
                // CancelFileReceiving branch below ends the local send. Both record DestCancel as
                // the cause.
                CancelFileContract contract = this.plusContractHelper.ParseBody<CancelFileContract>(message);
                this.fileReceiverManager.CancelFileReceiving(contract.FileID, FileTransDisrupttedType.DestCancel);
                return null;
            }
            else if (message.Header.MessageType == this.fileMessageTypeRoom.CancelFileReceiving)
            {
                CancelFileContract contract = this.plusContractHelper.ParseBody<CancelFileContract>(message);

                this.fileSenderManager.CancelFileSending(contract.FileID, FileTransDisrupttedType.DestCancel);
                return null;
            }

            return null;
        }
        private void ReadyToAcceptFileCallback(IAsyncResult asyncResult)
        {
            // Runs on the thread that completed the handler. Arg1 is the delegate, Arg2 the file
            // info and Arg3 the resume item, which may be null.
            Parameter<ReadyToAcceptFileHandler, TransmittingFileInfo, ResumedFileItem> para = (Parameter<ReadyToAcceptFileHandler, TransmittingFileInfo, ResumedFileItem>)asyncResult.AsyncState;

            // EndInvoke returns the chosen path and rethrows any exception the handler threw.
            string savePath = para.Arg1.EndInvoke(asyncResult);

            // A null path means refusal, and any other path means acceptance.
            bool agreed = savePath != null;

            bool isResumedFile = false;
            if (agreed)
            {
                // A resume happens only when the handler returns exactly the earlier save path.
                // For example, if the earlier path was D:\a.bin with 4096 received, returning
                // D:\a.bin resumes from 4096, while returning D:\b.bin starts at 0.
                if (para.Arg3 != null && para.Arg3.LocalFileSavePath == savePath)//指定同一路径则续传
                {
                    isResumedFile = true;
                }
                para.Arg2.LocalSaveFilePath = savePath;//设置文件本地保存路径。
                this.fileReceiverManager.ReadyToAcceptFile(para.Arg2, para.Arg3, isResumedFile);
            }

            // A refusal or a fresh file reports 0.
            long receivedCount4ResumeFile = isResumedFile ? para.Arg3.ReceivedCount : 0;

            // The reply goes from the file's accepter back to its sender and is committed as
            // Urgent.
            IMessage returnMessage = this.plusContractHelper.CreateMessage<RejectOrAcceptFileContract>(para.Arg2.AccepterID, this.fileMessageTypeRoom.RejectOrAcceptFile, new RejectOrAcceptFileContract(para.Arg2.FileID, agreed, receivedCount4ResumeFile), para.Arg2.SenderID);
            this.messageTransceiver.CommitRequest(returnMessage, DataPriority.Urgent);
        }

        #endregion
    }
}

/*
 * Manages outgoing file transfers by file ID. Initialize must run after the MessageTransceiver or
 * RegularSender setter and the PlusContractHelper setter. It builds a client package sender when
 * no RegularSender is set and a server one otherwise, and that one sender is shared by every
 * per-file FileSender. ReadyToSendFile only records transfer info. SendFile later creates a
 * FileSender using either the manager-wide or the per-file package size and span, wires its
 * callbacks, stores it, raises a started or resumed-started event depending on the offset, and
 * starts it. The completion and disruption callbacks remove both map entries and raise the
 * manager's events.
 */
using System;
using System.Collections.Generic;
using System.Timers;

using ESBasic;
using ESBasic.ObjectManagement.Managers;
using ESFramework;
using ESFramework.Passive;
using ESFramework.Server;

using ESPlus.Core;

using FilePackageRouting;
using FilePackageSending;
using ServerFileSending;
using FileSending;
using SenderContracts;

namespace ESPlus.FileTransceiver
{
    /// <summary>
    /// 负责fileSender及其事件的管理.
    /// </summary>
    public class FileSenderManager : IFileSenderManager, IFileTransferingEvents
    {
        /// <summary>
        /// Set by Initialize and stamped as the sender ID on each TransmittingFileInfo that
        /// ReadyToSendFile creates.
        /// </summary>
        private string curUserID = "";
        /// <summary>
        /// Created in Initialize and passed to each FileSender. Before Initialize runs it is null.
        /// </summary>
        private IFilePackageSender fileSender = null;

        /// <summary>
        /// An entry is added by ReadyToSendFile. The matching entry in senderDict appears only once
        /// SendFile runs, so a waiting file ID exists only in this map.
        /// </summary>
        private ObjectManager<string, TransmittingFileInfo> sendingFileInfoDict;
        private ObjectManager<string, IFileSender> senderDict;   //key：fileID

        #region 私有成员

        private IMessageTransceiver messageTransceiver = null;
        private IRegularSender regularSender = null;
        private IPlusContractHelper plusContractHelper = null;

        private int sendingSpanInMSecs = 0;   //发送的时间间隔
        /// <summary>
        /// Defaults: 2 * 1024 = 2048 bytes per package and 1024 * 1024 = 1048576 bytes per disk
        /// read, with a span of 0 ms.
        /// </summary>
        private int packetSize = 2 * 1024;      //每次发送的数据大小。
        private int fileReadBufferSize = 1024 * 1024;  //以此为单位从硬盘中读文件。 1M
        /// <summary>
        /// 未设置RegularSender时即用于客户端。
        /// </summary>
        public bool UseInClient
        {
            // Depends only on whether RegularSender was set, so RegularSender must be set before
            // Initialize for server use.
            get { return this.regularSender == null; }
        }
        #endregion
        #region IFileSenderManager 成员

        #region UI线程的事件

        public event CbGeneric<TransmittingFileInfo> FileTransStarted;

        public event CbGeneric<TransmittingFileInfo> FileResumedTransStarted;

        #endregion

        #region IFileSenderEvents 成员

        public event CbFileSendedProgress FileTransProgress;

        public event CbGeneric<TransmittingFileInfo> FileTransCompleted;

        public event CbGeneric<TransmittingFileInfo, FileTransDisrupttedType> FileTransDisruptted;

        #endregion

        public FileSenderManager()
        {            
            this.sendingFileInfoDict = new ObjectManager<string, TransmittingFileInfo>();
            this.senderDict = new ObjectManager<string, IFileSender>();
            this.messageTransceiver = null;
            this.plusContractHelper = null;

            this.sendingSpanInMSecs = 0;
            this.packetSize = 2 * 1024;
            this.fileReadBufferSize = 1024 * 1024;

            // Empty handlers let every event be raised without a null check.
            this.FileTransStarted += delegate(TransmittingFileInfo fileInfo) { };
            this.FileResumedTransStarted += delegate(TransmittingFileInfo fileInfo) { };
            this.FileTransProgress += delegate(string fileID, long finishedLen, long totalLen) { };
            this.FileTransDisruptted += delegate(TransmittingFileInfo fileInfo, FileTransDisrupttedType type) { };
            this.FileTransCompleted += delegate(TransmittingFileInfo fileInfo) { };
        }

        /// <summary>
        /// 创建客户端或服务器端的文件包发送器，完成初始化的工作
        /// </summary>
        public void Initialize(string _curUserID,int filePackageMessageType)
        {
            this.curUserID = _curUserID;

            // The choice is fixed when Initialize runs. Changing RegularSender afterwards does not
            // replace the package sender already built.
            if (this.UseInClient)   //在客户端
            {
                this.fileSender = new PassiveFilePackageSender(this.curUserID, filePackageMessageType,this.messageTransceiver, this.plusContractHelper);
            }
            else  //在服务器端
            {
                // The server side uses a fixed looked-up ID instead of curUserID and sends through
                // regularSender.
                this.fileSender = new ServerFilePackageSender(EncodedStringLookup.l("XwAwAA=="), filePackageMessageType, this.regularSender, this.plusContractHelper);
            }
        }

        /// <summary>
        /// This setter is write-only and is read only by Initialize, so it must be called before
        /// Initialize. The same holds for the RegularSender and PlusContractHelper setters.
        /// </summary>
        public IMessageTransceiver MessageTransceiver
        {
            set
            {
                this.messageTransceiver = value;                
            }
        }

        public IRegularSender RegularSender
        {
            set
            {
                this.regularSender = value;
                
            }
        }

        public IPlusContractHelper PlusContractHelper
        {
            set
            {
                this.plusContractHelper = value;
            }
        }

        public int SendingSpanInMSecs
        {
            set { this.sendingSpanInMSecs = value; }
            get { return this.sendingSpanInMSecs; }
        }

        public int FilePackageSize
        {
            get { return this.packetSize; }
            set { this.packetSize = value; }
        }
        public int FileReadBufferSize
        {
            get { return this.fileReadBufferSize; }
            set { this.fileReadBufferSize = value; }
        }

        /// <summary>
        /// Only registers the transfer, with curUserID as sender and accepterID as receiver.
        /// Nothing is sent until SendFile is called with the same fileID.
        /// </summary>
        public void ReadyToSendFile(string accepterID, string filePath, long fileSize, DateTime lastUpdateTime,string fileID, DataPriority sendPriority, SendingFileParas paras)
        {
            TransmittingFileInfo fileInfo = new TransmittingFileInfo(fileID, filePath, lastUpdateTime, accepterID, this.curUserID, fileSize, true, sendPriority);
            fileInfo.SetSendingParas(paras);
            this.sendingFileInfoDict.Add(fileInfo.FileID, fileInfo);
        }

        /// <summary>
        /// 准备好后就发送文件。
        /// </summary>
        public void SendFile(string fileID,long offset4ResumeFile)
        {
            TransmittingFileInfo fileInfo = this.GetFileInfo(fileID);
            // File IDs that were never readied, or that have already finished or been cancelled,
            // return silently.
            if (fileInfo == null)
            {
                return;
            }

            // Per-file parameters replace the package size and the span together. The disk read
            // buffer size always comes from the manager-wide value.
            if (fileInfo.GetSendingParas() == null)   //使用统一指定的。
            {
                this.SendFile(fileInfo, offset4ResumeFile, this.packetSize, this.sendingSpanInMSecs);
            }
            else   //针对每个文件制定的。
            {
                this.SendFile(fileInfo, offset4ResumeFile, fileInfo.GetSendingParas().FilePackageSize, fileInfo.GetSendingParas().SendingSpanInMSecs);
            }
        }

        /// <summary>
        /// 在此穿入的参数都是准确值。不再为默认值了。
        /// </summary>
        private void SendFile(TransmittingFileInfo fileInfo, long offset4ReadingFile, int packetSize,int sendingSpanInMSecs)
        {
            // The offset is where reading the source file starts, and 0 means a fresh send.
            IFileSender fileSender = new FileSender(this.fileSender, fileInfo.OriginFilePath, fileInfo.AccepterID, fileInfo.SendPriority, offset4ReadingFile);
            
            fileSender.PackageSize = packetSize;
            fileSender.SendingSpan = sendingSpanInMSecs;
            fileSender.FileReadBufferSize = this.fileReadBufferSize;

            fileSender.FileID = fileInfo.FileID;
            fileSender.FileTransProgress += new CbFileSendedProgress(this.OnFileTransProgress);
            fileSender.FileTransCompleted += new CbFileTransCompleted(this.OnFileTransCompleted);
            fileSender.FileTransDisruptted += new CbFileTransDisruptted(this.OnFileTransDisruptted);
            // The sender is stored before sending begins so that its callbacks and
            // CancelFileSending can find it by file ID.
            this.senderDict.Add(fileSender.FileID, fileSender);

            // For example, offset 0 raises FileTransStarted, while resuming at offset 4096 raises
            // FileResumedTransStarted.
            if (offset4ReadingFile == 0)
            {
                this.FileTransStarted(fileInfo);
            }
            else
            {
                this.FileResumedTransStarted(fileInfo);
            }
            fileSender.SendFile();
        }
        private void OnFileTransProgress(string fileID, long finishedLen,long totalLen)
        {
            this.FileTransProgress(fileID,finishedLen,totalLen);
        }
        private void OnFileTransCompleted(string fileID)
        {
            // Callbacks for file IDs already removed are ignored, so a repeated completion, or a
            // completion after a disruption, raises no further event.
            TransmittingFileInfo fileInfo = this.GetFileInfo(fileID);
            if (fileInfo == null)
            {
                return;
            }
            this.senderDict.Remove(fileID);
            this.sendingFileInfoDict.Remove(fileID);
            this.FileTransCompleted(fileInfo);
        }
        private void OnFileTransDisruptted(string fileID,FileTransDisrupttedType type)
        {
            // Same guard as completion: once either handler has removed the file ID, later
            // callbacks for it do nothing.
            TransmittingFileInfo fileInfo = this.GetFileInfo(fileID);
            if (fileInfo == null)
            {
                return;
            }
            this.senderDict.Remove(fileID);
            this.sendingFileInfoDict.Remove(fileID);
            this.FileTransDisruptted(fileInfo,type);
        }
        /// <summary>
        /// With a live sender, this method only asks it to cancel and leaves the maps to
        /// OnFileTransDisruptted. A file that was readied but never started has its info removed
        /// and the disrupted event raised here directly.
        /// </summary>
        public void CancelFileSending(string fileID, FileTransDisrupttedType disrupttedType)
        {
            IFileSender fileSender = this.senderDict.Get(fileID);
            if (fileSender != null)
            {   
                fileSender.CancelFileSending(disrupttedType);                
            }
            else
            {
                TransmittingFileInfo fileInfo = this.sendingFileInfoDict.Get(fileID);
                if (fileInfo != null)
                {
                    this.sendingFileInfoDict.Remove(fileID);
                    this.FileTransDisruptted(fileInfo, disrupttedType);
                }
            }
        }

        public void OnDestUserOffline(string destUserID)
        {
            // The filter matches on AccepterID in the info map, so readied files that have not
            // started are cancelled as well.
            IList<string> fileIDList = this.GetAllSendingFileIDs(destUserID);
            foreach (string fileID in fileIDList)
            {
                this.CancelFileSending(fileID, FileTransDisrupttedType.DestOffline);
            }
        }

        public void OnSelfOffline()
        {
            // Uses the info map's keys, so files that were readied but not started are cancelled
            // too.
            List<string> keyList = this.sendingFileInfoDict.GetKeyList();
            foreach (string fileID in keyList)
            {
                this.CancelFileSending(fileID, FileTransDisrupttedType.SelfOffline);
            }
        }

        public TransmittingFileInfo GetFileInfo(string fileID)
        {
            return this.sendingFileInfoDict.Get(fileID);
        }
        public void GetFileSenderState(string fileID, out int sendSpan, out int packageSize)
        {
            // Both outputs stay 0 when no live sender exists, for example before SendFile or after
            // completion.
            sendSpan = 0;
            packageSize = 0;
            IFileSender fileSender = this.senderDict.Get(fileID);
            if (fileSender != null)
            {
                sendSpan = fileSender.SendingSpan;
                packageSize = fileSender.PackageSize;
            }
        }
        public List<string> GetAllSendingFileIDs(string accepterID)
        {
            // A null accepterID returns only the IDs of started senders. A non-null accepterID
            // also matches readied entries that have not started.
            if (accepterID == null)
            {
                return this.senderDict.GetKeyList();
            }

            List<string> rlt = new List<string>();
            IList<TransmittingFileInfo> fileInfoList = this.sendingFileInfoDict.GetAll();
            foreach (TransmittingFileInfo tf in fileInfoList)
            {
                if (tf.AccepterID == accepterID)
                {
                    rlt.Add(tf.FileID);
                }
            }

            return rlt;
        }
        #endregion        

    }
}

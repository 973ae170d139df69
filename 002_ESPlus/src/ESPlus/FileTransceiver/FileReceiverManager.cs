/*
 * Tracks incoming file transfers by file ID in two maps, one holding the transfer info and one
 * holding the live receiver object. ReadyToAcceptFile records the info, builds a receiver that
 * either starts fresh or continues from a saved resume record, wires its completion, disruption
 * and progress callbacks, and raises a started event. HandleFilePackage routes each incoming
 * package to the receiver for its file ID. When a receiver finishes or is disrupted, the private
 * handlers remove both map entries and raise the manager's own events; on disruption they first
 * store a resume record. Resume records go through a pluggable manager, which falls back to
 * EmptyResumedFileManager when none or null is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using ESBasic;
using ESBasic.ObjectManagement.Managers;
using ESFramework;
using ESFramework.Passive;
using ESFramework.Server;
using ESPlus.Core;

using ReceiverContracts;
using FileReceiving;

namespace ESPlus.FileTransceiver
{
    /// <summary>
    /// 负责FileReceiver及其事件的管理.
    /// </summary>
    public class FileReceiverManager : IFileReceiverManager, IFileTransferingEvents
    {
        private ObjectManager<string, IFileReceiver> receiverDict;  //key:fileID
        /// <summary>
        /// Holds the info for every accepted file ID. ReadyToAcceptFile adds to it before creating
        /// the receiver, so a file ID found here means the file was already accepted.
        /// </summary>
        private ObjectManager<string, TransmittingFileInfo> receivingFileInfoDict;
        /// <summary>
        /// Never null, because the constructor and the ResumedFileManager setter both substitute
        /// EmptyResumedFileManager. Calls to Enabled, Add, Remove and Mapping4Receive therefore
        /// need no null checks.
        /// </summary>
        private IResumedFileManager resumedFileManager;

        /// <summary>
        /// 每个接收端的临时文件都是在原始文件名后加上此扩展名.
        /// </summary>
        private string tempFileExtendName = ".temp";
        /// <summary>
        /// 每个接收端的临时文件都是在原始文件名后加上此扩展名.
        /// </summary>
        public string TempFileExtendName
        {
            get { return this.tempFileExtendName; }
            set { this.tempFileExtendName = value; }
        }

        public FileReceiverManager()
        {
            this.receiverDict = new ObjectManager<string, IFileReceiver>();
            this.receivingFileInfoDict = new ObjectManager<string, TransmittingFileInfo>();

            this.resumedFileManager = new EmptyResumedFileManager();

            // Empty handlers let every event be raised below without a null check, even when
            // nothing has subscribed.
            this.FileTransStarted += delegate(TransmittingFileInfo f) { };
            this.FileResumedTransStarted += delegate(TransmittingFileInfo f) { };
            this.FileTransCompleted += delegate(TransmittingFileInfo f) { };
            this.FileTransDisruptted += delegate(TransmittingFileInfo f, FileTransDisrupttedType type) { };
            this.FileTransProgress += delegate(string fileID, long finishedLen, long totalLen) { };
        }

        #region IFileReceiverManager 成员

        public IResumedFileManager ResumedFileManager
        {
            set
            {
                if (value == null)
                {
                    this.resumedFileManager = new EmptyResumedFileManager();
                }
                else
                {
                    this.resumedFileManager = value;
                }
            }
        }

        /// <summary>
        /// Passes the lookup to the resume manager. The item it returns is what callers hand back
        /// to ReadyToAcceptFile as resumedFileItem.
        /// </summary>
        public ResumedFileItem MappingResumedFile4Receive(TransmittingFileInfo fileInfo)
        {
            return this.resumedFileManager.Mapping4Receive(fileInfo);
        }

        public void ReadyToAcceptFile(TransmittingFileInfo fileInfo, ResumedFileItem resumedFileItem,bool agreeResume)
        {
            // A second accept for the same file ID is ignored, so it creates no second receiver
            // and raises no second started event.
            if (this.receivingFileInfoDict.Contains(fileInfo.FileID))     //已经接收了这个文件了
            {
                return ;
            }
            this.receivingFileInfoDict.Add(fileInfo.FileID, fileInfo);

            IFileReceiver fileReceiver = null;
            // A resume record is used only if it exists and the user agreed to it. Otherwise the
            // file is received from the start into LocalSaveFilePath, using tempFileExtendName for
            // the temp file.
            if (resumedFileItem == null || !agreeResume) //正常的接受（未同意续传则从头接收）
            {
                fileReceiver = new FileReceiver(fileInfo.FileID, fileInfo.LocalSaveFilePath, fileInfo.FileSize, this.tempFileExtendName);
            }
            else    //断点续传的接收
            {
                fileReceiver = new FileReceiver(fileInfo.FileID, resumedFileItem);
            }
            // These handlers are the only path that removes a receiver from both maps once it
            // finishes or breaks off.
            fileReceiver.FileTransCompleted += new CbGeneric<string>(this.OnFileReceivingCompleted);
            fileReceiver.FileTransDisruptted += new CbFileTransDisruptted(this.OnFileTransDisruptted);
            fileReceiver.FileTransProgress += new CbFileSendedProgress(OnFileTransProgress);

            this.receiverDict.Add(fileInfo.FileID, fileReceiver);

            // This branch tests only resumedFileItem, not agreeResume. A record that exists but
            // was declined still takes the else branch, so the record is removed and
            // FileResumedTransStarted is raised rather than FileTransStarted.
            if (resumedFileItem == null)  //正常的接收
            {
                this.FileTransStarted(fileInfo);
            }
            else                        //断点续传接受
            {
                // The second argument is true only when the user declined. In that case the saved
                // record is discarded and the file is sent again from the start.
                this.resumedFileManager.Remove(resumedFileItem,!agreeResume);   //未同意断点续传，就认为他不接受本地保存的r-f记录，要求重发了
                this.FileResumedTransStarted(fileInfo);
            }
        }

        public TransmittingFileInfo GetFileInfo(string fileID)
        {
            return this.receivingFileInfoDict.Get(fileID);
        }

        /// <summary>
        /// Packages for unknown or already finished file IDs are dropped without error. senderID is
        /// not used.
        /// </summary>
        public void HandleFilePackage(string senderID, FilePackage package)
        {
            IFileReceiver fileReceiver = this.receiverDict.Get(package.FileID);
            if (fileReceiver == null) return;
            fileReceiver.HandleFilePackage(package);
        }

        /// <summary>
        /// When no receiver exists, only the info entry is removed and no event is raised.
        /// Otherwise the cancel goes to the receiver, and the second argument is true when resuming
        /// is disabled.
        /// </summary>
        public void CancelFileReceiving(string fileID, FileTransDisrupttedType disrupttedType)
        {
            IFileReceiver fileReceiver = this.receiverDict.Get(fileID);
            if (fileReceiver == null)
            {
                if (this.receivingFileInfoDict.Contains(fileID)) //取消接收一个文件
                {
                    this.receivingFileInfoDict.Remove(fileID);
                }
                return;
            }
            //任务取消。此端可以在意外退出时保存临时文件。
            fileReceiver.CancelFileReceiving(disrupttedType,!this.resumedFileManager.Enabled);
        }

        public void OnSelfOffline()
        {
            // Only file IDs that have a live receiver are cancelled here. Entries that exist only
            // in the info map are left in place.
            List<string> list = this.receiverDict.GetKeyList();
            foreach (string fileID in list)
            {
                CancelFileReceiving(fileID, FileTransDisrupttedType.SelfOffline);
            }
        }

        public void OnDestUserOffline(string destUserID)
        {
            // The candidates come from the info map, filtered by sender. IDs with no receiver are
            // skipped and their info is not removed.
            IList<string> list = this.GetAllReceivingFileIDs(destUserID);
            foreach (string fileID in list)
            {
                IFileReceiver fileReceiver = this.receiverDict.Get(fileID);
                if (fileReceiver != null)
                {
                    fileReceiver.CancelFileReceiving(FileTransDisrupttedType.DestOffline, !this.resumedFileManager.Enabled);
                }
            }
        }

        public string GetFileName(string fileID)
        {
            IFileReceiver fileReceiver = this.receiverDict.Get(fileID);
            if (fileReceiver == null)
            {
                return null;
            }
            return fileReceiver.FileName;
        }

        /// <summary>
        /// A null senderID returns the keys of the receiver map. Any other value scans the info map
        /// and compares each SenderID.
        /// </summary>
        public List<string> GetAllReceivingFileIDs(string senderID)
        {
            if (senderID == null)
            {
                return this.receiverDict.GetKeyList();
            }

            List<string> rlt = new List<string>();
            IList<TransmittingFileInfo> fileInfoList = this.receivingFileInfoDict.GetAll();
            foreach (TransmittingFileInfo tf in fileInfoList)
            {
                if (tf.SenderID == senderID)
                {
                    rlt.Add(tf.FileID);
                }
            }

            return rlt;
        }

        #endregion

        #region UI线程的事件

        public event CbGeneric<TransmittingFileInfo> FileResumedTransStarted;

        #endregion

        #region IFileReceiverEvents 成员

        public event CbFileSendedProgress FileTransProgress;

        public event CbGeneric<TransmittingFileInfo> FileTransCompleted;

        public event CbGeneric<TransmittingFileInfo, FileTransDisrupttedType> FileTransDisruptted;

        public event CbGeneric<TransmittingFileInfo> FileTransStarted;

        #endregion

        private void OnFileReceivingCompleted(string fileID)
        {
            // The info is read before it is removed so the event can still carry it. After both
            // removals the same file ID can be accepted again.
            TransmittingFileInfo fileInfo = this.GetFileInfo(fileID);
            this.receivingFileInfoDict.Remove(fileID); 
            this.receiverDict.Remove(fileID);
            this.FileTransCompleted(fileInfo);
        }

        private void OnFileTransDisruptted(string fileID, FileTransDisrupttedType type)
        {
            TransmittingFileInfo fileInfo = this.GetFileInfo(fileID);
            IFileReceiver fileReceiver = this.receiverDict.Get(fileID);

            // The resume record combines the transfer info with the receiver's temp path, save
            // path and received count. It is built before the map entries are removed, because
            // both the info and the receiver are needed to build it.
            ResumedFileItem item = new ResumedFileItem(fileInfo.SenderID, fileInfo.OriginFilePath, fileInfo.FileSize, fileInfo.OriginFileLastUpdateTime
                , fileReceiver.TempFilePath, fileReceiver.SaveFilePath, fileReceiver.ReceivedCount);
            this.resumedFileManager.Add(item);

            this.receivingFileInfoDict.Remove(fileID);
            this.receiverDict.Remove(fileID);
            this.FileTransDisruptted(fileInfo, type);

        }

        private void OnFileTransProgress(string fileID, long finishedLen,long totalLen)
        {
            // Forwards the progress values unchanged.
            this.FileTransProgress(fileID, finishedLen, totalLen);
        }

    }
}

/*
 * Shows a live strip of file-transfer items for one peer, or for every peer when no friend is
 * given, and raises higher-level events as transfers start, progress, resume, finish or break.
 * After Initialize, the sender and receiver managers' events are handled here: each handler
 * marshals onto the UI thread, checks the file with JudgeIsMyself, then looks the item up with
 * GetItem. GetItem creates the item on first sight, which is what raises FileTransStarted.
 * Completion or disruption removes and disposes the item, and emptying the panel raises
 * AllTaskFinished. Initialize must run before the control can show anything, and disposal undoes
 * its subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ESFramework;
using ESBasic;

namespace ESPlus.FileTransceiver.Widgets
{
    /// <summary> 文件传输条带展示Widget
    /// </summary>
    public class FileTransferingViewer : UserControl, IFileTransferingViewer
    {
        /// <summary>
        /// Both managers stay null until Initialize assigns them; every handler and lookup
        /// dereferences them.
        /// </summary>
        private IFileReceiverManager m_fileReceiverManager = null;
        private IFileSenderManager m_fileSenderManager;
        /// <summary>
        /// A null friend turns off peer filtering, so transfers to or from any user are shown.
        /// </summary>
        private string myFriend;

        /// <summary>
        /// Every event gets an empty handler in the constructor, so the class raises them without
        /// null checks.
        /// </summary>
        public event CbCancelFile CancelFileButtonClicked;
        public event CbGeneric<string, bool> FileResumedTransStarted;
        public event CbGeneric<string, bool> FileTransCompleted;
        public event CbGeneric<string, bool, FileTransDisrupttedType> FileTransDisruptted;
        public event CbGeneric<string, bool> FileTransStarted;
        public event CbSimple AllTaskFinished;

        public FileTransferingViewer()
        {
            InitializeComponent();

            // Each no-op delegate guarantees at least one subscriber, so raising the event before
            // anyone subscribes never throws a NullReferenceException.
            this.FileResumedTransStarted += delegate { };
            this.FileTransCompleted += delegate { };
            this.FileTransDisruptted += delegate { };
            this.FileTransStarted += delegate { };
            this.AllTaskFinished += delegate { };
            this.CancelFileButtonClicked += delegate { };
        }

        /// <summary>使用接口先进行初始化。
        /// </summary>
        public void Initialize(string friend, IFileSenderManager _fileSenderManager, IFileReceiverManager _fileReceiverManager)
        {
            // Set before the subscriptions below, because a handler can run as soon as it is
            // attached and it reads myFriend.
            this.myFriend = friend;

            this.m_fileSenderManager = _fileSenderManager;
            this.m_fileReceiverManager = _fileReceiverManager;

            this.m_fileSenderManager.FileTransCompleted += new CbGeneric<TransmittingFileInfo>(m_fileSenderManager_PeerReceiveFileCompleted);
            this.m_fileSenderManager.FileTransDisruptted += new CbGeneric<TransmittingFileInfo,FileTransDisrupttedType>(m_fileSenderManager_PeerReceiveFileDisruptted);
            this.m_fileSenderManager.FileTransProgress += new CbFileSendedProgress(m_fileSenderManager_FileSendedProgress);
            this.m_fileSenderManager.FileResumedTransStarted += new CbGeneric<TransmittingFileInfo>(m_fileSenderManager_FileResumedTransStarted);
            this.m_fileReceiverManager.FileResumedTransStarted += new CbGeneric<TransmittingFileInfo>(m_fileReceiverManager_FileResumedTransStarted);

            this.m_fileReceiverManager.FileTransCompleted += new CbGeneric<TransmittingFileInfo>(m_fileReceiverManager_PeerSendFileCompleted);
            this.m_fileReceiverManager.FileTransDisruptted += new CbGeneric<TransmittingFileInfo,FileTransDisrupttedType>(m_fileReceiverManager_PeerSendFileDisruptted);
            this.m_fileReceiverManager.FileTransProgress += new CbFileSendedProgress(m_fileReceiverManager_FileReceivingPercent);

            // Attached here rather than in the constructor, so the unsubscription only runs when
            // the subscriptions above exist.
            this.Disposed += new EventHandler(FileTransferingViewer_Disposed);
            

        }
 
        private void FileTransferingViewer_Disposed(object sender, EventArgs e)
        {
            // Removing with freshly built delegates works because delegate equality compares the
            // target object and method, not the delegate instance.
            this.m_fileSenderManager.FileTransCompleted -= new CbGeneric<TransmittingFileInfo>(m_fileSenderManager_PeerReceiveFileCompleted);
            this.m_fileSenderManager.FileTransDisruptted -= new CbGeneric<TransmittingFileInfo,FileTransDisrupttedType>(m_fileSenderManager_PeerReceiveFileDisruptted);
            this.m_fileSenderManager.FileTransProgress -= new CbFileSendedProgress(m_fileSenderManager_FileSendedProgress);
            this.m_fileSenderManager.FileResumedTransStarted -= new CbGeneric<TransmittingFileInfo>(m_fileSenderManager_FileResumedTransStarted);
            this.m_fileReceiverManager.FileResumedTransStarted -= new CbGeneric<TransmittingFileInfo>(m_fileReceiverManager_FileResumedTransStarted);

            this.m_fileReceiverManager.FileTransCompleted -= new CbGeneric<TransmittingFileInfo>(m_fileReceiverManager_PeerSendFileCompleted);
            this.m_fileReceiverManager.FileTransDisruptted -= new CbGeneric<TransmittingFileInfo,FileTransDisrupttedType>(m_fileReceiverManager_PeerSendFileDisruptted);
            this.m_fileReceiverManager.FileTransProgress -= new CbFileSendedProgress(m_fileReceiverManager_FileReceivingPercent);
        }


        void m_fileReceiverManager_FileResumedTransStarted(TransmittingFileInfo fileInfo)
        {
            // Invoke blocks the manager's calling thread until the UI thread has run this same
            // method with the same argument.
            if (this.InvokeRequired)
            {
                this.Invoke(new CbGeneric<TransmittingFileInfo>(m_fileReceiverManager_FileResumedTransStarted), fileInfo);
                return;
            }

            // Unlike the other handlers, this one filters on DestUserID directly and never calls
            // GetItem, so a resumed receive creates no item and raises no FileTransStarted.
            if (this.myFriend != null && fileInfo.DestUserID != this.myFriend)
            {
                return;
            }

            // The false marks this as a received file; the sending-side counterpart passes true.
            this.FileResumedTransStarted(fileInfo.FileName, false);

        }
        void m_fileSenderManager_FileResumedTransStarted(TransmittingFileInfo fileInfo)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CbGeneric<TransmittingFileInfo>(m_fileSenderManager_FileResumedTransStarted), fileInfo);
                return;
            }

            if (!this.JudgeIsMyself(fileInfo.FileID))
            {
                return;
            }


            // GetItem may create the item here, in which case FileTransStarted is raised before
            // FileResumedTransStarted.
            FileTransferItem item = this.GetItem(fileInfo.FileID, true);
            if (item != null)
            {
                this.FileResumedTransStarted(fileInfo.FileName, true);
            }
        }

        /// <summary>
        /// True while the panel holds any control; it turns false only after the last item is
        /// removed.
        /// </summary>
        public bool IsFileTransfering
        {
            get
            {
                return this.m_pnl.Controls.Count > 0;
            }
        }

        /// <summary>
        /// 展示接收文件进度
        /// </summary>
        private void m_fileReceiverManager_FileReceivingPercent(string fileID, long partialFileLength, long fileTotalLength)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CbFileSendedProgress(this.m_fileReceiverManager_FileReceivingPercent), fileID, partialFileLength, fileTotalLength);
                return;
            }

            if (!this.JudgeIsMyself(fileID))
            {
                return;
            }
            // The first progress report for an unseen file creates its item, so this is normally
            // where a received transfer first appears.
            FileTransferItem item = this.GetItem(fileID, false);
            if (item != null)
            {
                item.SetProgress(partialFileLength, fileTotalLength);
            }
        }
        private void m_fileReceiverManager_PeerSendFileDisruptted(TransmittingFileInfo fileInfo,FileTransDisrupttedType disrupttedType)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CbGeneric<TransmittingFileInfo,FileTransDisrupttedType>(this.m_fileReceiverManager_PeerSendFileDisruptted), fileInfo,disrupttedType);
                return;
            }

            if (!this.JudgeIsMyself(fileInfo.FileID))
            {
                return;
            }
            // If no item exists but the receiver manager knows the file, GetItem creates one,
            // raises FileTransStarted, and the item is then removed at once.
            FileTransferItem item = this.GetItem(fileInfo.FileID, false);
            if (item != null)
            {
                // Removing the item runs m_pnl_ControlRemoved synchronously, so AllTaskFinished
                // can fire before FileTransDisruptted is raised just below.
                this.m_pnl.Controls.Remove(item);
                item.Dispose();
                // The direction reported is fileInfo.IsSending from the manager's record, not the
                // flag passed to GetItem.
                this.FileTransDisruptted(fileInfo.FileName,fileInfo.IsSending,disrupttedType);
            }

        }

        private void m_fileReceiverManager_PeerSendFileCompleted(TransmittingFileInfo fileInfo)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CbGeneric<TransmittingFileInfo>(this.m_fileReceiverManager_PeerSendFileCompleted), fileInfo);
                return;

            }
            if (!this.JudgeIsMyself(fileInfo.FileID))
            {
                return;
            }
            // Same sequence as the disruption handler: find or create, remove, dispose, then raise
            // FileTransCompleted after any AllTaskFinished.
            FileTransferItem item = this.GetItem(fileInfo.FileID, false);
            if (item != null)
            {
                this.m_pnl.Controls.Remove(item);
                item.Dispose();
                this.FileTransCompleted(fileInfo.FileName,fileInfo.IsSending);
            }
        }


        /// <summary>
        /// 展示我发送文件进度
        /// </summary>
        private void m_fileSenderManager_FileSendedProgress(string fileID, long partialFileLength, long fileTotalLength)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CbFileSendedProgress(this.m_fileSenderManager_FileSendedProgress), fileID, partialFileLength, fileTotalLength);
                return;
            }

            if (!this.JudgeIsMyself(fileID))
            {
                return;
            }

            // Passing true makes GetItem read from the sender manager when it has to create the
            // item.
            FileTransferItem item = this.GetItem(fileID, true);
            if (item != null)
            {
                item.SetProgress(partialFileLength, fileTotalLength);
            }
            
        }

        private void m_fileSenderManager_PeerReceiveFileDisruptted(TransmittingFileInfo fileInfo,FileTransDisrupttedType disrupttedType)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CbGeneric<TransmittingFileInfo,FileTransDisrupttedType>(this.m_fileSenderManager_PeerReceiveFileDisruptted), fileInfo,disrupttedType);
                return;
            }

            if (!this.JudgeIsMyself(fileInfo.FileID))
            {
                return;
            }
            // Removal order matters: the item leaves the panel first, so a ControlRemoved count of
            // zero means no transfer is still shown.
            FileTransferItem item = this.GetItem(fileInfo.FileID, true);
            if (item != null)
            {
                this.m_pnl.Controls.Remove(item);
                item.Dispose();
                this.FileTransDisruptted(fileInfo.FileName,fileInfo.IsSending,disrupttedType);
            }
        }

        private void m_fileSenderManager_PeerReceiveFileCompleted(TransmittingFileInfo fileInfo)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CbGeneric<TransmittingFileInfo>(this.m_fileSenderManager_PeerReceiveFileCompleted), fileInfo);
                return;
            }

            if (!this.JudgeIsMyself(fileInfo.FileID))
            {
                return;
            }
            // When this was the last item, listeners receive AllTaskFinished first and
            // FileTransCompleted second.
            FileTransferItem item = this.GetItem(fileInfo.FileID, true);
            if (item != null)
            {
                this.m_pnl.Controls.Remove(item);
                item.Dispose();
                this.FileTransCompleted(fileInfo.FileName,fileInfo.IsSending);
            }

        }

        //如果为空则新建
        private FileTransferItem GetItem(string fileID,bool isSending)
        {
            // When called off the UI thread, the call is re-run through Invoke with the two
            // arguments boxed in order, and the UI-thread result is returned.
            if (this.InvokeRequired)
            {
                object[] args = new object[2];
                args[0] = fileID;
                args[1] = isSending;
                return (FileTransferItem)this.Invoke(new GetOrAddItemDelegate(GetItem), args);
            }

            FileTransferItem item = null;
            // Controls in the panel that are not FileTransferItem are skipped by the as-cast; the
            // first item whose FileID matches is returned.
            foreach(object obj in this.m_pnl .Controls)
            {
                item = obj as FileTransferItem;
                if(item != null)
                {
                    if (item.TransmittingFileInfo.FileID == fileID)
                    {
                        return item;
                    }
                }
            }


            TransmittingFileInfo fileInfo = null;
            // isSending picks which manager's record backs a new item; a file known only to the
            // other manager yields null here.
            if (isSending)
            {
                fileInfo = this.m_fileSenderManager.GetFileInfo(fileID);
            }
            else
            {
                fileInfo = this.m_fileReceiverManager.GetFileInfo(fileID);
            }

            // A null result means neither a shown item nor a manager record exists, and callers
            // then skip the update.
            if (fileInfo == null)
            {
                return null;
            }
            item = new FileTransferItem();
            // The cancel hook is attached before Initialize and Add, so the item can report
            // cancellation as soon as it is visible.
            item.FileCanceled += new CbFileCanceled(Item_FileCanceled);
            item.Initialize(fileInfo);
            this.m_pnl.Controls.Add(item);

            // Raised only on creation, so each shown file produces FileTransStarted once while its
            // item lives.
            this.FileTransStarted(fileInfo.FileName,fileInfo.IsSending);
            return item;
        }

        /// <summary>
        /// The sender item is not used; only the file name and direction are forwarded to
        /// CancelFileButtonClicked.
        /// </summary>
        void Item_FileCanceled(FileTransferItem sender,string fileName,bool isSending)
        {
            this.CancelFileButtonClicked(fileName, isSending);
        }

        /// <summary>
        /// Decides whether a file belongs to this viewer: a file already shown always does;
        /// otherwise the sender record is tried first, then the receiver record.
        /// </summary>
        private bool JudgeIsMyself(string fileID)
        {
            foreach (FileTransferItem item in this.m_pnl.Controls)
            {
                if (item.TransmittingFileInfo.FileID == fileID)
                {
                    return true;
                }
            }

            TransmittingFileInfo fileInfo = this.m_fileSenderManager.GetFileInfo(fileID);
            if (fileInfo == null)
            {
                fileInfo = this.m_fileReceiverManager.GetFileInfo(fileID);
            }
            if (fileInfo == null)
            {
                return false;
            }

            // With myFriend "B", a file whose DestUserID is "C" returns false and is ignored,
            // while a null myFriend accepts every known file.
            if (this.myFriend == null || fileInfo.DestUserID == this.myFriend)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs after every removal, so with two items it fires AllTaskFinished only when the
        /// second one goes.
        /// </summary>
        private void m_pnl_ControlRemoved(object sender, ControlEventArgs e)
        {
            if (this.m_pnl.Controls.Count == 0)
            {
                this.AllTaskFinished();
            }
        }

        private IContainer components = null;
        private FlowLayoutPanel m_pnl;

        protected override void Dispose(bool disposing)
        {
            // components is only non-null if designer-created components were added to it;
            // base.Dispose then raises Disposed, which triggers the unsubscription handler.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The panel fills the whole control and holds the items, and its ControlRemoved event is
        /// wired here so that emptying it is detected.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_pnl = new FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // m_pnl
            // 
            this.m_pnl.BackColor = SystemColors.GradientActiveCaption;
            this.m_pnl.BackgroundImageLayout = ImageLayout.Stretch;
            this.m_pnl.Dock = DockStyle.Fill;
            this.m_pnl.Location = new Point(0, 0);
            this.m_pnl.Name = EncodedStringLookup.l("ZgBsAG8AdwBMAGEAeQBvAHUAdABQAGEAbgBlAGwAMQA=");
            this.m_pnl.Size = new Size(192, 193);
            this.m_pnl.TabIndex = 3;
            this.m_pnl.ControlRemoved += new ControlEventHandler(this.m_pnl_ControlRemoved);
            // 
            // FileTransferingViewer
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_pnl);
            this.Name = EncodedStringLookup.l("");
            this.Size = new Size(192, 193);
            this.ResumeLayout(false);
        }

    }
}

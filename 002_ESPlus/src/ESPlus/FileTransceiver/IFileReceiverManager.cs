/*
 * Declares the contracts for receiving files: events that report start, progress, completion and
 * interruption of a transfer; a receiver manager that looks up, accepts, feeds, cancels and lists
 * incoming files by file ID and sender; and a store of resumable items that can be enabled, given
 * a lifetime and matched against an incoming file. Both managers take their collaborators through
 * write-only properties.
 */
using System.Collections.Generic;
using ESBasic;

namespace ESPlus.FileTransceiver
{
    /// <summary>
    /// 文件传送的事件。
    /// </summary>
    public interface IFileTransferingEvents
    {
        event CbFileSendedProgress FileTransProgress;
        event CbGeneric<TransmittingFileInfo> FileTransCompleted;
        event CbGeneric<TransmittingFileInfo, FileTransDisrupttedType> FileTransDisruptted;
        event CbGeneric<TransmittingFileInfo> FileTransStarted;
    }

    /// <summary>
    /// 管理正在接收的文件。
    /// </summary>
    public interface IFileReceiverManager
    {
        IResumedFileManager ResumedFileManager { set; }
        ResumedFileItem MappingResumedFile4Receive(TransmittingFileInfo fileInfo);
        void ReadyToAcceptFile(TransmittingFileInfo fileInfo, ResumedFileItem resumedFileItem, bool agreeResume);
        TransmittingFileInfo GetFileInfo(string fileID);
        void HandleFilePackage(string senderID, FilePackage package);
        void CancelFileReceiving(string fileID, FileTransDisrupttedType disrupttedType);
        void OnSelfOffline();
        void OnDestUserOffline(string destUserID);
        string GetFileName(string fileID);
        List<string> GetAllReceivingFileIDs(string senderID);
    }

    /// <summary>
    /// 管理可续传的文件。
    /// </summary>
    public interface IResumedFileManager
    {
        int TTL4ResumedFileItem { get; set; }
        bool Enabled { get; set; }
        ESBasic.Loggers.IAgileLogger EsfLogger { set; }
        void Initialize();
        void Add(ResumedFileItem resumedFileItem);
        /// <summary>
        /// Returns the stored ResumedFileItem matching the incoming fileInfo, from which
        /// FileReceiver can reopen the partial temp file.
        /// </summary>
        ResumedFileItem Mapping4Receive(TransmittingFileInfo fileInfo);
        void Remove(ResumedFileItem resumedFileItem, bool deleteTempFile);
    }
}

/*
 * Writes one incoming file package by package into a temporary file and, on the last package,
 * moves it to the save path. A new receive starts an empty temp file; a resumed one reopens the
 * temp file named in a ResumedFileItem and continues after the bytes already received. The stream
 * field doubles as state: once completion or cancellation closes it and sets it to null, later
 * packages and cancels are ignored. All file work runs under one lock, and the completion and
 * interruption events fire after it is released.
 */
using System.IO;
using ESBasic;
using ESPlus.FileTransceiver;
using ReceiverContracts;

namespace FileReceiving
{
    /// <summary>
    /// 把一个文件的数据包依次写入保存路径旁的临时文件（保存路径加临时扩展名），收完后再改为保存的名称。
    /// </summary>
    internal class FileReceiver : IFileReceiver
    {
        private string fileID;
        private string saveFilePath;
        private string tempFilePath;
        private long fileSize;
        private long receivedCount = 0;
        private FileStream stream;
        private object locker = new object();

        public FileReceiver(string _fileID, string _saveFilePath, long _fileSize, string tempFileExtendName)
        {
            this.fileID = _fileID;
            this.saveFilePath = _saveFilePath;
            // The caller chooses the extension: "a.txt" with ".tmp" gives "a.txt.tmp".
            this.tempFilePath = _saveFilePath + tempFileExtendName;
            this.fileSize = _fileSize;
            // FileMode.Create truncates a temp file left over at that path.
            this.stream = new FileStream(this.tempFilePath, FileMode.Create, FileAccess.Write);
        }

        /// <summary>
        /// 续传：接着已接收的部分写入原来的临时文件。
        /// </summary>
        public FileReceiver(string _fileID, ResumedFileItem item)
        {
            this.fileID = _fileID;
            this.saveFilePath = item.LocalFileSavePath;
            this.tempFilePath = item.TempFilePath;
            this.fileSize = item.FileSize;
            this.receivedCount = item.ReceivedCount;
            this.stream = new FileStream(this.tempFilePath, FileMode.OpenOrCreate, FileAccess.Write);
            // SetLength cuts off anything written past the recorded count and Seek appends from
            // there: with ReceivedCount 4096 and a 5000-byte file, the last 904 bytes go and
            // writing resumes at 4096.
            this.stream.SetLength(this.receivedCount);
            this.stream.Seek(this.receivedCount, SeekOrigin.Begin);
        }

        public event CbGeneric<string> FileTransCompleted;
        public event CbFileTransDisruptted FileTransDisruptted;
        public event CbFileSendedProgress FileTransProgress;

        public string FileName
        {
            get { return Path.GetFileName(this.saveFilePath); }
        }

        public string TempFilePath
        {
            get { return this.tempFilePath; }
        }

        public string SaveFilePath
        {
            get { return this.saveFilePath; }
        }

        public long ReceivedCount
        {
            get { return this.receivedCount; }
        }

        public void HandleFilePackage(FilePackage package)
        {
            lock (this.locker)
            {
                if (this.stream == null)
                {
                    return;
                }
                // A package with no data is allowed, so a last package may only mark the end.
                if (package.Data != null)
                {
                    this.stream.Write(package.Data, 0, package.Data.Length);
                    this.receivedCount += package.Data.Length;
                }
                if (!package.IsLastPackage)
                {
                    // Progress for intermediate packages is raised inside the lock, before the
                    // next package can be written.
                    this.FileTransProgress?.Invoke(this.fileID, this.receivedCount, this.fileSize);
                    return;
                }
                this.stream.Close();
                this.stream = null;
                // File.Move throws if the target exists, so an older file at the save path is
                // deleted first.
                if (File.Exists(this.saveFilePath))
                {
                    File.Delete(this.saveFilePath);
                }
                File.Move(this.tempFilePath, this.saveFilePath);
            }
            this.FileTransProgress?.Invoke(this.fileID, this.receivedCount, this.fileSize);
            this.FileTransCompleted?.Invoke(this.fileID);
        }

        public void CancelFileReceiving(FileTransDisrupttedType disrupttedType, bool deleteTempFile)
        {
            lock (this.locker)
            {
                if (this.stream == null)
                {
                    return;
                }
                this.stream.Close();
                this.stream = null;
                // With false the partial temp file stays on disk, where the resuming constructor
                // can reopen it through a ResumedFileItem.
                if (deleteTempFile)
                {
                    File.Delete(this.tempFilePath);
                }
            }
            this.FileTransDisruptted?.Invoke(this.fileID, disrupttedType);
        }
    }
}

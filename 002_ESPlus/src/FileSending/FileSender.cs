/*
 * Sends one file to a destination in fixed-size packages on a single background thread, and can
 * resume from a given byte offset. SendFile returns at once, and DoSendFile reads the file in
 * large blocks, cuts each block into packages and hands them to the injected package sender. After
 * every package it raises a progress event, then pauses for SendingSpan milliseconds.
 * CancelFileSending sets a flag that the loop checks between packages. Each run ends with exactly
 * one completed or disrupted event.
 */
using System;
using ESPlus.FileTransceiver;
using System.Threading;
using System.IO;
using SenderContracts;
using FilePackageSending;
using ESBasic;
using ESBasic.Helpers;
using ESFramework.Passive;
using ESFramework.Server;

namespace FileSending
{
    /// <summary>
    /// send a file using a single thread.
    /// </summary>
    internal class FileSender : SenderContracts.IFileSender
    {
        /// <summary>
        /// The offset is where reading starts, so a resumed transfer sends only the bytes after it.
        /// </summary>
        public FileSender(FilePackageRouting.IFilePackageSender packageSender, string file_Path, string destID, DataPriority sendPriority, long _offset4ResumeFile)
        {
            this.filePackageSender = packageSender;
            this.filePath = file_Path;
            this.destID = destID;
            this.sendPriority = sendPriority;
            this.offset4ResumeFile = _offset4ResumeFile;

            // The static no-op handlers are created once and then shared by every instance;
            // subscribing them means each event has at least one handler, so raising it never
            // meets a null delegate.
            if (defaultCompletedHandler == null) defaultCompletedHandler = new CbFileTransCompleted(OnFileTransCompleted);
            this.FileTransCompleted += defaultCompletedHandler;

            if (defaultDisrupttedHandler == null) defaultDisrupttedHandler = new CbFileTransDisruptted(OnFileTransDisruptted);
            this.FileTransDisruptted += defaultDisrupttedHandler;

            if (defaultProgressHandler == null) defaultProgressHandler = new CbFileSendedProgress(OnFileTransProgress);
            this.FileTransProgress += defaultProgressHandler;
            
        }
        
        private FilePackageRouting.IFilePackageSender filePackageSender;
        /// <summary>
        /// Written by CancelFileSending on the caller's thread and read by the sending thread;
        /// volatile makes the change visible to the loop without a lock.
        /// </summary>
        private volatile bool mToInterrupt = false;
        private FileTransDisrupttedType disruptType = FileTransDisrupttedType.OtherCause;
        private string filePath = null;
        private string destID = null;
        private DataPriority sendPriority;
        private long offset4ResumeFile = 0;
        
        #region events and properties
        /// <summary>
        /// file transfer progress
        /// </summary>
        public event CbFileSendedProgress FileTransProgress;

        /// <summary>
        /// when this file transfer is disruptted.
        /// </summary>
        public event CbFileTransDisruptted FileTransDisruptted;

        /// <summary>
        /// when sending this file is completed
        /// </summary>
        public event CbFileTransCompleted FileTransCompleted;


        /// <summary>
        /// The ID is attached to every package and event, so it should be set before SendFile;
        /// otherwise the empty default is used.
        /// </summary>
        private string fileID = "";

        public string FileID
        {
            get { return fileID; }
            set { fileID = value; }
        }
        public string FileName
        {
            get { return FileHelper.GetFileNameNoPath(this.filePath); }
        }
        private int packageSize = 40 * 1024;//40k
        public int PackageSize
        {
            get { return packageSize; }
            set { packageSize = value; }
        }
        /// <summary>
        /// The pause limits the send rate: with 40 KiB packages and 20 ms per package, the rate
        /// stays below about 2 MB per second.
        /// </summary>
        private int sendingSpan = 20;
        /// <summary>
        /// every sending ,sleep some milseconds.
        /// </summary>
        public int SendingSpan
        {
            get { return sendingSpan; }
            set { sendingSpan = value; }
        }
        public long FileSize
        {
            get { return FileHelper.GetFileSize(this.filePath); }
        }
        private int fileReadBufferSize = 1024 * 1024; //1M bytes
        public int FileReadBufferSize
        {
            get { return fileReadBufferSize; }
            set { fileReadBufferSize = value; }
        }

        #endregion

        /// <summary>
        /// send file
        /// </summary>
        public void SendFile()
        {
            // BeginInvoke runs DoSendFile on a thread-pool thread, so errors and the outcome
            // arrive only through the events, never as an exception here.
            CbSimple cd = new CbSimple(this.DoSendFile);
            cd.BeginInvoke(null, null);
        }
        private void DoSendFile()
        {
            FileStream stream = null;
            try
            {
                stream = new FileStream(this.filePath, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read);
                // sendedSize starts at the offset, so progress counts the bytes sent before a
                // resume as already done. If the offset is at or past the end of the file, the
                // loop never runs and completion is reported with no package sent, and the same
                // happens for an empty file.
                stream.Seek(this.offset4ResumeFile, System.IO.SeekOrigin.Begin);

                long fileLength = stream.Length;
                long sendedSize = this.offset4ResumeFile;
                // A read buffer smaller than one package would make packageCount zero for every
                // full block, so it is raised to the package size.
                if (this.fileReadBufferSize < this.packageSize) this.fileReadBufferSize = this.packageSize; 
                byte[] readBuffer = new byte[this.fileReadBufferSize];
                byte[] packageBuffer = new byte[this.packageSize];

                while (sendedSize < fileLength && !this.mToInterrupt)
                {
                    long remaining = fileLength - sendedSize;
                    if (remaining > readBuffer.Length)
                    {
                        FileHelper.ReadFileData(stream, readBuffer, readBuffer.Length, 0);
                    }
                    else //less than fileReadBufferSize
                    {
                        // The final block gets an array of exactly the remaining size, so the
                        // division below sees only real file bytes; the int cast works because
                        // remaining does not exceed the previous buffer length.
                        readBuffer = new byte[remaining];
                        FileHelper.ReadFileData(stream, readBuffer, (int)remaining, 0);
                    }

                    // For example, a 1,048,576-byte block with 40,960-byte packages gives 25 full
                    // packages (1,024,000 bytes) and a last part of 24,576 bytes.
                    int packageCount = readBuffer.Length / this.packageSize;
                    int lastPartSize = readBuffer.Length % this.packageSize;
                    //we first dispatch packageCount packages
                    int index = 0;
                    for (; index < packageCount; index++)
                    {
                        if (this.mToInterrupt) break;
                        // The same packageBuffer array is refilled for each full package.
                        Buffer.BlockCopy(readBuffer, index * this.packageSize, packageBuffer, 0, this.packageSize);
                        sendedSize += packageBuffer.Length;
                        // The last-package flag is true only when the running total reaches the
                        // file length, which happens on the final package of the final block.
                        FilePackage package = new FilePackage(fileID, packageBuffer, sendedSize == fileLength);
                        this.filePackageSender.SendPackage(this.destID, package, this.sendPriority);

                        //trigger progress event
                        this.FileTransProgress(FileID, sendedSize, fileLength);

                        if (this.sendingSpan > 0 && !this.mToInterrupt)//sleep a few ms.
                        {
                            Thread.Sleep(this.sendingSpan);
                        }
                    }
                    //last part
                    if (lastPartSize>0 && !this.mToInterrupt)
                    {
                        byte[] lastData = new byte[lastPartSize];
                        Buffer.BlockCopy(readBuffer, packageCount * this.packageSize, lastData, 0, lastPartSize);
                        sendedSize += lastData.Length;
                        FilePackage package = new FilePackage(fileID, lastData, sendedSize == fileLength);
                        this.filePackageSender.SendPackage(this.destID, package, this.sendPriority);

                        //trigger progress event
                        this.FileTransProgress(FileID, sendedSize, fileLength);

                        if (this.sendingSpan > 0 && !this.mToInterrupt)//sleep a few ms.
                        {
                            Thread.Sleep(this.sendingSpan);
                        }
                    }
                }
                
                //sending completing
                if (!this.mToInterrupt)
                {
                    this.FileTransCompleted(FileID);
                }
                else
                {
                    this.FileTransDisruptted(FileID, this.disruptType);
                }
                
            }
            catch (System.Exception)
            {
                this.FileTransDisruptted(FileID, FileTransDisrupttedType.OtherCause);
            }
            finally
            {
                // The stream is closed on every path, including after a cancel or an exception.
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// interrupt
        /// </summary>
        public void CancelFileSending(FileTransDisrupttedType disruptType)
        {
            // The type is stored before the volatile flag is set, so a sending thread that sees
            // the flag also sees the type. A cancel made before the loop starts means no package
            // is sent and the transfer is reported as disrupted.
            this.disruptType = disruptType;
            this.mToInterrupt = true;
        }

        static  CbFileTransCompleted defaultCompletedHandler;
        /// <summary>
        /// this is just a dumb delegate; if there is no such default delegate, null ref exception will be reported each time of triggering this event when there is no this event registered.
        /// </summary>
        private static void OnFileTransCompleted(string fileID)
        { }

        static CbFileTransDisruptted defaultDisrupttedHandler;
        private static void OnFileTransDisruptted(string fileID, FileTransDisrupttedType disruptType)
        { }

        static CbFileSendedProgress defaultProgressHandler;
        private static void OnFileTransProgress(string fileID, long sendedSize, long totalSize)
        { }
    }
}

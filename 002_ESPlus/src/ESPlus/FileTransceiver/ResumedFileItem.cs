/*
 * Records where an interrupted receive stopped: who sent it, which file it was by original path,
 * size and last update time, where the partial data sits and where the finished file goes. All
 * values are fixed by the constructor, since every setter is private.
 */
using System;

namespace ESPlus.FileTransceiver
{
    /// <summary>
    /// 一个可续传的文件：中断时已接收的部分保存在临时文件中。
    /// </summary>
    public class ResumedFileItem
    {
        public ResumedFileItem(string senderID, string originFilePath, long fileSize, DateTime originFileLastUpdateTime, string tempFilePath, string localFileSavePath, long receivedCount)
        {
            this.SenderID = senderID;
            this.OriginFilePath = originFilePath;
            this.FileSize = fileSize;
            this.OriginFileLastUpdateTime = originFileLastUpdateTime;
            this.TempFilePath = tempFilePath;
            this.LocalFileSavePath = localFileSavePath;
            this.ReceivedCount = receivedCount;
        }

        public string SenderID { get; private set; }
        public string OriginFilePath { get; private set; }
        public long FileSize { get; private set; }
        public DateTime OriginFileLastUpdateTime { get; private set; }
        public string TempFilePath { get; private set; }
        public string LocalFileSavePath { get; private set; }
        /// <summary>
        /// Bytes already in TempFilePath; FileReceiver's resume constructor cuts the temp file to
        /// this length and writes on from there.
        /// </summary>
        public long ReceivedCount { get; private set; }
    }
}

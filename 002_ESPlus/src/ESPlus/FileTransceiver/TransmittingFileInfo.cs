/*
 * Describes one file in transit for the events and handlers that report on it. Everything but
 * LocalSaveFilePath is fixed by the constructor; the save path has a public setter and stays null
 * until something sets it.
 */
using System;

namespace ESPlus.FileTransceiver
{
    /// <summary>
    /// 正在传送的文件的信息。
    /// </summary>
    public class TransmittingFileInfo
    {
        public TransmittingFileInfo(string fileID, string originFilePath, DateTime originFileLastUpdateTime, string accepterID, string senderID, long fileSize, bool isSender)
        {
            this.FileID = fileID;
            this.OriginFilePath = originFilePath;
            this.OriginFileLastUpdateTime = originFileLastUpdateTime;
            this.AccepterID = accepterID;
            this.SenderID = senderID;
            this.FileSize = fileSize;
            this.IsSender = isSender;
        }

        public string FileID { get; private set; }
        public string OriginFilePath { get; private set; }
        public DateTime OriginFileLastUpdateTime { get; private set; }
        public string AccepterID { get; private set; }
        public string SenderID { get; private set; }
        public long FileSize { get; private set; }
        /// <summary>
        /// Tells which side holds this record; SenderID and AccepterID are both filled either way.
        /// </summary>
        public bool IsSender { get; private set; }

        /// <summary>
        /// 接收端保存文件的路径。
        /// </summary>
        public string LocalSaveFilePath { get; set; }
    }
}

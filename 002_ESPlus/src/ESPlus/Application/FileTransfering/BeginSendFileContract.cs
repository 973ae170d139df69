/*
 * A serializable offer to transfer one file, holding its source path, length, last write time, a
 * free-form comment and the fileID that later messages about the transfer refer to. FileOutter
 * fills it when a send starts, and FilePassiveProcesser reads it to build the receiver's
 * TransmittingFileInfo.
 */
namespace ESPlus.Application.FileTransfering
{
    [System.Serializable]
    public class BeginSendFileContract
    {
        string originFilePath;
        System.DateTime lastUpdateTime;
        /// <summary>
        /// When the parameterless constructor is used, the length stays 0, fileID stays empty and
        /// comment stays null.
        /// </summary>
        long fileLength = 0;
        string fileID = "";
        string comment = null;

        public BeginSendFileContract()
        {
        }

        public BeginSendFileContract(string _originFilePath, long file_len, System.DateTime _lastUpdateTime, string _comment, string file_ID)
        {
            this.originFilePath = _originFilePath;
            this.fileLength = file_len;
            this.lastUpdateTime = _lastUpdateTime;
            this.comment = _comment;
            this.fileID = file_ID;
        }

        public string OriginFilePath
        {
            get { return this.originFilePath; }
            set { this.originFilePath = value; }
        }

        public long FileLength
        {
            get { return this.fileLength; }
            set { this.fileLength = value; }
        }

        public System.DateTime LastUpdateTime
        {
            get { return this.lastUpdateTime; }
            set { this.lastUpdateTime = value; }
        }

        public string FileID
        {
            get { return this.fileID; }
            set { this.fileID = value; }
        }

        public string Comment
        {
            get { return this.comment; }
            set { this.comment = value; }
        }
    }
}

/*
 * Decides where an offered file is saved. A resumed file keeps its earlier save path, and a new
 * file takes the file-name part of the comment, relative to the current directory.
 */
using ESPlus.FileTransceiver;


namespace ESPlus.Application.FileTransfering.Passive
{
    public class FileBusinessHandler : IFileHandler, IFileBusinessHandler
    {
        #region IFileHandler 成员

        public virtual string ReadyToAcceptFile(string senderID, string fileName, long fileLength, string comment, string fileID, ResumedFileItem resumedFileItem)
        {
            if (resumedFileItem != null)//续传
            {
                return resumedFileItem.LocalFileSavePath;
            }
            // A null comment yields null, which FilePassiveProcesser treats as a refusal.
            return System.IO.Path.GetFileName(comment); //发送方指定的文件名，存于当前目录
        }

        /// <summary>
        /// 空...
        /// </summary>
        public void OnResponseOfReceiver(TransmittingFileInfo info, bool agreed)
        {
        }

        #endregion
    }
}

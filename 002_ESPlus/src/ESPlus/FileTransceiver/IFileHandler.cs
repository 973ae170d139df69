namespace ESPlus.FileTransceiver
{
    /// <summary>
    /// 决定是否接收文件。
    /// </summary>
    public interface IFileHandler
    {
        /// <summary>
        /// 返回保存文件的路径；返回null表示拒绝接收。
        /// </summary>
        string ReadyToAcceptFile(string senderID, string fileName, long fileLength, string comment, string fileID, ResumedFileItem resumedFileItem);
    }

    /// <summary>
    /// 文件传送的业务处理器。
    /// </summary>
    public interface IFileBusinessHandler : IFileHandler
    {
        /// <summary>
        /// 接收方对发送请求的回复
        /// </summary>
        void OnResponseOfReceiver(TransmittingFileInfo info, bool agreed);
    }
}

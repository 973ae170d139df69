namespace ESPlus.FileTransceiver
{
    /// <summary>
    /// 文件传送中断的原因。
    /// </summary>
    public enum FileTransDisrupttedType
    {
        /// <summary>
        /// 本方主动取消
        /// </summary>
        ActiveCancel = 0,
        /// <summary>
        /// 对方取消
        /// </summary>
        DestCancel,
        /// <summary>
        /// 本方掉线
        /// </summary>
        SelfOffline,
        /// <summary>
        /// 对方掉线
        /// </summary>
        DestOffline,
        OtherCause
    }

    public delegate void CbFileSendedProgress(string fileID, long finishedLen, long totalLen);

    public delegate void CbFileTransDisruptted(string fileID, FileTransDisrupttedType disrupttedType);
}

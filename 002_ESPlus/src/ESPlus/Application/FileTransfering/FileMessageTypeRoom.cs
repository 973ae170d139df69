/*
 * File-transfer message types, stored as offsets 1 to 5 from start key 300. The base Initialize
 * turns them into 301 to 305, the range the file processor's CanProcess matches.
 */
using ESPlus.Core;

namespace ESPlus.Application.FileTransfering
{
    /// <summary>
    /// 文件传送的消息类型（300起：BeginSendFile 301 ... CancelFileReceiving 305）。
    /// </summary>
    public class FileMessageTypeRoom : BaseMessageTypeRoom
    {
        public FileMessageTypeRoom() : base(300)
        {
        }

        public int BeginSendFile { get; set; } = 1;
        public int RejectOrAcceptFile { get; set; } = 2;
        public int FilePackageData { get; set; } = 3;
        public int CancelFileSending { get; set; } = 4;
        public int CancelFileReceiving { get; set; } = 5;
    }
}

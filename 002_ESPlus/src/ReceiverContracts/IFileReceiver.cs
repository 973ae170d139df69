/*
 * Declares what a receiver of one file exposes: completion, interruption and progress events, its
 * file name and paths, the bytes received so far, and calls to feed it packages or cancel it.
 */
using ESBasic;
using ESPlus.FileTransceiver;

namespace ReceiverContracts
{
    /// <summary>
    /// 接收一个文件。
    /// </summary>
    internal interface IFileReceiver
    {
        event CbGeneric<string> FileTransCompleted;
        event CbFileTransDisruptted FileTransDisruptted;
        event CbFileSendedProgress FileTransProgress;

        string FileName { get; }
        string TempFilePath { get; }
        string SaveFilePath { get; }
        long ReceivedCount { get; }

        void HandleFilePackage(FilePackage package);
        void CancelFileReceiving(FileTransDisrupttedType disrupttedType, bool deleteTempFile);
    }
}

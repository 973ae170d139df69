/*
 * Declares how the server sends custom information: to one user, to a local client, as a query
 * that returns bytes, or as a broadcast to a group ID. It also raises an event for each received
 * item except acknowledgements.
 */
using ESBasic;

namespace ESPlus.Application.CustomizeInfo.Server
{
    /// <summary>
    /// 服务端向客户端发送自定义信息的控制器
    /// </summary>
    public interface ICustomizeInfoController
    {
        /// <summary>
        /// 收到任何一条自定义信息（Ack除外）
        /// </summary>
        event CbGeneric<Information> InformationReceived;

        void Send(string userID, int informationType, byte[] info);
        void SendCertainlyToLocal(string userID, int informationType, byte[] info);
        void Post(string userID, int informationType, byte[] info);
        byte[] QueryLocalClient(string userID, int informationType, byte[] info);
        void SendBroacast(string groupID, int informationType, byte[] info);
        void PostBroacast(string groupID, int informationType, byte[] info);
    }
}

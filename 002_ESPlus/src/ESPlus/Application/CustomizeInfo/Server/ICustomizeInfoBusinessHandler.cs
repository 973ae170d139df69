namespace ESPlus.Application.CustomizeInfo.Server
{
    /// <summary>
    /// 自定义信息的服务端业务处理器
    /// </summary>
    public interface ICustomizeInfoBusinessHandler
    {
        /// <summary>
        /// 处理客户端发给服务端的信息
        /// </summary>
        void HandleInformation(string sourceUserID, int informationType, byte[] info);

        /// <summary>
        /// 接收者不在线，信息未能转发
        /// </summary>
        void OnTransmitFailed(Information information);

        /// <summary>
        /// 处理客户端的请求，返回的内容即回复
        /// </summary>
        byte[] HandleRequest(string sourceUserID, int requestInfoType, byte[] requestInfo);
    }
}

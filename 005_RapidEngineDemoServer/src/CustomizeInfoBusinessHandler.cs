/*
 * Server handler for custom messages from clients: one-way information and transmit failures are
 * received and dropped, while HandleRequest replies only to ClientCallServer requests by decoding
 * the UTF-8 text, appending a suffix and re-encoding it.
 */
using System.Text;
using ESPlus.Application.CustomizeInfo.Server;

namespace RapidEngineDemo.Server
{
    /// <summary>
    /// 自定义消息服务端业务处理器。
    /// </summary>
    public class CustomizeInfoBusinessHandler : ICustomizeInfoBusinessHandler
    {
        #region ICustomizeInfoBusinessHandler 成员

        public void HandleInformation(string sourceUserID, int informationType, byte[] info)
        {
        }

        public void OnTransmitFailed(ESPlus.Application.CustomizeInfo.Information information)
        {
        }

        //处理自定义请求的示例：
        public byte[] HandleRequest(string sourceUserID, int requestInfoType, byte[] requestInfo)
        {
            if (requestInfoType == InformationTypes.ClientCallServer)
            {
                string requestInfoString = Encoding.UTF8.GetString(requestInfo);
                // For example, a request whose bytes spell "ping" comes back as the UTF-8 bytes of
                // "ping 已经被服务端处理了！".
                string respnseInfoString = requestInfoString + " 已经被服务端处理了！";
                return Encoding.UTF8.GetBytes(respnseInfoString);
            }
            else
                return null;
        }

        #endregion
    }
}

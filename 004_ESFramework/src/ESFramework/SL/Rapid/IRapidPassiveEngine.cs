/*
 * Client entry point: Initialize takes user credentials, the server address and both business
 * handlers and returns a LogonResult; the basic and custom senders and the TCP engine are exposed
 * as properties, next to heartbeat and response-timeout settings.
 */
using ESFramework.SL.Application.Basic;
using ESFramework.SL.Application.CustomizeInfo;
using ESFramework.SL.Core;

namespace ESFramework.SL.Rapid
{
    public interface IRapidPassiveEngine
    {
        string SystemToken { get; set; }
        string CurrentUserID { get; }
        int HeartBeatSpanInSecs { get; set; }
        int WaitResponseTimeoutInSecs { get; set; }

        IBasicOutter BasicOutter { get; }
        ICustomizeInfoOutter CustomizeInfoOutter { get; }
        ITcpPassiveEngine TcpPassiveEngine { get; }
        LogonResult Initialize(string userID, string logonPassword, string serverIP, int serverPort, IBasicBusinessHandler basicHandler, ICustomizeInfoBusinessHandler customizeHandler);
        void Close();
    }
}

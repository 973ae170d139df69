/*
 * Server login check: VerifyUser returns true for any token, user ID and password, so every client
 * login passes.
 */
using ESPlus.Application.Basic;
using ESPlus.Application.Basic.Server;

namespace RapidEngineDemo.Server
{
    /// <summary>
    /// 基础功能服务端业务处理器，用于响应客户端登录时获取相应用户身份验证结果的请求。
    /// </summary>
    public class BasicBusinessHandler : IBasicBusinessHandler
    {
        #region IBasicBusinessHandler 成员

        public bool VerifyUser(string systemToken, string userID, string password)
        {
            return true;
        }

        #endregion
    }
}

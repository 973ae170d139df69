namespace ESPlus.Application.Basic.Server
{
    /// <summary>
    /// 基础功能的服务端业务处理器
    /// </summary>
    public interface IBasicBusinessHandler
    {
        /// <summary>
        /// 验证登录的用户
        /// </summary>
        bool VerifyUser(string systemToken, string userID, string password);
    }
}

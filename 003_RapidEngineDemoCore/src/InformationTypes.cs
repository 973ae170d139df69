/*
 * Integer codes distinguishing message kinds passed between client and server.
 */
namespace RapidEngineDemo.Core
{
    public static class InformationTypes
    {
        public const int Chat = 0; //文本聊天消息
        public const int ClientCallServer = 100; //客户端请求调用服务端的某个方法，回调接口
    }
}

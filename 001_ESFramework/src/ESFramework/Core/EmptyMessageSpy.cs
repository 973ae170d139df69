namespace ESFramework.Core
{
    /// <summary>
    /// 消息截获器
    /// </summary>
    public sealed class EmptyMessageSpy:IMessageSpy
    {
        /// <summary>
        /// 接受到消息时判断是否截获
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>如果返回false,那么该消息将不进入Nake系统</returns>
        public bool  SpyMessageReceived(IMessage msg)
        {
            return true;
        }

        /// <summary>
        /// 发送消息时判断是否截获
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>如果返回false,那么该消息将不被发送</returns>
        public bool SpyMessageToBeSent(IMessage msg)
        {
            return true;
        }
    }
}

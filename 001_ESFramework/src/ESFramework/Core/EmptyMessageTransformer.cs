namespace ESFramework.Core
{
    /// <summary>
    /// 空的消息转换器
    /// </summary>
    public sealed class EmptyMessageTransformer:IMessageTransformer
    {
        /// <summary>
        /// 截获并转换收到的消息
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public IMessage CaptureReceivedMessage(IMessage msg)
        {
            return msg;
        }

        /// <summary>
        /// 截获并转换将要发送的消息
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public IMessage CaptureBeforeSendMessage(IMessage msg)
        {
            return msg;
        }
    }
}

using ESBasic;
namespace ESFramework.Core
{
    /// <summary>
    /// 空的消息管道
    /// </summary>
    public class EmptyMessagePipe:IMessagePipe
    {
        /// <summary>
        /// 消息监督器
        /// </summary>
        public IMessageSpy GatewayMessageSpy
        {
            set
            {
            }
        }

        /// <summary>
        /// 消息转换器
        /// </summary>
        public IMessageTransformer MessageTransformer
        {
            set
            {
            }
        }

        /// <summary>
        /// 内部消息监督器
        /// </summary>
        public IMessageSpy InnerMessageSpy
        {
            set
            {
            }
        }

        /// <summary>
        /// 实例
        /// </summary>
        public IMessage PipeOutMessage(IMessage msg)
        {
            return msg;
        }

        /// <summary>
        /// 实例
        /// </summary>
        public IMessage PipeInMessage(IMessage msg)
        {
            return msg;
        }
        /// <summary>
        /// Message被forbid
        /// </summary>
        public event CbGeneric<IMessage> MessageForbidden;
    }
}

/*
 * Chains several message transformers, feeding each one's output into the next. Received messages
 * pass through the list from first to last and outgoing ones from last to first, so with [A, B] a
 * received message becomes B(A(m)) and an outgoing one A(B(m)).
 */
using System.Collections.Generic;

namespace ESFramework.Core
{
    /// <summary>
    /// 消息转换器
    /// </summary>
    public sealed class ContainerStyleTransformer:IMessageTransformer
    {
        /// <summary>
        /// Null resets to an empty list, and an empty list makes both methods return the message
        /// unchanged.
        /// </summary>
        public IList<IMessageTransformer> TransformerList
        {
            set
            {
                if (value == null)
                {
                    this.list  = new List<IMessageTransformer>();
                }
                else
                {
                    this.list = value;
                }
            }
        }
        private IList<IMessageTransformer> list = new List<IMessageTransformer>();

        /// <summary>
        /// 截获并转换收到的消息
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public IMessage CaptureReceivedMessage(IMessage msg)
        {
            // A null message skips the chain entirely, but a transformer that returns null hands
            // that null on to the next one.
            if (msg == null)
            {
                return null;
            }
            IMessage ret = msg;
            for (int i = 0; i <list.Count; i++)//顺序
            {
                IMessageTransformer tx = this.list[i];
                ret = tx.CaptureReceivedMessage(ret);
            }
            return ret;
        }

        /// <summary>
        /// 截获并转换将要发送的消息
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public IMessage CaptureBeforeSendMessage(IMessage msg)
        {
            if (msg == null)
            {
                return null;
            }
            IMessage ret = msg;
            // Reverse order undoes the receive order, so the first transformer in the list is the
            // last to touch outgoing messages.
            for (int i = this.list.Count - 1; i >= 0; i--)//倒序
            {
                IMessageTransformer tx = this.list[i];
                ret = tx.CaptureBeforeSendMessage(ret);
            }
            return ret;
        }
    }
}

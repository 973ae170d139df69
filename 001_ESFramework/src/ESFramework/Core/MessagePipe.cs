/*
 * Filters and transforms messages crossing between the network side and the application side.
 * Incoming messages are checked by the gateway spy, transformed, then checked by the inner spy.
 * Outgoing messages go through the inner spy, the transformer and the gateway spy, the reverse
 * order. A refusal at any check raises MessageForbidden and returns null. All three parts start as
 * pass-through implementations, so a new pipe returns messages unchanged.
 */
using ESBasic;

namespace ESFramework.Core
{
    /// <summary>
    /// 消息管道。用户可以替换ESF的默认消息管道
    /// </summary>
    public class MessagePipe : IMessagePipe
    {
        private IMessageTransformer messageTransformer;
        private IMessageSpy messageSpy;
        private IMessageSpy gatewayMessageSpy;

        /// <summary>
        /// One no-op handler shared by all instances and added to each instance's event, so the
        /// event has a handler from construction and is raised without a null check.
        /// </summary>
        private static CbGeneric<IMessage> MessageForbiddenEmptyDelegate;

        public MessagePipe()
        {
            this.messageTransformer = new EmptyMessageTransformer();
            this.messageSpy = new EmptyMessageSpy();
            this.gatewayMessageSpy = new EmptyMessageSpy();
            if (MessagePipe.MessageForbiddenEmptyDelegate == null)
                MessagePipe.MessageForbiddenEmptyDelegate = new CbGeneric<IMessage>(MessagePipe.Empty);
            this.MessageForbidden += MessagePipe.MessageForbiddenEmptyDelegate;
        }

        /// <summary>
        /// Message消息类型转换器
        /// </summary>
        public IMessageTransformer MessageTransformer
        {
            get
            {
                return this.messageTransformer;
            }
            set
            {
                // Null installs an EmptyMessageTransformer, so the transform step can be called
                // unconditionally.
                this.messageTransformer = value ?? new EmptyMessageTransformer();
            }
        }

        /// <summary>
        /// 实例
        /// </summary>
        public IMessageSpy InnerMessageSpy
        {
            set
            {
                // Null is ignored and the previous spy is kept.
                if (value != null)
                {
                    this.messageSpy = value ?? new EmptyMessageSpy();
                }
            }
        }

        /// <summary>
        /// 实例
        /// </summary>
        public IMessageSpy GatewayMessageSpy
        {
            set
            {
                // Null is ignored and the previous spy is kept.
                if (value != null)
                {
                    this.gatewayMessageSpy = value ?? new EmptyMessageSpy();
                }
            }
        }
        
        /// <summary>
        /// Message被forbid
        /// </summary>
        public event CbGeneric<IMessage> MessageForbidden;

        /// <summary>
        /// 实例
        /// </summary>
        public IMessage PipeOutMessage(IMessage msg)
        {
            bool allowSendOut = this.messageSpy.SpyMessageToBeSent(msg);
            if (!allowSendOut)
            {
                this.MessageForbidden(msg);
                return null;
            }
            // The gateway spy then judges the transformed message, which is what is actually
            // returned for sending.
            IMessage handledMessage = this.messageTransformer.CaptureBeforeSendMessage(msg);
            allowSendOut = this.gatewayMessageSpy.SpyMessageToBeSent(handledMessage);
            if (!allowSendOut)
            {
                // Even after transformation, the event reports the message as it was passed in.
                this.MessageForbidden(msg);
                return null;
            }
            else
            {
                return handledMessage;
            }
        }

        /// <summary>
        /// 实例
        /// </summary>
        public IMessage PipeInMessage(IMessage msg)
        {
            // The gateway spy sees the raw message first; the inner spy sees only what the
            // transformer produced.
            bool allowPipeIn = this.gatewayMessageSpy.SpyMessageReceived(msg);
            if (!allowPipeIn)
            {
                this.MessageForbidden(msg);
                return null;
            }
            IMessage handledMessage = this.messageTransformer.CaptureReceivedMessage(msg);
            allowPipeIn = this.messageSpy.SpyMessageReceived(handledMessage);
            if (!allowPipeIn)
            {
                this.MessageForbidden(msg);
                return null;
            }
            else
            {
                return handledMessage;
            }
        }

        /// <summary>
        /// No-op target for the shared default handler.
        /// </summary>
        private static void Empty(IMessage nil) { }
    }
}

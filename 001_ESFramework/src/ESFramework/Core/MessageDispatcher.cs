/*
 * Handles one request: the inbound side of a message pipe filters it, a dispatcher turns the
 * result into a response, and the outbound side of the pipe filters that response. A null at any
 * step ends processing with null, and any exception is logged at high level and also yields null.
 */
using ESBasic.Loggers;
namespace ESFramework.Core
{
    /// <summary>
    /// 消息的分发器
    /// </summary>
    public sealed class MessageDispatcher:IMessageDispatcher
    {
        /// <summary>
        /// Null is ignored, so the previous logger stays in place.
        /// </summary>
        public IAgileLogger  EsfLogger
        {
            set
            {
                if (value != null)
                {
                    this.esfLogger  = value?? new EmptyAgileLogger();
                }
            }
        }
        private IAgileLogger esfLogger=new  EmptyAgileLogger();

        public INakeDispatcher NakeDispatcher
        {
            set
            {
                this.nakeDispatcher = value;
            }
        }
        private INakeDispatcher nakeDispatcher;

        public IMessagePipe MessagePipe
        {
            get
            {
                return this.messagePipe;
            }
            set
            {
                // Null installs an EmptyMessagePipe, which returns messages unchanged in both
                // directions.
                this.messagePipe  = value??new EmptyMessagePipe();
            }
        }
        private IMessagePipe messagePipe=new  EmptyMessagePipe();

        public MessageDispatcher()
        {
            
        }

        /// <summary>
        /// Stores pipe as given, without the null substitution that the MessagePipe setter applies.
        /// </summary>
        public MessageDispatcher(INakeDispatcher dispatcher,IMessagePipe pipe)
        {
            this.nakeDispatcher=dispatcher;
            this.messagePipe = pipe;
        }

        /// <summary>
        /// 分发消息
        /// </summary>
        /// <param name="reqMsg"></param>
        /// <returns></returns>
        public IMessage DispatchMessage(IMessage reqMsg)
        {
            try
            {
                // A null result means a spy in the pipe refused the message or a transformer
                // returned null.
                IMessage precessedReqMsg = this.messagePipe.PipeInMessage(reqMsg);
                if (precessedReqMsg == null)
                {
                    //被截获，或者被抛入黑洞
                    return null;
                }
                // When nakeDispatcher was never set, this call throws, and the catch below logs
                // the exception and returns null.
                IMessage respMsg = this.nakeDispatcher.DispatchMessage(precessedReqMsg);

                if (respMsg == null)
                {
                    return null;
                }

                // The property reads the same field as messagePipe above.
                return this.MessagePipe.PipeOutMessage(respMsg);
            }
            catch (System.Exception ee)
            {
                // Logs the exception with the request's text at ErrorLevel.High, then returns
                // null, so callers see the same result as for a refused message.
                this.esfLogger.Log(ee, string.Format(StringLookup.DecodeBase64Unicode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4AQwBvAHIAZQAuAE0AZQBzAHMAYQBnAGUARABpAHMAcABhAHQAYwBoAGUAcgAuAEQAaQBzAHAAYQB0AGMAaABNAGUAcwBzAGEAZwBlACAALQAgAHsAMAB9AA=="),reqMsg.ToString()), ErrorLevel.High);
                return null;
            }
        }
    }
}

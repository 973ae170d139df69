/*
 * Routes a message to the processer that the factory returns for its message type, and returns
 * that processer's reply. A factory must be set, through the constructor or the write-only
 * ProcesserFactory property, before DispatchMessage is called.
 */
using System;

namespace ESFramework.Core
{
    public sealed class NakeDispatcher : INakeDispatcher
    {
        private IProcesserFactory factory = null;

        public NakeDispatcher()
        {   
        }

        public NakeDispatcher(IProcesserFactory factory)
        {
            this.factory = factory;
        }

        public IProcesserFactory ProcesserFactory
        {
            set
            {
                this.factory = value;
            }
        }

        public IMessage DispatchMessage(IMessage msg)
        {
            // With no factory set, this call fails on a null reference. A null result means no
            // processer accepts this message type.
            IMessageProcesser processer = this.factory.CreateProcesser(msg.Header.MessageType);
            if (processer == null)
            {
                string str = string.Format(StringLookup.DecodeBase64Unicode("VABoAGUAIABNAGUAcwBzAGEAZwBlACAAUAByAG8AYwBlAHMAcwBlAHIAIABPAG4AIABLAGUAeQAgAFsAewAwAH0AXQAgAGkAcwAgAG4AbwB0ACAAZgBvAHUAbgBkACAAIQA="), msg.Header.MessageType);
                // The exception text is built from a format string fetched from StringLookup, with
                // the message type as its argument.
                throw new Exception(str);
            }

            return processer.ProcessMessage(msg);
        }
    }
}

/*
 * Combines several message spies into one: each is asked in list order whether a message may be
 * received or sent, and the first refusal decides. When Enabled is false, both checks pass every
 * message without consulting the list.
 */
using System.Collections.Generic;

namespace ESFramework.Core
{
    /// <summary>
    /// 消息截获器
    /// </summary>
    public sealed class ContainerStyleMessageSpy:IMessageSpy
    {
        /// <summary>
        /// Null installs a new empty list, so the loops never see a null list; a non-null list is
        /// kept by reference.
        /// </summary>
        public IList<IMessageSpy> SpyList
        {
            set
            {
                if (value == null)
                {
                    this.spyList  = new List<IMessageSpy>();
                }
                else
                {
                    this.spyList = value;
                }
            }
        }
        private IList<IMessageSpy> spyList=new List<IMessageSpy>();

        /// <summary>
        /// 是否是可用的
        /// </summary>
        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
            }
        }
        private bool enabled=true;

        /// <summary>
        /// 接受到消息时判断是否截获
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SpyMessageReceived(IMessage msg)
        {
            if (!this.enabled)
            {
                return true;
            }
            // Spies after the first one that returns false are not called; an empty list allows
            // the message.
            foreach (IMessageSpy spy in  this.spyList )
            {
                bool ret = spy.SpyMessageReceived(msg);
                if (!ret)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 发送消息时判断是否截获
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SpyMessageToBeSent(IMessage msg)
        {
            if (!this.enabled )
            {
                return true;
            }
            // Same order and short-circuit as for received messages.
            foreach (IMessageSpy spy in this.spyList)
            {
                bool ret = spy.SpyMessageToBeSent(msg);
                if (!ret)
                {
                    return false;
                }
            }
            return true;
        }
    }
}

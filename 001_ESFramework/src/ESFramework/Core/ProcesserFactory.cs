/*
 * Finds the first processer in a list that accepts a given message type, and caches that answer
 * per type so later lookups skip the scan. The list comes from a constructor or the write-only
 * ProcesserList property. Replacing the list does not clear types already cached, so those types
 * keep their old processer.
 */
using System.Collections.Generic;
using System.Collections;

using ESBasic.Collections;

namespace ESFramework.Core
{
    public sealed class ProcesserFactory : IProcesserFactory
    {
        private SortedArray<int, IMessageProcesser> dicPool = new SortedArray<int, IMessageProcesser>();
        private object obj = new object();

        public ProcesserFactory()
        {   
        }

        public ProcesserFactory(IMessageProcesser singleProcesser)
        {
            this.processerList = new List<IMessageProcesser>();
            this.processerList.Add(singleProcesser);
        }

        public ProcesserFactory(IEnumerable<IMessageProcesser> processers)
        {
            this.processerList = new List<IMessageProcesser>(processers);
        }

        private IList<IMessageProcesser> processerList = new List<IMessageProcesser>();

        /// <summary>
        /// 存储所有Processer.
        /// </summary>
        public IList<IMessageProcesser> ProcesserList
        {
            set
            {
                this.processerList = value;
            }
        }

        /// <summary>
        /// 创建一个可以处理特定类型消息的Processer.
        /// </summary>
        public IMessageProcesser CreateProcesser(int messageType)
        {
            //首先从池子里找，如果没有，则新建。
            if (this.dicPool.ContainsKey(messageType))
            {
                // A cache hit returns without taking the lock and without calling any CanProcess.
                return this.dicPool[messageType];
            }

            IMessageProcesser target = null;
            // List order decides ties: the first processer whose CanProcess returns true wins,
            // even if later ones also accept the type.
            foreach (IMessageProcesser processer in this.processerList)
            {
                if (processer.CanProcess(messageType))
                {
                    target = processer;
                    break;
                }
            }

            if (target != null)
            {
                // Two threads that both missed the cache may both reach this point, so the check
                // is repeated under the lock to avoid adding the same key twice. A miss (null) is
                // never cached, so an unknown type rescans the list on every call.
                lock (this.obj)
                {
                    if (!this.dicPool.ContainsKey(messageType))
                    {
                        this.dicPool.Add(messageType, target);
                    }
                }
            }
            return target;
        }
    }
}

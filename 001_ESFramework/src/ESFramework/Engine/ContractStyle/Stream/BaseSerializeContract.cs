using System;

using ESBasic.Helpers;

namespace ESFramework.Engine.ContractStyle.Stream
{
    /// <summary>
    /// 作为一个Contract的基类. Contract用于独立MessageBody到一个Dll中.
    /// </summary>
    [Serializable]
    abstract public class BaseSerializeContract : ICloneable
    {
        protected BaseSerializeContract()
        {            
        }

        public byte[] ToStream()
        {
            return SerializeHelper.SerializeObject(this);
        }

        /// <summary>
        /// 浅拷贝.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public static TBody ParseBodyContract<TBody>(StreamMessage msg)
        {
            try
            {
                return (TBody)SerializeHelper.DeserializeBytes(msg.Body.Data, msg.Body.Offset, msg.StreamMessageHeader.MessageBodyLength);
            }
            catch (Exception)
            {
                return default(TBody);
            }
        }
    }
}

/*
 * Names a choice between the property and field serializers and lets a class carry that choice as
 * an attribute, one per class, fixed when the attribute is constructed. Property is the zero
 * value, so default(SerializeStrategy) is Property.
 */
using System;

namespace ESPlus.Serialization
{
    /// <summary>
    /// 流契约的序列化方式
    /// </summary>
    public enum SerializeStrategy
    {
        /// <summary>
        /// 按属性序列化（CompactPropertySerializer），缺省方式
        /// </summary>
        Property = 0,
        /// <summary>
        /// 按字段序列化（CompactFieldSerializer）
        /// </summary>
        Field = 1
    }

    /// <summary>
    /// 指定流契约的序列化方式
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class StreamContratAttribute : Attribute
    {
        private SerializeStrategy serializeStrategy;

        public StreamContratAttribute(SerializeStrategy strategy)
        {
            this.serializeStrategy = strategy;
        }

        public SerializeStrategy SerializeStrategy
        {
            get { return this.serializeStrategy; }
        }
    }
}

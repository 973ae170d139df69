/*
 * Reuses the compact format but picks members by field instead of property.
 */
using System;
using System.Reflection;

namespace ESPlus.Serialization
{
    /// <summary>
    /// 字段序列化器：与CompactPropertySerializer的格式相同，但写出的是全部实例字段（按名称的序数顺序）。
    /// </summary>
    public class CompactFieldSerializer : CompactPropertySerializer
    {
        public static readonly new CompactFieldSerializer Default = new CompactFieldSerializer();

        protected override MemberInfo[] FindMembers(Type type)
        {
            // Includes private and readonly fields declared on the type; private fields of base
            // classes are not returned.
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }
    }
}

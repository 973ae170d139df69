/*
 * Writes an object as a flat sequence of member values with no names or type tags, and reads it
 * back in the same order. GetMembers picks the members through FindMembers, sorts them by ordinal
 * name and caches the result per type; Serialize and Deserialize both walk that list, and
 * WriteValue and ReadValue must agree on each type's width and layout. Both sides must see the
 * same members with the same types, or each value after the first difference is misread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace ESPlus.Serialization
{
    /// <summary>
    /// 属性序列化器：依次写出公有实例读写属性（按名称的序数顺序）。基本类型按定长写出；
    /// string、byte[]与List&lt;string&gt;先写int长度（或个数）再写内容，null写为-1。
    /// </summary>
    public class CompactPropertySerializer
    {
        /// <summary>
        /// One shared instance whose member cache serves all its callers, which is why GetMembers
        /// locks.
        /// </summary>
        public static readonly CompactPropertySerializer Default = new CompactPropertySerializer();

        /// <summary>
        /// Cached arrays are handed out as they are, so callers must not reorder or change them.
        /// </summary>
        private Dictionary<Type, MemberInfo[]> memberCache = new Dictionary<Type, MemberInfo[]>();

        public byte[] Serialize<T>(T obj)
        {
            MemoryStream stream = new MemoryStream();
            // Members come from the runtime type here but from typeof(T) in Deserialize, so the
            // reader must name the same concrete type the writer had.
            foreach (MemberInfo member in this.GetMembers(obj.GetType()))
            {
                WriteValue(stream, GetMemberType(member), GetValue(member, obj));
            }
            return stream.ToArray();
        }

        /// <summary>
        /// offset is where the first member's bytes start in data; a truncated array makes
        /// BitConverter or BlockCopy throw rather than return a partial object.
        /// </summary>
        public T Deserialize<T>(byte[] data, int offset) where T : new()
        {
            // Held as object so that, for a struct T, every setter works on one boxed copy, which
            // the cast then returns.
            object obj = new T();
            foreach (MemberInfo member in this.GetMembers(typeof(T)))
            {
                SetValue(member, obj, ReadValue(GetMemberType(member), data, ref offset));
            }
            return (T)obj;
        }

        /// <summary>
        /// 参与序列化的成员
        /// </summary>
        protected virtual MemberInfo[] FindMembers(Type type)
        {
            List<MemberInfo> list = new List<MemberInfo>();
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // Write-only, read-only and indexed properties are skipped because they cannot be
                // both read and set.
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    list.Add(property);
                }
            }
            return list.ToArray();
        }

        private MemberInfo[] GetMembers(Type type)
        {
            lock (this.memberCache)
            {
                MemberInfo[] members;
                if (!this.memberCache.TryGetValue(type, out members))
                {
                    members = this.FindMembers(type);
                    // Ordinal order compares character codes, so "Zip" sorts before "age" ('Z' is
                    // 90, 'a' is 97), and the order does not depend on declaration order.
                    Array.Sort(members, (a, b) => string.CompareOrdinal(a.Name, b.Name));
                    // Lookup and insert share one lock, as Dictionary.Add throws if two threads
                    // add the same type.
                    this.memberCache.Add(type, members);
                }
                return members;
            }
        }

        private static Type GetMemberType(MemberInfo member)
        {
            PropertyInfo property = member as PropertyInfo;
            return property != null ? property.PropertyType : ((FieldInfo)member).FieldType;
        }

        private static object GetValue(MemberInfo member, object obj)
        {
            PropertyInfo property = member as PropertyInfo;
            return property != null ? property.GetValue(obj, null) : ((FieldInfo)member).GetValue(obj);
        }

        private static void SetValue(MemberInfo member, object obj, object value)
        {
            PropertyInfo property = member as PropertyInfo;
            if (property != null)
            {
                property.SetValue(obj, value, null);
            }
            else
            {
                ((FieldInfo)member).SetValue(obj, value);
            }
        }

        private static void WriteValue(MemoryStream stream, Type type, object value)
        {
            if (type == typeof(string) || type == typeof(byte[]))
            {
                // A null value fails the string test and casts to a null byte array, so null
                // strings and arrays both write -1; "abc" writes length 3 and three bytes, and an
                // empty string writes length 0.
                byte[] data = value is string ? Encoding.UTF8.GetBytes((string)value) : (byte[])value;
                WriteBytes(stream, BitConverter.GetBytes(data == null ? -1 : data.Length));
                if (data != null)
                {
                    WriteBytes(stream, data);
                }
            }
            else if (type == typeof(List<string>))
            {
                List<string> list = (List<string>)value;
                // Each item goes through the string path, so a null item inside the list writes -1
                // and reads back as null.
                WriteBytes(stream, BitConverter.GetBytes(list == null ? -1 : list.Count));
                if (list != null)
                {
                    foreach (string item in list)
                    {
                        WriteValue(stream, typeof(string), item);
                    }
                }
            }
            else
            {
                // All other types, nested objects included, must be handled by PrimitiveToBytes or
                // it throws NotSupportedException.
                WriteBytes(stream, PrimitiveToBytes(type, value));
            }
        }

        private static void WriteBytes(MemoryStream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        private static byte[] PrimitiveToBytes(Type type, object value)
        {
            // Checked first because an enum's type never equals int; it takes 4 bytes, and
            // Convert.ToInt32 throws OverflowException for a value outside the int range.
            if (type.IsEnum) return BitConverter.GetBytes(Convert.ToInt32(value));
            if (type == typeof(int)) return BitConverter.GetBytes((int)value);
            if (type == typeof(uint)) return BitConverter.GetBytes((uint)value);
            if (type == typeof(short)) return BitConverter.GetBytes((short)value);
            if (type == typeof(ushort)) return BitConverter.GetBytes((ushort)value);
            if (type == typeof(long)) return BitConverter.GetBytes((long)value);
            if (type == typeof(ulong)) return BitConverter.GetBytes((ulong)value);
            if (type == typeof(float)) return BitConverter.GetBytes((float)value);
            if (type == typeof(double)) return BitConverter.GetBytes((double)value);
            // Stored as an 8-byte double, so values needing more digits than a double holds come
            // back rounded.
            if (type == typeof(decimal)) return BitConverter.GetBytes((double)(decimal)value);
            if (type == typeof(byte)) return new byte[] { (byte)value };
            if (type == typeof(sbyte)) return new byte[] { (byte)(sbyte)value };
            if (type == typeof(char)) return BitConverter.GetBytes((char)value);
            if (type == typeof(bool)) return new byte[] { (bool)value ? (byte)1 : (byte)0 };
            // Only Ticks are kept, so DateTimeKind is lost and the value reads back as
            // Unspecified.
            if (type == typeof(DateTime)) return BitConverter.GetBytes(((DateTime)value).Ticks);
            throw new NotSupportedException("Not supported type: " + type);
        }

        private static object ReadValue(Type type, byte[] data, ref int offset)
        {
            if (type == typeof(string) || type == typeof(byte[]) || type == typeof(List<string>))
            {
                // The 4-byte prefix is a byte count for string and byte[] and an item count for
                // List<string>.
                int length = BitConverter.ToInt32(data, offset);
                offset += 4;
                if (length == -1)
                {
                    return null;
                }
                if (type == typeof(List<string>))
                {
                    List<string> list = new List<string>(length);
                    for (int i = 0; i < length; i++)
                    {
                        list.Add((string)ReadValue(typeof(string), data, ref offset));
                    }
                    return list;
                }
                // offset moves past the content first, so the content starts at offset - length:
                // with the prefix at 10 and length 3, offset goes to 14 then 17, and bytes 14 to
                // 16 are read.
                offset += length;
                if (type == typeof(string))
                {
                    return Encoding.UTF8.GetString(data, offset - length, length);
                }
                byte[] bytes = new byte[length];
                Buffer.BlockCopy(data, offset - length, bytes, 0, length);
                return bytes;
            }
            // start keeps the value's position while offset is moved by the same width
            // PrimitiveToBytes wrote for that type.
            int start = offset;
            if (type.IsEnum) { offset += 4; return Enum.ToObject(type, BitConverter.ToInt32(data, start)); }
            if (type == typeof(int)) { offset += 4; return BitConverter.ToInt32(data, start); }
            if (type == typeof(uint)) { offset += 4; return BitConverter.ToUInt32(data, start); }
            if (type == typeof(short)) { offset += 2; return BitConverter.ToInt16(data, start); }
            if (type == typeof(ushort)) { offset += 2; return BitConverter.ToUInt16(data, start); }
            if (type == typeof(long)) { offset += 8; return BitConverter.ToInt64(data, start); }
            if (type == typeof(ulong)) { offset += 8; return BitConverter.ToUInt64(data, start); }
            if (type == typeof(float)) { offset += 4; return BitConverter.ToSingle(data, start); }
            if (type == typeof(double)) { offset += 8; return BitConverter.ToDouble(data, start); }
            if (type == typeof(decimal)) { offset += 8; return (decimal)BitConverter.ToDouble(data, start); }
            if (type == typeof(byte)) { offset += 1; return data[start]; }
            if (type == typeof(sbyte)) { offset += 1; return (sbyte)data[start]; }
            if (type == typeof(char)) { offset += 2; return BitConverter.ToChar(data, start); }
            if (type == typeof(bool)) { offset += 1; return data[start] == 1; }
            if (type == typeof(DateTime)) { offset += 8; return new DateTime(BitConverter.ToInt64(data, start)); }
            throw new NotSupportedException("Not supported type: " + type);
        }
    }
}

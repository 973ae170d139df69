/*
 * Turns contract objects into NetworkMessage instances and back, pairing a StreamMessageHeader
 * with a body built by reflection. Sending goes CreateBodyMessage, then CreateDestinedBodyMessage,
 * which stamps a fresh ID, then CreateFromHeader, which serializes the body and records its length
 * in the header. Reading goes ReadBody, ReadObject, ReadValue, walking the same sorted property
 * list so each read lines up with the matching write. The property lists and the ID counter are
 * static, so they are shared by every instance and thread. The cache is guarded by a lock and the
 * counter is advanced with Interlocked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using ESFramework.SL;
using Messaging;
using PropertyCache;
using Serialization;
using Text;

namespace ContractSerialization
{
    /// <summary>
    /// Builds and reads messages. A body is its public read-write instance properties, in ordinal
    /// order of their names: primitives as PrimitiveSerializer writes them, a string or byte[] as an
    /// int length and the bytes, a List&lt;string&gt; as an int count and the strings; null is -1.
    /// </summary>
    internal class ContractSerializer
    {
        // Shared by every instance, so each message the client starts gets a new ID.
        private static int lastMessageID = 0;
        /// <summary>
        /// Cache of each type's sorted readable-writable properties. GetProperties fills it once
        /// per type and the shown code never removes an entry, so the writer and the reader of a
        /// type always use the same order.
        /// </summary>
        private static Dictionary<Type, PropertyInfoHolder> propertyHolders = new Dictionary<Type, PropertyInfoHolder>();

        /// <summary>
        /// 消息头长度
        /// </summary>
        public int GetHeaderLength()
        {
            return StreamMessageHeader.Length;
        }

        /// <summary>
        /// 解析消息头
        /// </summary>
        public StreamMessageHeader ParseHeader(byte[] buffer, int offset)
        {
            return new StreamMessageHeader(buffer, offset);
        }

        /// <summary>
        /// A message with no body bytes reads back as null.
        /// </summary>
        public T ReadBody<T>(NetworkMessage message)
        {
            // The header's length is checked, not the body bytes. A body object with no
            // properties, such as Placeholder, is written as an empty array with length 0, so it
            // also reads back as null rather than as an empty instance.
            if (message.GetHeader().MessageBodyLength == 0)
            {
                return default(T);
            }
            // The offset is passed by reference so each ReadValue starts where the previous one
            // stopped.
            int offset = message.GetBodyOffset();
            return (T)ReadObject(typeof(T), message.GetBody(), ref offset);
        }

        /// <summary>
        /// Swaps UserID and DestUserID and keeps the MessageID; the caller sets the reply's type.
        /// </summary>
        public StreamMessageHeader CreateReplyHeader(StreamMessageHeader header)
        {
            // The body length starts at 0 and CreateFromHeader fills it in. For example, a header
            // from "a" to "b" with ID 7 gives a reply from "b" to "a" that still carries ID 7.
            return new StreamMessageHeader(header.DestUserID, header.MessageType, 0, header.UserID, header.MessageID);
        }

        public NetworkMessage CreateFromHeader<T>(StreamMessageHeader header, T body)
        {
            // A null body gives no data and a body length of 0. WriteObject is only reached with a
            // non-null body, because it calls GetType on its argument.
            byte[] data = body == null ? null : WriteObject(body);
            header.MessageBodyLength = data == null ? 0 : data.Length;
            return new NetworkMessage(header, data, 0);
        }

        /// <summary>
        /// A message to the server, whose DestUserID stays empty.
        /// </summary>
        public NetworkMessage CreateBodyMessage<T>(string userID, int messageType, T body)
        {
            return CreateDestinedBodyMessage<T>(userID, messageType, body, "");
        }

        public NetworkMessage CreateDestinedBodyMessage<T>(string userID, int messageType, T body, string destUserID)
        {
            // Interlocked.Increment returns the new value, so the first message gets ID 1 and
            // concurrent callers get distinct IDs. Past int.MaxValue the counter wraps to negative
            // values without throwing.
            StreamMessageHeader header = new StreamMessageHeader(userID, messageType, 0, destUserID, Interlocked.Increment(ref lastMessageID));
            return CreateFromHeader<T>(header, body);
        }

        private PropertyInfo[] GetProperties(Type type)
        {
            // The check and the Add happen under one lock, so two threads building the same type's
            // list cannot both Add and throw on the duplicate key.
            lock (propertyHolders)
            {
                if (!propertyHolders.ContainsKey(type))
                {
                    List<PropertyInfo> list = new List<PropertyInfo>();
                    foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    {
                        // Only properties that are both readable and writable are kept, because
                        // every value written must also be settable when it is read back.
                        if (property.CanRead && property.CanWrite)
                        {
                            list.Add(property);
                        }
                    }
                    // Ordinal order does not depend on culture or on the order reflection returns.
                    // For example, "IP" is written before "Port", and "Zip" before "age", since
                    // uppercase codes sort before lowercase ones.
                    list.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
                    propertyHolders.Add(type, new PropertyInfoHolder(list.ToArray()));
                }
                return propertyHolders[type].GetPropertyInfos();
            }
        }

        /// <summary>
        /// Values are written back to back with no names or tags, so both ends must agree on the
        /// exact type and its property set.
        /// </summary>
        private byte[] WriteObject(object body)
        {
            MemoryStream stream = new MemoryStream();
            foreach (PropertyInfo property in GetProperties(body.GetType()))
            {
                WriteValue(stream, property.PropertyType, property.GetValue(body, null));
            }
            return stream.ToArray();
        }

        private void WriteValue(MemoryStream stream, Type type, object value)
        {
            byte[] data;
            if (type == typeof(string))
            {
                // The length prefix counts UTF-8 bytes, not characters, so "é" is prefixed by 2.
                data = value == null ? null : Utf8TextEncoder.GetInstance().Encode((string)value);
            }
            else if (type == typeof(byte[]))
            {
                data = (byte[])value;
            }
            else if (type == typeof(List<string>))
            {
                // A null list writes only -1, and an empty one writes 0 and no items. Each item
                // goes through the string branch. For example, ["a", null] is count 2, then length
                // 1 and 'a', then -1, which is 13 bytes in all.
                List<string> list = (List<string>)value;
                WriteBytes(stream, BitConverter.GetBytes(list == null ? -1 : list.Count));
                if (list != null)
                {
                    foreach (string item in list)
                    {
                        WriteValue(stream, typeof(string), item);
                    }
                }
                return;
            }
            else
            {
                // Throws for any type that is neither primitive nor listed above.
                WriteBytes(stream, PrimitiveSerializer.ToBytes(type, value));
                return;
            }
            // The 4-byte prefix comes from BitConverter, so it is in the machine's byte order.
            WriteBytes(stream, BitConverter.GetBytes(data == null ? -1 : data.Length));
            if (data != null)
            {
                WriteBytes(stream, data);
            }
        }

        private static void WriteBytes(MemoryStream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        private object ReadObject(Type type, byte[] buffer, ref int offset)
        {
            // Activator.CreateInstance needs a public parameterless constructor, or a value type.
            // Properties are then set in the same ordinal order WriteObject used.
            object body = Activator.CreateInstance(type);
            foreach (PropertyInfo property in GetProperties(type))
            {
                property.SetValue(body, ReadValue(property.PropertyType, buffer, ref offset), null);
            }
            return body;
        }

        private object ReadValue(Type type, byte[] buffer, ref int offset)
        {
            // Every type except the three length-prefixed ones goes to PrimitiveSerializer, which
            // receives the offset by reference.
            if (type != typeof(string) && type != typeof(byte[]) && type != typeof(List<string>))
            {
                return PrimitiveSerializer.DeserializeObject(type, buffer, ref offset);
            }
            // A buffer that ends early throws from BitConverter.ToInt32 or Buffer.BlockCopy rather
            // than giving a partial value.
            int length = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            // -1 means null, while 0 gives an empty string, array or list, so null and empty stay
            // distinct after a round trip.
            if (length == -1)
            {
                return null;
            }
            if (type == typeof(List<string>))
            {
                // The count is used as the list's capacity. Each item is read as a string, so a
                // null item stays null.
                List<string> list = new List<string>(length);
                for (int i = 0; i < length; i++)
                {
                    list.Add((string)ReadValue(typeof(string), buffer, ref offset));
                }
                return list;
            }
            if (type == typeof(string))
            {
                string text = Utf8TextEncoder.GetInstance().Decode(buffer, offset, length);
                offset += length;
                return text;
            }
            byte[] data = new byte[length];
            Buffer.BlockCopy(buffer, offset, data, 0, length);
            offset += length;
            return data;
        }
    }
}

/*
 * Converts the primitive value types, DateTime and enums to and from fixed-length byte arrays.
 * ToBytes and DeserializeObject test the type in the same order and use matching widths, so a
 * value written by one is read back by the other when the reader passes the same type and the
 * offset where the value starts. DeserializeObject advances the offset by the width it read, so
 * consecutive values can be read in sequence. Multi-byte values go through BitConverter, so their
 * byte order is that of the machine. Any other type throws an Exception.
 */
using System;

namespace Serialization
{
    static class PrimitiveSerializer
    {
        /// <summary>
        /// Lists exactly the types that ToBytes and DeserializeObject handle, so callers can test a
        /// type before serializing it; enums count whatever their underlying type.
        /// </summary>
        public static bool IsPrimitiveType(Type type)
        {
            if (type == typeof(int) || type == typeof(uint) || type == typeof(double) || type == typeof(short) || type == typeof(ushort) || type == typeof(decimal) || type == typeof(long) || type == typeof(ulong) || type == typeof(float)
                || type == typeof(byte) || type == typeof(sbyte) || type == typeof(char) || type == typeof(bool) || type == typeof(DateTime) || type.IsEnum)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Widths: 1 byte for byte, sbyte and bool; 2 for short, ushort and char; 4 for int, uint,
        /// float and enums; 8 for long, ulong, double, decimal and DateTime. For example, int 258
        /// gives the four bytes 02 01 00 00 on a little-endian machine.
        /// </summary>
        public static byte[] ToBytes(Type type, object value)
        {
            if (type == typeof(int))
            {
                return BitConverter.GetBytes((int)value);
            }
            if (type == typeof(uint))
            {
                return BitConverter.GetBytes((uint)value);
            }
            if (type == typeof(double))
            {
                return BitConverter.GetBytes((double)value);
            }
            if (type == typeof(short))
            {
                return BitConverter.GetBytes((short)value);
            }
            if (type == typeof(ushort))
            {
                return BitConverter.GetBytes((ushort)value);
            }
            if (type == typeof(decimal))
            {
                // A decimal is written as the 8 bytes of its double conversion, and
                // DeserializeObject converts that double back, so digits beyond what a double
                // carries are not kept.
                return BitConverter.GetBytes((double)(decimal)value);
            }
            if (type == typeof(long))
            {
                return BitConverter.GetBytes((long)value);
            }
            if (type == typeof(ulong))
            {
                return BitConverter.GetBytes((ulong)value);
            }
            if (type == typeof(float))
            {
                return BitConverter.GetBytes((float)value);
            }
            if (type == typeof(byte) || type == typeof(sbyte))
            {
                return new byte[1]
                {
                    type == typeof(sbyte) ? (byte)(sbyte)value : (byte)value
                };
            }
            if (type == typeof(char))
            {
                return BitConverter.GetBytes((char)value);
            }
            if (type == typeof(bool))
            {
                // Only 1 or 0 is written; on reading, any byte other than 1 gives false.
                byte flag = 0;
                if ((bool)value)
                {
                    flag = 1;
                }
                return new byte[1]
                {
                    flag
                };
            }
            if (type == typeof(DateTime))
            {
                DateTime dateTime = (DateTime)value;
                // Only Ticks are written, so DateTime.Kind is not kept; the value is read back
                // with Kind Unspecified.
                return BitConverter.GetBytes(dateTime.Ticks);
            }
            if (type.IsEnum)
            {
                // Enums are always written as 4-byte ints, whatever their underlying type.
                return BitConverter.GetBytes(Convert.ToInt32(value));
            }
            throw new Exception(string.Format(StringCodec.FromBase64Unicode("TgBvAHQAIABTAHUAcABwAG8AcgB0ACAAdABoAGUAIABUAHkAcABlACAAewAwAH0AIAAhAA=="), type));
        }

        public static byte[] SerializeValue<T>(T value) where T : struct
        {
            return ToBytes(typeof(T), value);
        }

        /// <summary>
        /// The offset is passed by ref and moves past the bytes read. T must be the type the value
        /// was written as, since the bytes carry no type tag.
        /// </summary>
        public static T Deserialize<T>(byte[] buffer, ref int offset) where T : struct
        {
            return (T)DeserializeObject(typeof(T), buffer, ref offset);
        }

        public static object DeserializeObject(Type type, byte[] buffer, ref int offset)
        {
            if (type == typeof(int))
            {
                // BitConverter throws if fewer than 4 bytes remain after offset, and the offset is
                // then left unchanged.
                int intValue = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                return intValue;
            }
            if (type == typeof(uint))
            {
                uint uintValue = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                return uintValue;
            }
            if (type == typeof(double))
            {
                double doubleValue = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                return doubleValue;
            }
            if (type == typeof(short))
            {
                short shortValue = BitConverter.ToInt16(buffer, offset);
                offset += 2;
                return shortValue;
            }
            if (type == typeof(ushort))
            {
                ushort ushortValue = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                return ushortValue;
            }
            if (type == typeof(decimal))
            {
                decimal decimalValue = (decimal)BitConverter.ToDouble(buffer, offset);
                offset += 8;
                return decimalValue;
            }
            if (type == typeof(long))
            {
                long longValue = BitConverter.ToInt64(buffer, offset);
                offset += 8;
                return longValue;
            }
            if (type == typeof(ulong))
            {
                ulong ulongValue = BitConverter.ToUInt64(buffer, offset);
                offset += 8;
                return ulongValue;
            }
            if (type == typeof(float))
            {
                float floatValue = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                return floatValue;
            }
            byte byteValue;
            if (type == typeof(byte))
            {
                byteValue = buffer[offset];
                offset++;
                return byteValue;
            }
            if (type == typeof(sbyte))
            {
                sbyte sbyteValue = (sbyte)buffer[offset];
                offset++;
                return sbyteValue;
            }
            if (type == typeof(char))
            {
                char charValue = BitConverter.ToChar(buffer, offset);
                offset += 2;
                return charValue;
            }
            if (type == typeof(bool))
            {
                byteValue = buffer[offset];
                offset++;
                return byteValue == 1;
            }
            if (type == typeof(DateTime))
            {
                long ticks = BitConverter.ToInt64(buffer, offset);
                offset += 8;
                return new DateTime(ticks);
            }
            if (type.IsEnum)
            {
                int enumValue = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                // Enum.ToObject turns the 4-byte int back into the enum type, even if no named
                // member has that value.
                return Enum.ToObject(type, enumValue);
            }
            throw new Exception(string.Format(StringCodec.FromBase64Unicode("TgBvAHQAIABTAHUAcABwAG8AcgB0ACAAdABoAGUAIABUAHkAcABlACAAewAwAH0AIAAhAA=="), type));
        }
    }
}

/*
 * Singleton UTF-8 codec exposed through GetInstance; the private constructor keeps the static
 * instance the only one.
 */
using System.Text;

using TextEncoding;

namespace Text
{
    internal  class Utf8TextEncoder : ITextCodec
    {
        private static ITextCodec _instance = new Utf8TextEncoder();
        private Utf8TextEncoder()
        {
        }

        /// <summary>
        /// 默认的字符串到byte[]唯一实例
        /// </summary>
        public static ITextCodec GetInstance()
        {
            return _instance;
        }
        #region ITextCodec 成员

        public string Decode(byte[] mem, int start, int length)
        {
            // Null is handled asymmetrically: decoding null memory gives null, while encoding a
            // null string gives an empty array.
            if (mem == null)
            {
                return null;
            }
            return System.Text.Encoding.UTF8.GetString(mem, start, length);
        }


        public byte[] Encode(string str)
        {
            return str == null ? new byte[0] : System.Text.Encoding.UTF8.GetBytes(str);
        }

        #endregion
    }
}

/*
 * Converts between strings and UTF-8 bytes through one shared instance that the static constructor
 * creates; the private constructor leaves Instance as the only way to obtain it.
 */
using System.Text;

namespace ESFramework.Core
{
    /// <summary>
    /// IStringEncoder 的默认实现.它使用UTF8 编码.
    /// UTF8编码可以完美支持各种语言 
    /// </summary>
    public class DefaultStringEncoder:IStringEncoder
    {
        private static IStringEncoder instance;
        static DefaultStringEncoder()
        {
            DefaultStringEncoder.instance=new DefaultStringEncoder();
        }

        private DefaultStringEncoder()
        {
        }

        /// <summary>
        /// 获取实例
        /// </summary>
        public static IStringEncoder Instance
        {
            get
            {
                return DefaultStringEncoder.instance;
            }
        }

        /// <summary>
        /// 获取字符串
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="offset"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public string GetStrFromStream(byte[] stream, int offset, int len)
        {
            // A null buffer gives null; offset and len are passed on unchecked, so out-of-range
            // values make Encoding.GetString throw.
            if (stream == null)
            {
                return null;
            }
            return Encoding.UTF8.GetString(stream, offset, len);
        }

        /// <summary>
        /// 获取Bytes
        /// </summary>
        /// <param name="ss"></param>
        /// <returns></returns>
        public byte[] GetBytesFromStr(string ss)
        {
            // A null string gives an empty array rather than null, so callers get a zero-length
            // result.
            if (ss == null)
            {
                return new byte[] { };
            }
            return Encoding.UTF8.GetBytes(ss);
        }
    }
}

// Stand-in for the support library ESBasic: the binary form of serializable objects.
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ESBasic.Helpers
{
    public static class SerializeHelper
    {
        public static byte[] SerializeObject(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, obj);
                return stream.ToArray();
            }
        }

        public static object DeserializeBytes(byte[] buff, int offset, int count)
        {
            using (MemoryStream stream = new MemoryStream(buff, offset, count))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}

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
    }
}

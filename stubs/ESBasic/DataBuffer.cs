// Stand-in for the support library ESBasic: a slice of a byte array (StreamMessage's body).
using System;

namespace ESBasic
{
    [Serializable]
    public class DataBuffer
    {
        public DataBuffer(byte[] data, int offset, int length)
        {
            this.Data = data;
            this.Offset = offset;
            this.Length = length;
        }

        public byte[] Data { get; set; }
        public int Offset { get; set; }
        public int Length { get; set; }
    }
}

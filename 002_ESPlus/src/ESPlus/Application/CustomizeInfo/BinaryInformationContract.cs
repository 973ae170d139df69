/*
 * Body carrying custom binary content and an integer type. The one-argument constructor leaves
 * InformationType at 0, and the parameterless one leaves Content null.
 */
namespace ESPlus.Application.CustomizeInfo
{
    /// <summary>
    /// 二进制的自定义信息及其类型。
    /// </summary>
    public class BinaryInformationContract
    {
        public BinaryInformationContract()
        {
        }

        public BinaryInformationContract(int infoType, byte[] info)
        {
            this.InformationType = infoType;
            this.Content = info;
        }

        public BinaryInformationContract(byte[] info)
        {
            this.Content = info;
        }

        public int InformationType { get; set; }
        public byte[] Content { get; set; }
    }
}

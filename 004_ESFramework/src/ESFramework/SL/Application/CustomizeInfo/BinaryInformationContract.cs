/*
 * Carries an arbitrary byte payload tagged with an integer information type, so custom messages
 * can share one contract and be told apart by type.
 */
namespace ESFramework.SL.Application.CustomizeInfo
{
    public class BinaryInformationContract
    {
        /// <summary>
        /// Null after the default constructor; the constructors and setter keep the given array
        /// itself, so changing it afterwards alters the contract's content.
        /// </summary>
        private byte[] content;

        private int informationType = 0;
        /// <summary>
        /// 缺省构造器.
        /// </summary>
        public BinaryInformationContract()
        {
        }
        /// <summary>
        /// 构造器.
        /// </summary>
        public BinaryInformationContract(int infoType, byte[] info)
        {
            content = info;
            informationType = infoType;
        }
        /// <summary>
        /// 构造器.
        /// </summary>
        public BinaryInformationContract(byte[] info)
        {
            // This form leaves InformationType at 0.
            content = info;
        }
        /// <summary>
        /// 二进制信息类型.
        /// </summary>
        public int InformationType
        {
            get
            {
                return informationType;
            }
            set
            {
                informationType = value;
            }
        }
        /// <summary>
        /// 二进制信息.
        /// </summary>
        public byte[] Content
        {
            get
            {
                return content;
            }
            set
            {
                content = value;
            }
        }
    }
}

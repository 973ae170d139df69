/*
 * Record of one custom information item: sender ID, receiver ID, integer type and content bytes.
 * All four are set once in the constructor, and the content array is kept as given, not copied.
 */
namespace ESPlus.Application.CustomizeInfo
{
    /// <summary>
    /// 一条自定义信息：发送者、接收者、类型与内容。
    /// </summary>
    public class Information
    {
        public Information(string sourceID, string destID, int informationType, byte[] content)
        {
            this.SourceID = sourceID;
            this.DestID = destID;
            this.InformationType = informationType;
            this.Content = content;
        }

        public string SourceID { get; private set; }
        public string DestID { get; private set; }
        public int InformationType { get; private set; }
        public byte[] Content { get; private set; }
    }
}

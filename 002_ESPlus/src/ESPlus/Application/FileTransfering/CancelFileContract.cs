/*
 * Carries the ID of a transfer being cancelled. FileOutter sends it, and FilePassiveProcesser ends
 * the matching send or receive on the other side.
 */
namespace ESPlus.Application.FileTransfering
{
    public class CancelFileContract
    {
        string fileID = "";
        public CancelFileContract()
        {
        }

        public CancelFileContract(string file_ID)
        {
            this.fileID = file_ID;
        }

        public string FileID
        {
            get { return this.fileID; }
            set { this.fileID = value; }
        }
    }
}

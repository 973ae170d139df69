/*
 * The receiver's answer to a file offer, built by FilePassiveProcesser after the business handler
 * chooses a save path. If Agree is false, the sender cancels its transfer. If it is true,
 * ReceivedCount4ResumeFile holds the amount already received for a resumed file, or 0, and the
 * sender passes that value to SendFile.
 */
namespace ESPlus.Application.FileTransfering
{
    public class RejectOrAcceptFileContract
    {
        string fileID;
        bool agree;
        long receivedCount4ResumeFile = 0;

        public RejectOrAcceptFileContract()
        {
        }

        public RejectOrAcceptFileContract(string _fileID, bool _agree, long _receivedCount4ResumeFile)
        {
            this.fileID = _fileID;
            this.agree = _agree;
            this.receivedCount4ResumeFile = _receivedCount4ResumeFile;
        }

        public string FileID
        {
            get { return this.fileID; }
            set { this.fileID = value; }
        }

        public bool Agree
        {
            get { return this.agree; }
            set { this.agree = value; }
        }

        public long ReceivedCount4ResumeFile
        {
            get { return this.receivedCount4ResumeFile; }
            set { this.receivedCount4ResumeFile = value; }
        }
    }
}

/*
 * A do-nothing IResumedFileManager that reports itself disabled with a TTL of 0, ignores every
 * setter, Add, Remove and Initialize call, and never maps an incoming file to a stored item.
 */
namespace ESPlus.FileTransceiver
{
    public class EmptyResumedFileManager : IResumedFileManager
    {
        #region IResumedFileManager Members

        public int TTL4ResumedFileItem
        {
            get
            {
                return 0;
            }
            set
            {
               
            }
        }

        public bool Enabled
        {
            get
            {
                return false;
            }
            set
            {
               
            }
        }

        public ESBasic.Loggers.IAgileLogger EsfLogger
        {
            set 
            {
                
            }
        }
        public void Initialize()
        {

        }

        public void Add(ResumedFileItem resumedFileItem)
        {
         
        }

        /// <summary>
        /// Null is returned for every file, because Add keeps nothing to match against.
        /// </summary>
        public ResumedFileItem Mapping4Receive(TransmittingFileInfo fileInfo)
        {
            return null;
        }

        public void Remove(ResumedFileItem resumedFileItem, bool deleteTempFile)
        {

        }

        #endregion
    }
}

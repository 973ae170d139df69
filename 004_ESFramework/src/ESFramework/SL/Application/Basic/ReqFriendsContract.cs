namespace ESFramework.SL.Application.Basic
{
    /// <summary>
    /// Asks for the friend list.
    /// </summary>
    public class ReqFriendsContract
    {
        /// <summary>
        /// Defaults to true, so the parameterless constructor asks for online friends only.
        /// </summary>
        private bool justOnline = true;
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ReqFriendsContract()
        {
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public ReqFriendsContract(bool _justOnline)
        {
            justOnline = _justOnline;
        }
        /// <summary>
        /// Whether just return online friends.
        /// </summary>
        public bool JustOnline
        {
            get
            {
                return justOnline;
            }
            set
            {
                justOnline = value;
            }
        }
    }
}

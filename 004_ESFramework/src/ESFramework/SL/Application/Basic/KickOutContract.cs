namespace ESFramework.SL.Application.Basic
{
    /// <summary>
    /// Names the user who is to be kicked out.
    /// </summary>
    public class KickOutContract
    {
        /// <summary>
        /// Stays null until it is set through the constructor or the property.
        /// </summary>
        private string userBeKickedOut;
        /// <summary>
        /// Default constructor.
        /// </summary>
        public KickOutContract()
        {
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public KickOutContract(string targetUserID)
        {
            userBeKickedOut = targetUserID;
        }
        /// <summary>
        /// User ID waiting to be kicked out.
        /// </summary>
        public string UserBeKickedOut
        {
            get
            {
                return userBeKickedOut;
            }
            set
            {
                userBeKickedOut = value;
            }
        }
    }
}

/*
 * Names the single user whose online state is asked about; the default constructor leaves UserID
 * null until it is set.
 */
namespace ESFramework.SL.Application.Basic
{
    public class QueryOnlineContract
    {
        private string userID;
        public QueryOnlineContract()
        {
        }
        public QueryOnlineContract(string targetUserID)
        {
            userID = targetUserID;
        }
        public string UserID
        {
            get
            {
                return userID;
            }
            set
            {
                userID = value;
            }
        }
    }
}

/*
 * Returns a list of user IDs; the constructor keeps the caller's list itself rather than a copy,
 * so later changes by either side show through both.
 */
using System.Collections.Generic;

namespace ESFramework.SL.Application.Basic
{
    public class ResUsersContract
    {
        /// <summary>
        /// Starts as an empty list, not null, when the default constructor is used.
        /// </summary>
        private List<string> userList = new List<string>();
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ResUsersContract()
        {
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public ResUsersContract(List<string> users)
        {
            userList = users;
        }
        /// <summary>
        /// User list.
        /// </summary>
        public List<string> UserList
        {
            get
            {
                return userList;
            }
            set
            {
                userList = value;
            }
        }
    }
}

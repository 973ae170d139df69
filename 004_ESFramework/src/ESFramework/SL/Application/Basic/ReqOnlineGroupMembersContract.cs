using System.Collections.Generic;

namespace ESFramework.SL.Application.Basic
{
    /// <summary>
    /// Asks for the online members of the listed groups.
    /// </summary>
    public class ReqOnlineGroupMembersContract
    {
        private List<string> groupIDList = new List<string>();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ReqOnlineGroupMembersContract()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ReqOnlineGroupMembersContract(IEnumerable<string> groupIDs)
        {
            // Copies the IDs given, so later changes to the caller's sequence are not seen here.
            groupIDList = new List<string>(groupIDs);
        }

        /// <summary>
        /// IDs of the groups waiting for online group members.
        /// </summary>
        public List<string> GroupIDList
        {
            get
            {
                return groupIDList;
            }
            set
            {
                groupIDList = value;
            }
        }
    }
}

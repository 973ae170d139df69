/*
 * Reply carrying a list of user IDs. BasicOutter uses it for online users, friends and online
 * groupmates.
 */
namespace ESPlus.Application.Basic
{
	/// <summary>
	/// 返回一组用户ID列表的合约。
	/// </summary>
	public class ResUsersContract
	{
		#region Constructors

		public ResUsersContract()
		{
		}

		public ResUsersContract(System.Collections.Generic.List<string> users)
		{
			this.userList = users;
		}		
		#endregion

		#region Public Properties
		#region UserList unknown

		/// <summary>
		/// Starts as an empty list rather than null. The constructor that takes a list stores the
		/// given reference, which could be null.
		/// </summary>
		private System.Collections.Generic.List<string> userList = new System.Collections.Generic.List<string>() ;
		public System.Collections.Generic.List<string> UserList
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
		#endregion
		#endregion	

		
	}//end
}

/*
 * Carries the ID of the user whose online state is queried. BasicOutter.IsUserOnline sends it and
 * reads the answer from a ResOnlineContract.
 */
namespace ESPlus.Application.Basic
{
	/// <summary>
	/// 查询指定好友是否在线。
	/// </summary>
	public class QueryOnlineContract
	{
		#region Constructors

		public QueryOnlineContract()
		{
		}

		public QueryOnlineContract(string targetUserID)
		{
			this.userID  = targetUserID ;
		}
		#endregion

		#region Public Properties
		#region UserID  unknown

		private string userID;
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
		#endregion
		#endregion	
		
		
	}//end
}

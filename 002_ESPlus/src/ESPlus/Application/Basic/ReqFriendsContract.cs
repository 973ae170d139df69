/*
 * Request body that tells the server whether to list only online friends or all friends.
 */
namespace ESPlus.Application.Basic
{
	/// <summary>
	/// 请求好友。
	/// </summary>
	public class ReqFriendsContract
	{
		#region Constructors

		public ReqFriendsContract()
		{
		}
		/// <param name="_justOnline">只获取当前在线的好友，还是获取全部好友（包含离线的）。</param>
		public ReqFriendsContract(bool  _justOnline)
		{
			this.justOnline = _justOnline ;
		}
		#endregion

		#region Public Properties
		#region JustOnline  unknown

		/// <summary>
		/// Defaults to true when the contract is built with the parameterless constructor.
		/// </summary>
		private bool justOnline = true;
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
		#endregion
		#endregion	

		
	}//end
}

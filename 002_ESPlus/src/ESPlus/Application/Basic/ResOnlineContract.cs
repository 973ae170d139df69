/*
 * Reply to an online query. Online defaults to false, so a reply that is never assigned reports
 * the user as offline.
 */
namespace ESPlus.Application.Basic
{
	/// <summary>
	/// 查询指定好友是否在线的回复。
	/// </summary>
	public class ResOnlineContract
	{
		#region Constructors

		public ResOnlineContract()
		{
		}

		public ResOnlineContract(bool _online)
		{
			this.online = _online ;
		}

		#endregion

		#region Public Properties
		#region Online  unknown

		private bool online = false;
		public bool Online
		{
			get
			{
				return online;
			}
			set
			{
				online = value;
			}    
		}
		#endregion
		#endregion	
		
		
		
	}//end
}

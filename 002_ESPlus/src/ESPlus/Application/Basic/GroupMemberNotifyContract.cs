/*
 * Carries a group member's user ID and whether that member connected or went offline.
 * BasicPassiveProcesser reads Connected to pick OnGroupmateConnected or OnGroupmateOffline.
 */
namespace ESPlus.Application.Basic
{
	/// <summary>
	/// 通知工作组成员状态的合约。
	/// </summary>
	public class GroupMemberNotifyContract
	{
		#region Constructors

		public GroupMemberNotifyContract()
		{
		}

		public GroupMemberNotifyContract(string userID,bool _connected)
		{
			this.memberID = userID;
			this.connected = _connected;
		}
		#endregion

		#region Public Properties
		#region memberID  unknown

		private string memberID;
		public string MemberID
		{
			get
			{
				return memberID;
			}
			set
			{
				memberID = value;
			}    
		}
		#endregion

		#region Connected  unknown

		/// <summary>
		/// Defaults to true, so a contract made with the parameterless constructor reads as a
		/// connection unless it is changed.
		/// </summary>
		private bool connected = true;
		public bool Connected
		{
			get
			{
				return connected;
			}
			set
			{
				connected = value;
			}    
		}
		#endregion
		#endregion	
		

		
		
	}//end
}

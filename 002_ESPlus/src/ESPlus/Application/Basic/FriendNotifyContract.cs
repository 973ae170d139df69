/*
 * Carries a friend's user ID and whether that friend just connected or went offline.
 * BasicPassiveProcesser reads Connected to choose between the connected and offline handler
 * callbacks.
 */
namespace ESPlus.Application.Basic
{
	/// <summary>
	/// 通知好友状态的合约。
	/// </summary>
	public class FriendNotifyContract
	{
		#region Constructors

		public FriendNotifyContract()
		{
		}

		public FriendNotifyContract(string friendID,bool _connected)
		{
			this.friendUserID = friendID;
			this.connected = _connected;
		}
		#endregion

		#region Public Properties
		#region friendUserID  unknown

		private string friendUserID;
		public string FriendUserID
		{
			get
			{
				return friendUserID;
			}
			set
			{
				friendUserID = value;
			}    
		}
		#endregion

		#region Connected  unknown

		/// <summary>
		/// Defaults to true, so a contract built with the parameterless constructor reports a
		/// connection unless it is set otherwise.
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

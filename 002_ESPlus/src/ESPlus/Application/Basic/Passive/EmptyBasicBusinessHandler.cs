/*
 * A no-op IBasicBusinessHandler. Every callback returns at once and ignores its arguments,
 * including null IDs. It suits BasicPassiveProcesser when an application does not react to basic
 * notifications.
 */
namespace ESPlus.Application.Basic.Passive
{
	/// <summary>
	/// 基础业务处理空实现。
	/// </summary>
	public class EmptyBasicBusinessHandler:IBasicBusinessHandler
	{
		#region Constructors
        public EmptyBasicBusinessHandler()
        {
        }
		#endregion

		#region IBasicBusinessHandler Members

		public void OnFriendConnected(string friendID)
		{
			
		}

		public void OnFriendOffline(string friendID)
		{
		}

		public void OnBeingPushedOut()
		{
			
		}

		public void OnTimeoutOffline()
		{
			
		}

		public void OnHaveLogonNotify()
		{
			
		}

		public void OnBeingKickedOut()
		{
			
		}

		public void HandleBroadcast(string broadcasterID, string msg)
		{
			
		}

		public void HandleBroadcastFromServer(string msg)
		{
			
		}

		public void OnGroupmateConnected(string memberID)
		{
			
		}

		public void OnGroupmateOffline(string memberID)
		{
			
		}

		#endregion
	}
}

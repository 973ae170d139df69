/*
 * Carries one broadcast text between peers. The default constructor leaves Message as an empty
 * string, not null.
 */
namespace ESPlus.Application.Basic
{
	/// <summary>
	/// 广播。
	/// </summary>
	public class BroadcastContract
	{
		#region Constructors

		public BroadcastContract()
		{
		}

		public BroadcastContract(string msg)
		{
			this.message = msg;
		}
		#endregion

		#region Public Properties
		#region Message unknown

		private string message = "";
		public string Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}    
		}
		#endregion
		#endregion	
		
		
		
	}//end
}

/*
 * Names the user whose removal is requested. BasicOutter.KickOut wraps it in a KickOut-type
 * message and sends it without awaiting a reply.
 */
namespace ESPlus.Application.Basic
{
	/// <summary>
	/// 从服务器请求踢人。
	/// </summary>
	public class KickOutContract
	{
		#region Constructors

		public KickOutContract()
		{
		}

		public KickOutContract(string targetUserID)
		{
			this.userBeKickedOut = targetUserID ;
		}
		#endregion

		#region Public Properties
		#region UserBeKickedOut unknown

		private string userBeKickedOut;
		public string UserBeKickedOut
		{
			get
			{
				return userBeKickedOut;
			}
			set
			{
				userBeKickedOut = value;
			}    
		}
		#endregion
		#endregion	
		
		
	}//end
}

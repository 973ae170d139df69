/*
 * Logon request body holding the system token and the password. Both default to empty strings. The
 * constructor takes the password before the token, the reverse of BasicOutter.Logon's parameter
 * order.
 */
namespace ESPlus.Application.Basic
{
	/// <summary>
	/// 请求登录。
	/// </summary>
	public class ReqLogonContract
	{
		#region Constructors

		public ReqLogonContract()
		{
		}

		public ReqLogonContract(string _password,string _systemToken)
		{
			this.password = _password;
			this.systemToken = _systemToken;
		}
		#endregion

		#region Public Properties
		#region SystemToken  unknown

		private string systemToken = "";
		public string SystemToken
		{
			get
			{
				return systemToken;
			}
			set
			{
				systemToken = value;
			}    
		}
		#endregion

		#region Password  unknown

		private string password = "";
		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
			}    
		}
		#endregion
		#endregion	
		
		
		
		
	}//end
}

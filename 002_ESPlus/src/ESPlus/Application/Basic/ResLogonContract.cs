/*
 * Logon reply body. BasicOutter.Logon returns its LogonResult directly.
 */
namespace ESPlus.Application.Basic
{
	/// <summary>
	/// 登陆的回复。
	/// </summary>
	public class ResLogonContract
	{
		#region Constructors

		public ResLogonContract()
		{
		}

		public ResLogonContract(Application.Basic.LogonResult result)
		{
			this.logonResult = result ;
		}
		#endregion

		#region Public Properties
		#region LogonResult  unknown

		/// <summary>
		/// Defaults to Succeed, so a reply built with the parameterless constructor and never
		/// assigned reports success.
		/// </summary>
		private Application.Basic.LogonResult logonResult = Application.Basic.LogonResult.Succeed ;
		public Application.Basic.LogonResult LogonResult
		{
			get
			{
				return logonResult;
			}
			set
			{
				logonResult = value;
			}    
		}
		#endregion
		#endregion	
		
		
		
	}//end
}

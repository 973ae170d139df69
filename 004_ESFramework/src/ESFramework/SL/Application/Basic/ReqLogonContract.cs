/*
 * Holds the credentials sent with a logon request: a system token and a password, both empty
 * strings until set.
 */
namespace ESFramework.SL.Application.Basic
{
    public class ReqLogonContract
    {
        private string systemToken = "";
        private string password = "";
        /// <summary>
        /// 缺省构造器.
        /// </summary>
        public ReqLogonContract()
        {
        }
        /// <summary>
        /// Takes the password first and the token second, the reverse of the field order, so
        /// swapped string arguments still compile.
        /// </summary>
        public ReqLogonContract(string _password, string _systemToken)
        {
            password = _password;
            systemToken = _systemToken;
        }
        /// <summary>
        /// 系统唯一码.
        /// </summary>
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
        /// <summary>
        /// 登录密码.
        /// </summary>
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
    }
}

/*
 * Wraps the outcome of a logon attempt; a contract built with the default constructor reports
 * LogonResult.Succeed until LogonResult is set.
 */
namespace ESFramework.SL.Application.Basic
{
    public class ResLogonContract
    {
        private LogonResult logonResult = LogonResult.Succeed;
        public ResLogonContract()
        {
        }
        public ResLogonContract(LogonResult result)
        {
            logonResult = result;
        }
        public LogonResult LogonResult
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
    }
}

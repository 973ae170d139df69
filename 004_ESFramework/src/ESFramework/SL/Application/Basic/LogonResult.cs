/*
 * Outcomes of a logon, with their integer values set explicitly.
 */
namespace ESFramework.SL.Application.Basic
{
    public enum LogonResult : int
    {
        Succeed = 0,
        ErrorUserOrPassword = 1,
        HadLoggedOn = 2,
    }
}

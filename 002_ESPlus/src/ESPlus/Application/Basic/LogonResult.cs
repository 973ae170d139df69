/*
 * Logon outcomes; clients compare against these fixed numeric values.
 */
namespace ESPlus.Application.Basic
{
    /// <summary>
    /// 登录的结果（数值固定，与客户端相同）。
    /// </summary>
    public enum LogonResult
    {
        Succeed = 0,
        ErrorUserOrPassword = 1,
        HadLoggedOn = 2
    }
}

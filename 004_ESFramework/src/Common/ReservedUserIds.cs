/*
 * Holds two reserved user id constants and a check that treats a null or empty id, or one decoded
 * reserved string, as an anonymous user id.
 */
namespace Common
{
    /// <summary>
    /// 常量类
    /// </summary>
    internal static class ReservedUserIds
    {
        public const string ReservedIdZero = "_0";
        public const string ReservedIdOne = "_1";
        /// <summary>
        /// 是否为anonymous用户名
        /// </summary>
        public static bool IsAnonymousUserId(string userid)
        {
            return userid == StringCodec.FromBase64Unicode("XwAwAA==") || string.IsNullOrEmpty(userid);
        }
    }
}

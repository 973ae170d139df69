/*
 * Recognises user IDs that denote the server: null, empty, or equal to one fixed identifier
 * decoded at runtime.
 */
namespace ESFramework
{
    /// <summary>
    /// 服务端的身份
    /// </summary>
    public static class NetServer
    {
        /// <summary>
        /// null、空串与服务端自身的ID都表示服务端。
        /// </summary>
        public static bool IsServerUser(string userID)
        {
            return string.IsNullOrEmpty(userID) || userID == StringLookup.DecodeBase64Unicode("XwAwAA==");
        }
    }
}

/*
 * Tracks whether the framework may run in a licensed mode by sending a user name and key to a
 * remote web service. The static constructor gathers the executable name, the first MAC address
 * and a public or local IP once. SetAuthorizedUser sets the version and runs a blocking check that
 * returns an error message or null. AutoCheck sends one report and, for non-free versions, starts
 * a background loop that rechecks every two minutes. IsAuthorized reads the shared flag these
 * paths write, and in the free version it answers true without looking at the flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using ESBasic;
using ESBasic.Network;
using ESBasic.Helpers;
namespace ESFramework
{
    /// <summary>
    /// 授权验证器。这个对于普通用户，不一定需要设置。
    /// </summary>
    public static class AuthorizationVerifier
    {
        /// <summary>
        /// Delay between background checks in milliseconds: 120000 ms is two minutes.
        /// </summary>
        private const int CHECK_INTERVAL = 120000;
        public const string FreeUser = "FreeUser";
        internal const string InvalidUserMessage = "Invalid authorized ESFramework user .please contact support@licensing.example";

        //若不设置授权用户,那么ESFramework就充当免费角色
        private static string m_AuthorizedUserName = StringLookup.DecodeBase64Unicode("RgByAGUAZQBVAHMAZQByAA==");
        /// <summary>
        /// Copied into currentVersionType by SetAuthorizedUser; it starts as Free.
        /// </summary>
        private static VersionType m_authorizedUserVersion = VersionType.Free;

        //当前ESFramework运行的版本
        internal static VersionType currentVersionType = VersionType.Free;
        //用户是否已经被授权    
        private static volatile bool m_isAuthorized=true;
        //当前授权用户的密钥
        private static string m_securtyKey = "";

        //用户的本机MAC地址
        private static string m_MAC = "";

        //用户本机的外网IP地址
        private static string m_HostIP = "";

        //启动程序的路径
        private static string m_ExeName = "";

        /// <summary>
        /// Runs once before the class is first used; each lookup is best-effort, and an exception
        /// partway through leaves the later fields as empty strings.
        /// </summary>
        static AuthorizationVerifier()
        {
            try
            {
                // Keeps the last segment after a backslash, e.g. C:\apps\server.exe gives
                // server.exe.
                string[] ss = Application.ExecutablePath.Split('\\');
                m_ExeName = ss[ss.Length - 1];

                IList<string> macList = MachineHelper.GetMacAddress();
                if (macList != null && macList.Count > 0)
                {
                    m_MAC = macList[0];
                }
                // A public IP is preferred; when that lookup returns null or empty, the first
                // local IP is used instead.
                string localPublicIp = NetHelper.GetLocalPublicIp  ();
                if (!string.IsNullOrEmpty (localPublicIp ))
                {
                    m_HostIP = localPublicIp;
                }
                else
                {
                    IList<string> ipList = NetHelper.GetLocalIpList();
                    if (ipList != null && ipList.Count > 0)
                    {
                        m_HostIP = ipList[0];
                    }
                }
            }
            catch (Exception ee)
            {
                ee=null;
                //不必管任何异常
            }
        }
        /// <summary>
        /// 设置授权的ESFramework用户. 如果不调用该方法,那么ESFramework就充当免费角色.
        /// </summary>
        /// <param name="userID">合法的ESFramework用户ID</param> 
        /// <param name="pwd">用户密钥</param> 
        public static void SetAuthorizedUser(string userID, string pwd)
        {
            // Only the name already held in m_AuthorizedUserName is accepted; any other ID throws
            // before any state changes.
            if (userID != m_AuthorizedUserName)
            {
                throw new System.Exception(StringLookup.DecodeBase64Unicode("SQBuAHYAYQBsAGkAZAAgAGEAdQB0AGgAbwByAGkAegBlAGQAIABFAFMARgByAGEAbQBlAHcAbwByAGsAIAB1AHMAZQByACAALgBwAGwAZQBhAHMAZQAgAGMAbwBuAHQAYQBjAHQAIABlAHMAZgByAGEAbQBlAHcAbwByAGsAQABvAHIAYQB5AGMAbgAuAGMAbwBtAA=="));
            }
            // Version and key are set before the remote check because Check455full sends the key
            // and IsAuthorized depends on the version.
            currentVersionType = m_authorizedUserVersion;
            m_securtyKey = pwd;
            string msg = Check455full();
            // A null message means success; Check455full also returns null when the call throws,
            // so an unreachable service counts as authorized.
            m_isAuthorized = (msg == null);
            // IsAuthorized is used rather than the flag alone, so a Free version passes even when
            // a message came back.
            if (!IsAuthorized())
            {
                throw new System.Exception(msg+StringLookup.DecodeBase64Unicode("IAAtAC0AIABJAG4AdgBhAGwAaQBkACAAYQB1AHQAaABvAHIAaQB6AGUAZAAgAEUAUwBGAHIAYQBtAGUAdwBvAHIAawAgAHUAcwBlAHIAIAAuAHAAbABlAGEAcwBlACAAYwBvAG4AdABhAGMAdAAgAGUAcwBmAHIAYQBtAGUAdwBvAHIAawBAAG8AcgBhAHkAYwBuAC4AYwBvAG0A"));;
            }
        }

        /// <summary>
        /// 认证,注意,这个方法会返回错误原因(如果有)
        /// </summary>
        /// <returns></returns>
        private static string Check455full()
        {
            try
            {
                // Sends the executable name, user name, key, host IP and MAC, and casts the reply
                // to a string error message.
                return (string)WebServiceHelper.InvokeWebService(StringLookup.DecodeBase64Unicode("aAB0AHMKbPC2DN0JUiV0TKtXljOwRG2JjZFvEUXLBmSeRGNARkDvQP4SScTeWP0XCnKNYVSWkBEwOV5VxeQgZOsYSDPGXREJnyM5FEoJMjRgXZ5PSVGdAZ4DhVL="), StringLookup.DecodeBase64Unicode(""), StringLookup.DecodeBase64Unicode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrADQALgAwAA=="), m_ExeName,AuthorizationVerifier.m_AuthorizedUserName,AuthorizationVerifier.m_securtyKey,AuthorizationVerifier.m_HostIP,AuthorizationVerifier.m_MAC);
            }
            catch (Exception ee)
            {
                ee=null;
                //如果没有连上因特网,不管
                return null;
            }
        }

        //自动认证
        internal static void AutoCheck()
        {
            try
            {
                // The reply is discarded and failures are swallowed; this call only reports the
                // user and host.
                WebServiceHelper.InvokeWebService(StringLookup.DecodeBase64Unicode("aAB0AHMKbPC2DN0JUiV0TKtXljOwRG2JjZFvEUXLBmSeRGNARkDvQP4SScTeWP0XCnKNYVSWkBEwOV5VxeQgZOsYSDPGXREJnyM5FEoJMjRgXZ5PSVGdAZ4DhVL="), StringLookup.DecodeBase64Unicode(""), StringLookup.DecodeBase64Unicode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrADQALgAwAA=="), AuthorizationVerifier.m_AuthorizedUserName  , AuthorizationVerifier.m_securtyKey, AuthorizationVerifier.m_HostIP , AuthorizationVerifier.m_MAC);
            }
            catch (Exception ee)
            {
                ee=null;
                //不必管任何异常
            }
            if (currentVersionType != VersionType.Free)
            {
                // BeginInvoke with no callback and no state runs the loop asynchronously, so
                // AutoCheck returns at once and nothing waits for it.
                CbGeneric  cb = new CbGeneric(WaitingCheck);
                cb.BeginInvoke(null,null);
            }
        }

        //定时认证
        private static void WaitingCheck()
        {
            // Repeats until a check returns false, then clears m_isAuthorized and exits; nothing
            // in this loop sets the flag back to true.
            while (true)
            {
                bool ok = Check();
                if (!ok)
                {
                    m_isAuthorized = false;
                    break;
                }
                Thread.Sleep(CHECK_INTERVAL );
            }
        }

        //检测是否能连接上Internet,并取回认证结果
        private static bool Check()
        {
            try
            {
                // The reply is cast to bool; any exception, including a failed connection or a
                // failed cast, is treated as success.
                bool ret = (bool)WebServiceHelper.InvokeWebService(StringLookup.DecodeBase64Unicode("aAB0AHMKbPC2DN0JUiV0TKtXljOwRG2JjZFvEUXLBmSeRGNARkDvQP4SScTeWP0XCnKNYVSWkBEwOV5VxeQgZOsYSDPGXREJnyM5FEoJMjRgXZ5PSVGdAZ4DhVL="), StringLookup.DecodeBase64Unicode("QwBoAGUAYwBrAEEAdQB0AGgAbwByAGkAegBlAGQA"), StringLookup.DecodeBase64Unicode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrADQALgAwAA=="), AuthorizationVerifier.m_AuthorizedUserName, AuthorizationVerifier.m_securtyKey, AuthorizationVerifier.m_HostIP, AuthorizationVerifier.m_MAC);
                return ret;
            }
            catch (Exception ee)
            {
                ee = null;
                //如果没有连上因特网,不管
                return true;
            }
        }

        //判断用户是否合法是否授权使用ESFramework
        internal static bool IsAuthorized()
        {
            // Free mode ignores m_isAuthorized entirely.
            if (currentVersionType == VersionType.Free)
            {
                return true;
            }
            else
            {
                return m_isAuthorized;
            }
        }
    }
}

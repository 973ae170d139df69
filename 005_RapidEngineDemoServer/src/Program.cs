/*
 * Starts the demo server by licensing the framework and initializing one static RapidServerEngine
 * on port 4530 with the three business handlers. It then makes a new login replace an existing
 * one, binds the engine to the main form and runs the message loop.
 */
using System;
using System.Windows.Forms;
using ESPlus.Rapid;
using ESPlus.Widgets;
using ESPlus.Application.Basic.Server;
using ESPlus.Application.CustomizeInfo.Server;
using ESPlus.Application.FileTransfering.Server;
using ESPlus.Core.Server;
using ESFramework;
using ESFramework.Server.UserManagement;

namespace RapidEngineDemo.Server
{
    static class Program
    {
        static RapidServerEngine RapidServerEngine = new RapidServerEngine();

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                //设置给该软件授权的用户名：
                AuthorizationVerifier.SetAuthorizedUser("FreeUser", "");
                // Initialize has to run first, because UserManager and ConfigMainServerForm both
                // rely on the initialized engine.
                RapidServerEngine.Initialize(4530, new CustomizeInfoBusinessHandler(), new BasicBusinessHandler(), new FileBusinessHandler(), null, null);
                //设置使用新登录挤掉旧登录：
                RapidServerEngine .UserManager.RelogonMode = RelogonMode.ReplaceOld;
                //用创建的快速引擎初始化服务器主窗体：
                MainServerForm frmServer = new MainServerForm();
                RapidServerEngine.ConfigMainServerForm(frmServer);
                Application.Run(frmServer);
            }
            catch (Exception ex)
            {
                // Any exception from setup or from the running form ends up here and is shown,
                // after which Main returns.
                MessageBox.Show(ex.Message);
            }
        }
    }
}

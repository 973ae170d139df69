/*
 * Logs a user on from an ID and password and then switches the application to the chat page. On a
 * click it checks the ID length, stores the ID on the App, and creates a MainPage before logging
 * on, because that page is passed to RapidPassiveEngine.Initialize as the handler for basic and
 * custom-information callbacks. If logon is refused or throws, a message box is shown and the
 * login page stays. Otherwise the page is given the engine and App.RedirectTo replaces the login
 * page with it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using ESFramework.SL.Rapid;
using ESFramework.SL.Application.Basic;

namespace SilverlightClient
{
    public partial class LoginPage : Page
    {
        /// <summary>
        /// Set only by button_login_Click, before logon is attempted, so it keeps the last ID
        /// entered even if logon then fails.
        /// </summary>
        string userID;
        public string UserID
        {
            get { return userID; }
        }

        public LoginPage()
        {
            InitializeComponent();
        }

        // Executes when the user navigates to this page.
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        private void button_login_Click(object sender, RoutedEventArgs e)
        {
            string userID = textBox_id.Text.Trim();
            // The trimmed ID is checked, so surrounding spaces don't count. A 10-character ID such
            // as "abcdefghij" passes, and 11 characters are rejected.
            if (userID.Length > 10)
            {                
                MessageBox.Show("ID长度必须小于10.");
                return;
            }

            this.userID = userID;
            App app = (App)Application.Current;
            app.UserID = userID;
            // Created before the engine because Initialize below registers this page as both
            // callback handler interfaces.
            MainPage mainPage = new MainPage();

            RapidPassiveEngine rapidPassiveEngine = new RapidPassiveEngine();
            LogonResult logonResult = LogonResult.Succeed;
            try
            {
                rapidPassiveEngine.SystemToken = "";
                // Connects to port 4530 on the local machine. Any exception thrown here, such as a
                // failed connection, is caught below and ends the attempt.
                logonResult = rapidPassiveEngine.Initialize(userID, passwordBox1.Password, "127.0.0.1", 4530, (IBasicBusinessHandler)mainPage, (ESFramework.SL.Application.CustomizeInfo.ICustomizeInfoBusinessHandler)mainPage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("连接服务器失败。{0}",ex.Message));
                return;
            }

            if (logonResult == LogonResult.ErrorUserOrPassword)
            {    
                MessageBox.Show("用户名或密码错误！");
                return;
            }

            if (logonResult == LogonResult.HadLoggedOn)
            { 
                
                MessageBox.Show("已经在其它地方登陆！");
                return;
            }

            // Any result other than ErrorUserOrPassword or HadLoggedOn reaches this point. The page is
            // wired to the engine before it becomes visible.
            mainPage.Initialize(rapidPassiveEngine);

            app.RedirectTo(mainPage); 
        }
    }
}

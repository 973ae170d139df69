using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
namespace SilverlightClient
{
    public partial class App : Application
    {
        private string userID;
        public string UserID
        {
            get { return userID; }
            set { userID = value; }
        }

        /// <summary>
        /// Silverlight lets RootVisual be set only once, so this grid stays the root and pages are
        /// swapped in and out as its children.
        /// </summary>
        Grid rootGrid = new Grid();

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = rootGrid;
            
            rootGrid.Children.Add(new LoginPage());
        }


        /// <summary>
        /// Clears the grid before adding, so exactly one page is shown at a time.
        /// </summary>
        public void RedirectTo(UserControl usercontrol)
        {
            App app = (App)Application.Current;
            app.rootGrid.Children.Clear();
            app.rootGrid.Children.Add(usercontrol);

        }
        private void Application_Exit(object sender, EventArgs e)
        {
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {

            // If the app is running outside of the debugger then report the exception using
            // the browser's exception mechanism. On IE this will display it a yellow alert 
            // icon in the status bar and Firefox will display a script error.
            if (!System.Diagnostics.Debugger.IsAttached)
            {

                // NOTE: This will allow the application to continue running after an exception has been thrown
                // but not handled. 
                e.Handled = true;
                // The report is queued on the dispatcher instead of being raised inside the
                // handler.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });

            }
        }
        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            // A failure while reporting is swallowed, so this path never throws again.
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Quotes and CRLFs are rewritten so the text fits inside the double-quoted
                // JavaScript literal below. For example, say "hi" becomes say 'hi' and a line
                // break becomes the two characters \n.
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", "\\n");

                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (System.Exception)
            {
            }
        }
    }
}

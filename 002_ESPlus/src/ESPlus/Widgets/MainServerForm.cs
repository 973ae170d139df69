/*
 * A WinForms window whose only content is a UserDisplayer filling it, exposed for the server
 * engine's user manager.
 */
using System.Windows.Forms;

namespace ESPlus.Widgets
{
    /// <summary>
    /// 服务端主窗体：显示在线用户。
    /// </summary>
    public class MainServerForm : Form
    {
        private UserDisplayer userDisplayer = new UserDisplayer();

        public MainServerForm()
        {
            // Sized from the displayer before docking, so the window opens at the control's own
            // size.
            this.ClientSize = this.userDisplayer.Size;
            this.userDisplayer.Dock = DockStyle.Fill;
            this.Controls.Add(this.userDisplayer);
            this.Text = "RapidServer";
        }

        /// <summary>
        /// 在线用户的列表
        /// </summary>
        public UserDisplayer UserDisplayer
        {
            get { return this.userDisplayer; }
        }
    }
}

/*
 * Runs the chat screen for a logged-on user: it lists the other online users, keeps a separate
 * transcript for each one, and sends chat text as UTF-8 tagged InformationTypes.Chat. Initialize
 * must be called with the logged-on engine before use, since it subscribes to connection events
 * and fills the friend list. Engine callbacks are queued onto the UI thread with
 * Dispatcher.BeginInvoke before any control is touched, either through a lambda or through a
 * matching "2" method. A disconnect empties the list and disables sending, and a successful
 * reconnect reloads the list. The page also answers request/response calls from peers and from the
 * server, and sends its own requests from two buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Text;
using ESFramework.SL.Rapid;
using ESFramework.SL.Application.Basic;
using ESFramework.SL.Application.CustomizeInfo;

namespace SilverlightClient
{
    /// <summary>
    /// Chat tags sent chat messages. ClientCallServer and ClientCallClient tag the requests sent by
    /// the two request buttons. HandleP2PRequest and HandleQueryFromServer answer only
    /// ClientCallClient and ServerCallClient and return null for any other type.
    /// </summary>
    public static class InformationTypes
    {
        public const int Chat = 100;
        public const int ClientCallServer = 110;
        public const int ClientCallClient = 120;
        public const int ServerCallClient = 130;
    }


    /// <summary>
    /// Matches HandleInformation2 so it can be passed to Dispatcher.BeginInvoke together with an
    /// argument array.
    /// </summary>
    public delegate void CbShow(string sourceUserID,int informationType,byte[] info);


    /// <summary>
    /// Matches OnFriendConnected2 and OnFriendOffline2 so they can be passed to
    /// Dispatcher.BeginInvoke.
    /// </summary>
    public delegate void CbFunc(string arg);

    public partial class MainPage : UserControl, ESFramework.SL.Application.Basic.IBasicBusinessHandler,ESFramework.SL.Application.CustomizeInfo.ICustomizeInfoBusinessHandler
    {

        private string userID;
        /// <summary>
        /// Set by listBox1_SelectionChanged, and null until the first selection. It is used to
        /// restore the selection after the list is rebound, and it is reset to "" when that friend
        /// goes offline.
        /// </summary>
        private string currentChatFriendID;

        /// <summary>
        /// Entries are created on demand by sending, receiving or selecting a friend. One is
        /// removed when that friend goes offline, so their transcript is lost.
        /// </summary>
        Dictionary<string, StringBuilder> chatTextDictory = new Dictionary<string, StringBuilder>();//key是好友ID,value是与该好友聊天的出席记录

        /// <summary>
        /// This is the ItemsSource of listBox1, so listBox1.SelectedIndex indexes into it directly.
        /// InitializeFriends replaces the whole list.
        /// </summary>
        List<string> friendList = new List<string>();

        RapidPassiveEngine rapidPassiveEngine;
        IBasicOutter basicOutter;
        ESFramework.SL.Application.CustomizeInfo.ICustomizeInfoOutter customizeInfoOutter;

        public MainPage()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Call once, after a successful logon, with that engine. The connection events subscribed
        /// here drive the status label, and the friend list is loaded last.
        /// </summary>
        public void Initialize(RapidPassiveEngine _rapidPassiveEngine)
        {
            this.userID = _rapidPassiveEngine.CurrentUserID;
            this.rapidPassiveEngine = _rapidPassiveEngine;
            this.basicOutter = rapidPassiveEngine.BasicOutter;
            this.customizeInfoOutter = rapidPassiveEngine.CustomizeInfoOutter;

            rapidPassiveEngine.TcpPassiveEngine.ConnectionInterrupted += tcpPassiveEngine_ConnectionInterrupted;
            rapidPassiveEngine.TcpPassiveEngine.ConnectionRebuildFailure += tcpPassiveEngine_ConnectionRebuildFailure;
            rapidPassiveEngine.TcpPassiveEngine.ConnectionRebuildStart += tcpPassiveEngine_ConnectionRebuildStart;
            rapidPassiveEngine.TcpPassiveEngine.ConnectionRebuildSucceed += tcpPassiveEngine_ConnectionRebuildSucceed;

            label_current.Content = string.Format("当前登录：{0}", userID);
            label_Info.Content = "连接状态：正常";
            InitializeFriends();
        }

        private void InitializeFriends()
        {
            friendList = basicOutter.GetAllOnlineUsers();//客户端拿到当前登陆列表
            // Drops the user's own ID so they cannot chat with themselves. If the ID is absent,
            // nothing changes.
            friendList.Remove(userID);
            listBox1.ItemsSource = friendList;
            listBox1.IsEnabled = true;
            // Re-enables the list and sending, which OnDisconnected turns off, so a successful
            // reconnect restores them.
            button_send.IsEnabled = true;
        }

        private void button_send_Click(object sender, RoutedEventArgs e)
        {
            if (listBox1.SelectedIndex == -1)
            {
                MessageBox.Show("没有选择好友");
                return;
            }

            if (textBox_send.Text.Trim() == "")
            {
                MessageBox.Show("输入框不能为空");
                return;
            }

            // Relies on friendList being the ItemsSource, so a list index maps straight to a
            // friend ID.
            string selectedFriendID = friendList[listBox1.SelectedIndex];
            string content = this.textBox_send.Text.Trim();
            if (!chatTextDictory.ContainsKey(selectedFriendID))
            { 
                chatTextDictory.Add(selectedFriendID,new StringBuilder());                
            }
            // Each entry is a header of sender ID and local time, then the text on the next line
            // indented by two spaces, then a newline. For example, user "a" sending "hi" adds the
            // header "a <time>", a newline, two spaces, "hi" and a newline.
            chatTextDictory[selectedFriendID].Append(string.Format("{0} {1}\n  ",userID,DateTime.Now));
            chatTextDictory[selectedFriendID].Append(content);
            chatTextDictory[selectedFriendID].Append("\n");
            // The history box shows only the selected friend's transcript, with the local copy
            // appended before sending.
            textBox_history.Text = chatTextDictory[selectedFriendID].ToString();
            textBox_send.Text = "";


            byte[] bs = Encoding.UTF8.GetBytes(content);
            // SelectedItem is the same string as selectedFriendID, because the list is bound to
            // friendList.
            customizeInfoOutter.Send(listBox1.SelectedItem.ToString(), InformationTypes.Chat, bs); 
        }

        #region tcpPassiveEngine

        /// <summary>
        /// A dropped link empties the friend list and disables sending until
        /// ConnectionRebuildSucceed reloads them.
        /// </summary>
        void tcpPassiveEngine_ConnectionInterrupted()
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    this.OnDisconnected();
                    label_Info.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    label_Info.Content = "连接状态：断开";
                }));            
        }

        void tcpPassiveEngine_ConnectionRebuildFailure()
        {       
            this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    label_Info.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    label_Info.Content = "连接状态：断开，重连失败";
                }));
        }

        void tcpPassiveEngine_ConnectionRebuildStart()
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    label_Info.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    label_Info.Content = "连接状态：断开，重连中......";
                }));
        }

        /// <summary>
        /// Reloads online users because OnDisconnected emptied the list. This also re-enables
        /// sending.
        /// </summary>
        void tcpPassiveEngine_ConnectionRebuildSucceed()
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    label_Info.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    label_Info.Content = "连接状态：正常（重连成功）";
                    InitializeFriends();
                }));
        }

        /// <summary>
        /// Touches controls, so it is only called from inside Dispatcher.BeginInvoke.
        /// chatTextDictory is left alone, so transcripts survive a reconnect.
        /// </summary>
        private void OnDisconnected()
        {
            listBox1.ItemsSource = null;
            this.friendList.Clear();
            button_send.IsEnabled = false;       
        }

        #endregion

        #region IBasicBusinessHandler 成员

        public void OnFriendConnected(string friendID)
        {
            this.Dispatcher.BeginInvoke(new CbFunc(OnFriendConnected2), new object[] { friendID });
        }

        public void OnFriendConnected2(string friendID)
        {
            // Adds the ID without checking whether it is already listed.
            friendList.Add(friendID);
            // A List<T> raises no change notifications, so the ListBox only shows the new entry
            // after ItemsSource is set to null and then back.
            listBox1.ItemsSource = null;
            listBox1.ItemsSource = friendList;
            // Rebinding drops the selection. Restoring it fires listBox1_SelectionChanged, which
            // reloads the transcript and empties textBox_send. If currentChatFriendID is null or
            // not listed, nothing is selected.
            listBox1.SelectedItem = currentChatFriendID;

        }

        public void OnFriendOffline(string friendID)
        {
            this.Dispatcher.BeginInvoke(new CbFunc(OnFriendOffline2), new object[] { friendID });
        }

        public void OnFriendOffline2(string friendID)
        {
            // needRemove stays null when the friend isn't listed, and in that case the method
            // changes nothing.
            string needRemove = null;
            foreach (string s in friendList)
            {
                if (s == friendID)
                {
                    needRemove = s;
                    break;
                }
            }

            if (needRemove != null)
            {
                if (chatTextDictory.ContainsKey(needRemove))
                {
                    // The departed friend's transcript is discarded.
                    chatTextDictory.Remove(needRemove);
                }
                friendList.Remove(needRemove);
                listBox1.ItemsSource = null;
                listBox1.ItemsSource = friendList;


                // If the departed friend was the open chat, the panes are cleared and the current
                // ID becomes "". Otherwise the selection lost by rebinding is restored.
                if (currentChatFriendID == friendID)
                {
                    textBox_history.Text = "";
                    textBox_send.Text = "";
                    label_chat.Content = "";
                    currentChatFriendID = "";
                }
                else
                {
                    listBox1.SelectedItem = currentChatFriendID;
                }
            }
        }

        public void OnBeingPushedOut()
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    this.OnDisconnected();
                    label_Info.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    label_Info.Content = "连接状态：断开。在别处登录！";
                }));
            
        }

        public void OnTimeoutOffline()
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    this.OnDisconnected();
                    label_Info.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    label_Info.Content = "连接状态：心跳超时掉线！";
                }));
        }

        /// <summary>
        /// Unlike the other disconnect handlers, this one turns the status label red but leaves its
        /// text unchanged.
        /// </summary>
        public void OnHaveLogonNotify()
        { 
            this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    this.OnDisconnected();
                    label_Info.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    MessageBox.Show("该账号已经登录！");
                }));            
        }

        public void OnBeingKickedOut()
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    this.OnDisconnected();
                    label_Info.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    label_Info.Content = "连接状态：断开！";
                    MessageBox.Show("您已经被踢出！");
                }));  
        }

        #endregion

        #region IBasicBusinessHandler 成员


        /// <summary>
        /// Group and broadcast notifications are accepted and ignored.
        /// </summary>
        public void OnGroupmateConnected(string memberID)
        {
        }

        public void OnGroupmateOffline(string memberID)
        {
        }

        public void HandleBroadcast(string broadcasterID, string msg)
        {
        }

        public void HandleBroadcastFromServer(string msg)
        {
        }

        public void HandleBroadcast(string broadcasterID, string groupID, int informationType, byte[] info)
        {
        }

        public void HandleBroadcastFromServer(string groupID, int informationType, byte[] info)
        {
        }

        public void HandleInformation(string sourceUserID, int informationType, byte[] info)
        {
            this.Dispatcher.BeginInvoke(new CbShow(HandleInformation2), new object[] { sourceUserID, informationType, info });            
        }

        public void HandleInformation2(string sourceUserID, int informationType, byte[] info)
        {
            // The whole payload is decoded as UTF-8 whatever informationType is, so every incoming
            // message is treated as chat.
            string content = Encoding.UTF8.GetString(info, 0, info.Length);

            if (!chatTextDictory.ContainsKey(sourceUserID))
            {
                chatTextDictory.Add(sourceUserID, new StringBuilder());
            }
            chatTextDictory[sourceUserID].Append(string.Format("{0} {1}\n  ", sourceUserID, DateTime.Now));
            chatTextDictory[sourceUserID].Append(content);
            chatTextDictory[sourceUserID].Append("\n");
            // The sender's transcript is displayed even if another friend was being viewed.
            textBox_history.Text = chatTextDictory[sourceUserID].ToString();
            textBox_send.Text = "";
            // If the sender is listed, this fires listBox1_SelectionChanged, which makes the
            // sender the current chat.
            listBox1.SelectedItem = sourceUserID; 
        }

        public void HandleInformationFromServer(int informationType, byte[] info)
        {
        }

        #endregion

        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 while ItemsSource is being cleared or rebound, and those changes
            // are skipped.
            if (listBox1.SelectedIndex == -1)
                return;

            currentChatFriendID = listBox1.SelectedItem.ToString();
            if (!chatTextDictory.ContainsKey(currentChatFriendID))
            {
                chatTextDictory.Add(currentChatFriendID, new StringBuilder());
            }
            // Switching friends swaps in that friend's transcript and empties the input box.
            textBox_history.Text = chatTextDictory[currentChatFriendID].ToString();
            textBox_send.Text = "";
            label_chat.Content = "正在与" + currentChatFriendID + "交谈中...";
        }


        #region ICustomizeInfoBusinessHandler 成员

        /// <summary>
        /// Returns the reply bytes for a peer's synchronous request. The reply is a UTF-8 sentence
        /// built from the source ID, the decoded request text and this user's ID.
        /// </summary>
        public byte[] HandleP2PRequest(string sourceUserID, int requestInfoType, byte[] requestInfo)
        {

            if (requestInfoType != InformationTypes.ClientCallClient)
                return null;

            string content = Encoding.UTF8.GetString(requestInfo, 0, requestInfo.Length);

            string result = "" + sourceUserID + "的请求" + content + "已经被" + userID + "处理";
 
            return Encoding.UTF8.GetBytes(result);
        }

        /// <summary>
        /// Same pattern as HandleP2PRequest but for queries from the server, with no source user in
        /// the reply.
        /// </summary>
        public byte[] HandleQueryFromServer(int informationType, byte[] info)
        {
            if (informationType != InformationTypes.ServerCallClient)
                return null;
    
            string content = Encoding.UTF8.GetString(info, 0, info.Length);

            string result = "" + content + "已经被" + userID + "处理";

            return Encoding.UTF8.GetBytes(result);
        }

        #endregion

        private void button_server_Click(object sender, RoutedEventArgs e)
        {
                            
            try
            {
                byte[] bs = Encoding.UTF8.GetBytes(this.textBox_request.Text.Trim());
                // Sends the request text to the server and gets its reply back from this call. The
                // reply is decoded and shown, and any exception is reported in a message box.
                byte[] result = rapidPassiveEngine.CustomizeInfoOutter.CommitRequest(InformationTypes.ClientCallServer, bs);
                string rr = Encoding.UTF8.GetString(result, 0, result.Length);
                MessageBox.Show(rr);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void button_client_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {
                if (listBox1.SelectedIndex == -1)
                {
                    MessageBox.Show("请选择要发送消息的用户");
                    return;
                }
                byte[] bs = Encoding.UTF8.GetBytes(this.textBox_request.Text.Trim());
                // The selected peer answers this request through its own HandleP2PRequest. The
                // selection check sits inside the try, and any exception is shown as a message.
                byte[] result = rapidPassiveEngine.CustomizeInfoOutter.CommitP2PRequest(listBox1.SelectedItem.ToString(), InformationTypes.ClientCallClient, bs);
                string rr = Encoding.UTF8.GetString(result, 0, result.Length);
                MessageBox.Show(rr);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}

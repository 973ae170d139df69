/*
 * Console client that logs on through RapidPassiveEngine, lists the online users, sends one
 * request to the server and prints the reply. The same Program instance is passed as both handler
 * interfaces, so every notification and callback from the engine lands in the one-line methods
 * below. The exit code is 2 for too few arguments, 1 when logon fails and 0 after Close.
 */
using System;
using System.Text;
using ESFramework.SL.Application.Basic;
using ESFramework.SL.Application.CustomizeInfo;
using ESFramework.SL.Rapid;

namespace ClientExample
{
    /// <summary>
    /// Usage: ClientExample.exe host port userID. Logs on, prints the online users, asks the server,
    /// then stays online until Enter, printing what it is told.
    /// </summary>
    class Program : IBasicBusinessHandler, ICustomizeInfoBusinessHandler
    {
        // The request type that the demo server answers (ClientCallServer in 006's InformationTypes).
        const int ClientCallServer = 110;

        static int Main(string[] args)
        {
            // Only the first three arguments are read, and any extra ones are ignored.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: ClientExample.exe host port userID");
                return 2;
            }
            Program handler = new Program();
            RapidPassiveEngine engine = new RapidPassiveEngine();
            // args[2] is the user ID, args[0] the host and args[1] the port. int.Parse throws
            // FormatException for a non-numeric port before anything connects.
            LogonResult result = engine.Initialize(args[2], "", args[0], int.Parse(args[1]), handler, handler);
            Console.WriteLine("logon: " + result);
            if (result != LogonResult.Succeed)
            {
                return 1;
            }
            // string.Join throws ArgumentNullException if the returned list is null.
            Console.WriteLine("online: " + string.Join(", ", engine.BasicOutter.GetAllOnlineUsers()));
            // The request and the reply are both treated as UTF-8 text.
            byte[] reply = engine.CustomizeInfoOutter.CommitRequest(ClientCallServer, Encoding.UTF8.GetBytes("hello from " + args[2]));
            Console.WriteLine("server replied: " + (reply == null ? "(nothing)" : Encoding.UTF8.GetString(reply)));
            // Keeps the process, and so the connection, alive until Enter is pressed. Close runs
            // only after that.
            Console.ReadLine();
            engine.Close();
            return 0;
        }

        public void OnFriendConnected(string friendID) { Console.WriteLine("friend online: " + friendID); }
        public void OnFriendOffline(string friendID) { Console.WriteLine("friend offline: " + friendID); }
        public void OnGroupmateConnected(string memberID) { Console.WriteLine("groupmate online: " + memberID); }
        public void OnGroupmateOffline(string memberID) { Console.WriteLine("groupmate offline: " + memberID); }
        public void OnBeingPushedOut() { Console.WriteLine("pushed out: the same ID logged on elsewhere"); }
        public void OnTimeoutOffline() { Console.WriteLine("timed out by the server"); }
        public void OnHaveLogonNotify() { Console.WriteLine("this ID has already logged on"); }
        public void OnBeingKickedOut() { Console.WriteLine("kicked out"); }
        public void HandleBroadcast(string broadcasterID, string msg) { Console.WriteLine("broadcast from " + broadcasterID + ": " + msg); }
        public void HandleBroadcastFromServer(string msg) { Console.WriteLine("broadcast from the server: " + msg); }

        /// <summary>
        /// A null info prints as empty text through the ?? fallback instead of throwing.
        /// </summary>
        public void HandleInformation(string sourceUserID, int informationType, byte[] info) { Console.WriteLine("information " + informationType + " from " + sourceUserID + ": " + Encoding.UTF8.GetString(info ?? new byte[0])); }
        public void HandleInformationFromServer(int informationType, byte[] info) { Console.WriteLine("information " + informationType + " from the server"); }
        /// <summary>
        /// Answers a server query by returning the request bytes unchanged.
        /// </summary>
        public byte[] HandleQueryFromServer(int informationType, byte[] info) { return info; }
        public void HandleBroadcast(string broadcasterID, string groupID, int informationType, byte[] info) { Console.WriteLine("group broadcast from " + broadcasterID + " in " + groupID); }
        public void HandleBroadcastFromServer(string groupID, int informationType, byte[] info) { Console.WriteLine("group broadcast from the server in " + groupID); }
        /// <summary>
        /// Answers a peer's request by echoing its bytes back.
        /// </summary>
        public byte[] HandleP2PRequest(string sourceUserID, int requestInfoType, byte[] requestInfo) { return requestInfo; }
    }
}

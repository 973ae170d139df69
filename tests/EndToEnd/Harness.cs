/*
 * Shared plumbing for the end-to-end tests: recorders that turn engine callbacks into text lines,
 * handlers that refuse, and helpers that start a server and log a client on. Callbacks arrive on
 * engine threads and are handed to the test thread through blocking collections. Expect takes from
 * those collections with a 10-second timeout per take. StartServer binds a RapidServerEngine to a
 * free loopback port with default handlers for anything not supplied. Logon then connects a
 * RapidPassiveEngine to that port and asserts the logon result.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ESFramework.SL.Application.Basic;
using ESFramework.SL.Application.CustomizeInfo;
using ESFramework.SL.Rapid;
using ESPlus.Rapid;
using Xunit;
using ServerBasicHandler = ESPlus.Application.Basic.Server.IBasicBusinessHandler;
using ServerInformation = ESPlus.Application.CustomizeInfo.Information;

namespace Tests.EndToEnd
{
    /// <summary>
    /// Records what a client engine is told, one line an event.
    /// </summary>
    internal class ClientRecorder : IBasicBusinessHandler, ICustomizeInfoBusinessHandler
    {
        /// <summary>
        /// Filled from the engine's callback threads and drained by the test thread in Expect.
        /// </summary>
        private BlockingCollection<string> events = new BlockingCollection<string>();

        /// <summary>
        /// Discards lines that don't match until the expected one arrives, and consumes that one.
        /// For example, with "online bob" queued before "info alice 100 hi", Expect("info alice 100
        /// hi") drops the first. The 10-second limit applies to each take, and the test fails only
        /// when no line at all arrives within it.
        /// </summary>
        public void Expect(string line)
        {
            string got;
            while (this.events.TryTake(out got, TimeSpan.FromSeconds(10)))
            {
                if (got == line)
                {
                    return;
                }
            }
            Assert.Fail("not told: " + line);
        }

        private void Add(string line) { this.events.Add(line); }
        /// <summary>
        /// A null payload is recorded as the text "null", so expected lines can name it.
        /// </summary>
        private static string Text(byte[] info) { return info == null ? "null" : Encoding.UTF8.GetString(info); }

        public void OnFriendConnected(string friendID) { Add("online " + friendID); }
        public void OnFriendOffline(string friendID) { Add("offline " + friendID); }
        public void OnGroupmateConnected(string memberID) { Add("groupmate online " + memberID); }
        public void OnGroupmateOffline(string memberID) { Add("groupmate offline " + memberID); }
        public void OnBeingPushedOut() { Add("pushed out"); }
        public void OnTimeoutOffline() { Add("timed out"); }
        public void OnHaveLogonNotify() { Add("have logon"); }
        public void OnBeingKickedOut() { Add("kicked out"); }
        public void HandleBroadcast(string broadcasterID, string msg) { Add("broadcast " + broadcasterID + " " + msg); }
        public void HandleBroadcastFromServer(string msg) { Add("server broadcast " + msg); }
        /// <summary>
        /// The line format is "info &lt;source&gt; &lt;type&gt; &lt;text&gt;", the form the custom
        /// information tests expect.
        /// </summary>
        public void HandleInformation(string sourceUserID, int informationType, byte[] info) { Add("info " + sourceUserID + " " + informationType + " " + Text(info)); }
        public void HandleInformationFromServer(int informationType, byte[] info) { Add("server info " + informationType + " " + Text(info)); }
        /// <summary>
        /// Answers rather than records: the returned bytes are what the server's QueryLocalClient
        /// gets back.
        /// </summary>
        public byte[] HandleQueryFromServer(int informationType, byte[] info) { return Encoding.UTF8.GetBytes("answer " + informationType + " " + Text(info)); }
        public void HandleBroadcast(string broadcasterID, string groupID, int informationType, byte[] info) { Add("group " + broadcasterID + " " + groupID + " " + informationType + " " + Text(info)); }
        public void HandleBroadcastFromServer(string groupID, int informationType, byte[] info) { Add("server group " + groupID + " " + Text(info)); }
        /// <summary>
        /// Also answers rather than records, so CommitP2PRequest returns this text to the
        /// requesting client.
        /// </summary>
        public byte[] HandleP2PRequest(string sourceUserID, int requestInfoType, byte[] requestInfo) { return Encoding.UTF8.GetBytes("p2p " + sourceUserID + " " + requestInfoType + " " + Text(requestInfo)); }
    }

    /// <summary>
    /// Records what the server's custom information handler is told; answers as the demo does.
    /// </summary>
    internal class ServerRecorder : RapidEngineDemo.Server.CustomizeInfoBusinessHandler, ESPlus.Application.CustomizeInfo.Server.ICustomizeInfoBusinessHandler
    {
        /// <summary>
        /// Unlike ClientRecorder's private queue, this one is public.
        /// </summary>
        public BlockingCollection<string> Events = new BlockingCollection<string>();

        /// <summary>
        /// These two members hide the demo handler's versions with new. Because the class lists the
        /// server interface again, calls through that interface reach these two. Every other
        /// interface member, such as request handling, stays the demo handler's.
        /// </summary>
        public new void HandleInformation(string sourceUserID, int informationType, byte[] info) { this.Events.Add("info " + sourceUserID + " " + informationType + " " + Encoding.UTF8.GetString(info)); }
        public new void OnTransmitFailed(ServerInformation information) { this.Events.Add("failed " + information.SourceID + " " + information.DestID + " " + information.InformationType); }

        /// <summary>
        /// Stricter than ClientRecorder.Expect: the very next event must arrive within 10 seconds
        /// and equal the line exactly, so unrelated events in between fail the test.
        /// </summary>
        public void Expect(string line)
        {
            string got;
            Assert.True(this.Events.TryTake(out got, TimeSpan.FromSeconds(10)), "not told: " + line);
            Assert.Equal(line, got);
        }
    }

    internal class RefusingBasicHandler : ServerBasicHandler
    {
        /// <summary>
        /// Rejects every user, which the logon test expects to surface as ErrorUserOrPassword.
        /// </summary>
        public bool VerifyUser(string systemToken, string userID, string password) { return false; }
    }

    internal static class Harness
    {
        public static int FreePort()
        {
            // Binding port 0 lets the system choose an unused loopback port. The port is read back
            // and the listener released so the server can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The server as 005 starts it, on a free port, with new logons replacing old ones.
        /// </summary>
        public static RapidServerEngine StartServer(out int port, ServerBasicHandler basicHandler = null, ServerRecorder customizeHandler = null, ESPlus.Group.IGroupManager groupManager = null, ESPlus.FileTransceiver.IFileBusinessHandler fileHandler = null)
        {
            port = FreePort();
            RapidServerEngine server = new RapidServerEngine();
            // Any handler the caller leaves null is replaced by a default: a fresh ServerRecorder,
            // the demo basic handler, or the stock file handler. The group manager is passed
            // through as given.
            server.Initialize(port, customizeHandler ?? new ServerRecorder(), basicHandler ?? new RapidEngineDemo.Server.BasicBusinessHandler(), fileHandler ?? new ESPlus.Application.FileTransfering.Server.FileBusinessHandler(), null, groupManager);
            // Set after Initialize: a second logon under an ID already online replaces the first
            // connection, which the push-out test relies on.
            server.UserManager.RelogonMode = ESFramework.Server.UserManagement.RelogonMode.ReplaceOld;
            return server;
        }

        public static RapidPassiveEngine Logon(int port, string userID, ClientRecorder recorder, LogonResult expected = LogonResult.Succeed)
        {
            RapidPassiveEngine client = new RapidPassiveEngine();
            // Bounds how long the client waits for the server's responses, so a missing answer
            // ends the wait instead of hanging the test.
            client.WaitResponseTimeoutInSecs = 10;
            // The same recorder serves as both the basic and the custom information handler. The
            // client is returned even when the expected result is a refusal.
            Assert.Equal(expected, client.Initialize(userID, "", "127.0.0.1", port, recorder, recorder));
            return client;
        }
    }
}

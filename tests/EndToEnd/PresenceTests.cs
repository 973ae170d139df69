/*
 * Covers logon, presence notices, push-out, heartbeat timeout, reconnect shutdown, kick-out,
 * broadcast and the basic queries, using a real server and real client engines. Each test starts
 * its own server through Harness. It then checks either the server's UserManager, the client's
 * BasicOutter answers, or lines a ClientRecorder was told. Where an effect lands on the server
 * later, the test polls within a bounded wait.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ESFramework.Engine.Tcp.Server;
using ESFramework.Server.UserManagement;
using ESFramework.SL.Application.Basic;
using ESFramework.SL.Rapid;
using ESPlus.Rapid;
using Xunit;

namespace Tests.EndToEnd
{
    /// <summary>
    /// Logon, presence and the basic queries: the real RapidServerEngine and 004's client engine.
    /// </summary>
    public class PresenceTests
    {
        [Fact]
        public void Logon_RegistersTheUserAndARefusingHandlerGivesErrorUserOrPassword()
        {
            int port;
            RapidServerEngine server = Harness.StartServer(out port);
            RapidPassiveEngine alice = Harness.Logon(port, "alice", new ClientRecorder());
            // Alice is the only user logged on, so the online list is exactly her ID.
            Assert.Equal(new List<string> { "alice" }, server.UserManager.GetOnlineUserList());
            Assert.Equal("alice", alice.CurrentUserID);

            int refusingPort;
            // A second server, on its own port, uses the refusing basic handler; Logon there
            // asserts the refusal result instead of Succeed.
            Harness.StartServer(out refusingPort, new RefusingBasicHandler());
            Harness.Logon(refusingPort, "bob", new ClientRecorder(), LogonResult.ErrorUserOrPassword);
            alice.Close();
        }

        [Fact]
        public void SecondClient_SeesTheFirstOnlineAndTheFirstIsToldOfIt()
        {
            int port;
            Harness.StartServer(out port);
            ClientRecorder aliceEvents = new ClientRecorder();
            RapidPassiveEngine alice = Harness.Logon(port, "alice", aliceEvents);
            RapidPassiveEngine bob = Harness.Logon(port, "bob", new ClientRecorder());

            List<string> online = bob.BasicOutter.GetAllOnlineUsers();
            // The order of the online list isn't fixed, so it is sorted before comparing.
            online.Sort();
            Assert.Equal(new List<string> { "alice", "bob" }, online);
            // Alice logged on first, so bob's arrival is reported to her as a friend coming
            // online.
            aliceEvents.Expect("online bob");
            alice.Close();
            bob.Close();
        }

        [Fact]
        public void SameIDAgain_PushesTheFirstOutUnderReplaceOld()
        {
            int port;
            RapidServerEngine server = Harness.StartServer(out port);
            ClientRecorder first = new ClientRecorder();
            // The first engine isn't kept; only its recorder is checked for the push-out notice.
            Harness.Logon(port, "alice", first);
            RapidPassiveEngine second = Harness.Logon(port, "alice", new ClientRecorder());

            first.Expect("pushed out");
            Assert.True(second.BasicOutter.IsUserOnline("alice"));
            // Under ReplaceOld, the second logon replaces the first, so the server counts one
            // user, not two.
            Assert.Equal(1, server.UserManager.UserCount);
            second.Close();
        }

        [Fact]
        public void Close_TellsTheOtherItsFriendIsOffline()
        {
            int port;
            Harness.StartServer(out port);
            ClientRecorder aliceEvents = new ClientRecorder();
            RapidPassiveEngine alice = Harness.Logon(port, "alice", aliceEvents);
            // Bob logs on and closes at once. Alice's recorder first gets "online bob", which
            // Expect discards while it looks for the offline line.
            Harness.Logon(port, "bob", new ClientRecorder()).Close();

            aliceEvents.Expect("offline bob");
            alice.Close();
        }

        [Fact]
        public void HeartBeatChecker_TimesOutASilentClient()
        {
            int port;
            RapidServerEngine server = Harness.StartServer(out port);
            // The server now keeps a client alive for only 1 second without a heartbeat and checks
            // every second.
            server.UserManager.HeartBeatChecker = new HeartBeatChecker { SurviveSpanInSecs = 1, DetectSpanInSecs = 1 };
            ClientRecorder events = new ClientRecorder();
            RapidPassiveEngine client = new RapidPassiveEngine();
            // The client's heartbeat every 600 seconds never arrives within the server's 1-second
            // window, so the server times it out. Initialize is called directly so the span is set
            // before logon.
            client.HeartBeatSpanInSecs = 600;
            Assert.Equal(LogonResult.Succeed, client.Initialize("alice", "", "127.0.0.1", port, events, events));

            events.Expect("timed out");
            // The client's notice can come before the server has dropped the user, so this polls
            // up to about 10 seconds.
            for (int i = 0; i < 100 && server.UserManager.IsUserOnLine("alice"); i++)
            {
                Thread.Sleep(100);
            }
            Assert.False(server.UserManager.IsUserOnLine("alice"));
        }

        [Fact]
        public void CloseWhileReconnecting_EndsTheAttemptsWithoutAnException()
        {
            int port;
            RapidServerEngine server = Harness.StartServer(out port);
            RapidPassiveEngine alice = Harness.Logon(port, "alice", new ClientRecorder());
            ManualResetEvent reconnecting = new ManualResetEvent(false);
            alice.TcpPassiveEngine.ConnectionRebuildStart += delegate { reconnecting.Set(); };

            ((TcpServerEngine)typeof(RapidServerEngine).GetField("tcpServerEngine", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(server)).Stop();
            Assert.True(reconnecting.WaitOne(10000));
            // The refused attempts run a while first: their completions come from the thread pool.
            Thread.Sleep(2000);
            // Closes the client while it is still trying to reconnect; this must not throw.
            alice.Close();

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            // ReuseAddress lets the listener bind the same port even if the stopped server's
            // socket still lingers.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Thread.Sleep(1000);
            // No connection may be waiting after a second, which shows Close ended the reconnect
            // attempts.
            Assert.False(listener.Pending());
            listener.Stop();
        }

        [Fact]
        public void KickOut_TellsTheTargetAndTakesItOffline()
        {
            int port;
            RapidServerEngine server = Harness.StartServer(out port);
            ClientRecorder bobEvents = new ClientRecorder();
            RapidPassiveEngine alice = Harness.Logon(port, "alice", new ClientRecorder());
            Harness.Logon(port, "bob", bobEvents);

            // Alice kicks bob out through her client. Bob's recorder must get the notice, and the
            // server then reports him offline.
            alice.BasicOutter.KickOut("bob");
            bobEvents.Expect("kicked out");
            Assert.False(alice.BasicOutter.IsUserOnline("bob"));
            alice.Close();
        }

        [Fact]
        public void Broadcast_ReachesTheOthersWithTheSendersID()
        {
            int port;
            Harness.StartServer(out port);
            ClientRecorder bobEvents = new ClientRecorder();
            RapidPassiveEngine alice = Harness.Logon(port, "alice", new ClientRecorder());
            RapidPassiveEngine bob = Harness.Logon(port, "bob", bobEvents);

            alice.BasicOutter.Broadcast("hello all");
            // The broadcast line carries the sender's ID before the text, as "broadcast <sender>
            // <text>".
            bobEvents.Expect("broadcast alice hello all");
            alice.Close();
            bob.Close();
        }

        [Fact]
        public void IsUserOnline_TrueForAnOnlineIDAndFalseForAnother()
        {
            int port;
            Harness.StartServer(out port);
            RapidPassiveEngine alice = Harness.Logon(port, "alice", new ClientRecorder());

            Assert.True(alice.BasicOutter.IsUserOnline("alice"));
            // An ID that never logged on reports false rather than failing.
            Assert.False(alice.BasicOutter.IsUserOnline("nobody"));
            alice.Close();
        }

        [Fact]
        public void GetMyIPE_GivesTheClientsAddressAsTheServerSeesIt()
        {
            int port;
            Harness.StartServer(out port);
            RapidPassiveEngine alice = Harness.Logon(port, "alice", new ClientRecorder());

            // The answer is the client's own endpoint as the server sees it.
            IPEndPoint ipe = alice.BasicOutter.GetMyIPE();
            Assert.Equal(IPAddress.Loopback, ipe.Address);
            // That endpoint's port is the client's local port, which differs from the server's
            // listening port.
            Assert.NotEqual(port, ipe.Port);
            Assert.True(ipe.Port > 0);
            alice.Close();
        }
    }
}

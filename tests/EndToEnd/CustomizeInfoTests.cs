/*
 * Drives custom information, requests and group broadcasts between real client engines through a
 * real server. Each test starts its own server on a free port through Harness and logs clients on
 * with ClientRecorder handlers. It then acts through a client's CustomizeInfoOutter or the
 * server's CustomizeInfoController. Outcomes are checked either by waiting for a recorder line
 * with Expect or by comparing the bytes a request returns. Clients are closed at the end of each
 * test.
 */
using System.Collections.Generic;
using System.Text;
using ESFramework.SL.Rapid;
using ESPlus.Group;
using ESPlus.Rapid;
using Xunit;

namespace Tests.EndToEnd
{
    /// <summary>
    /// Group manager with a single group "g1" of alice, bob and carol; any other group ID has no
    /// members, and every user's groupmates are g1's members whatever the user. Carol never logs on
    /// in these tests, so she is always an offline member.
    /// </summary>
    internal class OneGroup : IGroupManager
    {
        public List<string> GetMemberList(string groupID) { return groupID == "g1" ? new List<string> { "alice", "bob", "carol" } : new List<string>(); }
        public List<string> GetGroupmates(string userID) { return GetMemberList("g1"); }
    }

    /// <summary>
    /// Custom information and requests through the server, as 006's MainPage sends them.
    /// </summary>
    public class CustomizeInfoTests
    {
        /// <summary>
        /// The recorders decode payloads as UTF-8, so the payloads are encoded the same way for the
        /// recorded lines to match the expected text.
        /// </summary>
        private static byte[] Utf8(string text) { return Encoding.UTF8.GetBytes(text); }

        [Fact]
        public void Chat_ReachesTheFriendAndToAnOfflineIDReachesOnTransmitFailed()
        {
            int port;
            ServerRecorder serverEvents = new ServerRecorder();
            Harness.StartServer(out port, null, serverEvents);
            ClientRecorder bobEvents = new ClientRecorder();
            RapidPassiveEngine alice = Harness.Logon(port, "alice", new ClientRecorder());
            RapidPassiveEngine bob = Harness.Logon(port, "bob", bobEvents);

            // Bob's recorder turns the arrival into "info <source> <type> <text>", which is the
            // line expected next.
            alice.CustomizeInfoOutter.Send("bob", 100, Utf8("你好 bob"));
            bobEvents.Expect("info alice 100 你好 bob");
            // "nobody" is not logged on, so the server reports the failed transmit to its handler.
            // ServerRecorder records that as "failed <source> <dest> <type>".
            alice.CustomizeInfoOutter.Send("nobody", 100, Utf8("hi"));
            serverEvents.Expect("failed alice nobody 100");
            alice.Close();
            bob.Close();
        }

        [Fact]
        public void SendToTheServer_ReachesItsHandlerAndSendCertainlyReturnsAfterTheAck()
        {
            int port;
            ServerRecorder serverEvents = new ServerRecorder();
            Harness.StartServer(out port, null, serverEvents);
            ClientRecorder bobEvents = new ClientRecorder();
            RapidPassiveEngine alice = Harness.Logon(port, "alice", new ClientRecorder());
            RapidPassiveEngine bob = Harness.Logon(port, "bob", bobEvents);

            // Sending without a destination ID goes to the server's own handler.
            alice.CustomizeInfoOutter.Send(7, Utf8("plain"));
            // ServerRecorder.Expect takes the very next event and requires an exact match, so the
            // plain send must be checked before the certain one is made.
            serverEvents.Expect("info alice 7 plain");
            // The server event is expected only after SendCertainly has returned.
            alice.CustomizeInfoOutter.SendCertainly(8, Utf8("certain"));
            serverEvents.Expect("info alice 8 certain");
            // The destined overload of SendCertainly relays to bob rather than stopping at the
            // server.
            alice.CustomizeInfoOutter.SendCertainly("bob", 9, Utf8("to bob"));
            bobEvents.Expect("info alice 9 to bob");
            alice.Close();
            bob.Close();
        }

        [Fact]
        public void CommitRequest_ClientCallServerIsAnsweredAndAnotherTypeGetsNull()
        {
            int port;
            Harness.StartServer(out port);
            RapidPassiveEngine alice = Harness.Logon(port, "alice", new ClientRecorder());

            // The server handler is a ServerRecorder, which keeps the demo handler's request
            // handling. The demo handler answers type 110 with the request text followed by its
            // fixed suffix, and it answers a type it does not handle, such as 100, with null.
            Assert.Equal("hi 已经被服务端处理了！", Encoding.UTF8.GetString(alice.CustomizeInfoOutter.CommitRequest(110, Utf8("hi"))));
            Assert.Null(alice.CustomizeInfoOutter.CommitRequest(100, Utf8("hi")));
            alice.Close();
        }

        [Fact]
        public void CommitP2PRequest_ReturnsTheFriendsAnswer()
        {
            int port;
            Harness.StartServer(out port);
            RapidPassiveEngine alice = Harness.Logon(port, "alice", new ClientRecorder());
            RapidPassiveEngine bob = Harness.Logon(port, "bob", new ClientRecorder());

            // Bob's recorder builds the reply itself as "p2p <source> <type> <text>", so alice
            // gets back exactly what bob's handler produced from her request.
            Assert.Equal("p2p alice 120 question", Encoding.UTF8.GetString(alice.CustomizeInfoOutter.CommitP2PRequest("bob", 120, Utf8("question"))));
            alice.Close();
            bob.Close();
        }

        [Fact]
        public void BroadcastInGroup_ReachesTheOnlineMembers()
        {
            int port;
            // OneGroup goes in as the group manager, the fourth parameter; the two handlers stay
            // at their defaults.
            Harness.StartServer(out port, null, null, new OneGroup());
            ClientRecorder bobEvents = new ClientRecorder();
            RapidPassiveEngine alice = Harness.Logon(port, "alice", new ClientRecorder());
            RapidPassiveEngine bob = Harness.Logon(port, "bob", bobEvents);

            // Only bob's recorder is checked; carol is in g1 but offline.
            alice.CustomizeInfoOutter.BroadcastInGroup("g1", 5, Utf8("to the group"));
            bobEvents.Expect("group alice g1 5 to the group");
            alice.Close();
            bob.Close();
        }

        [Fact]
        public void GroupmateLogonAndClose_AreToldToTheOnlineMembers()
        {
            int port;
            Harness.StartServer(out port, null, null, new OneGroup());
            ClientRecorder aliceEvents = new ClientRecorder();
            RapidPassiveEngine alice = Harness.Logon(port, "alice", aliceEvents);
            RapidPassiveEngine bob = Harness.Logon(port, "bob", new ClientRecorder());

            // Both are in g1 and alice logged on first, so bob's logon is reported to her as a
            // groupmate coming online.
            aliceEvents.Expect("groupmate online bob");
            bob.Close();
            aliceEvents.Expect("groupmate offline bob");
            alice.Close();
        }

        [Fact]
        public void ServerCalls_SendReachesTheClientAndQueryLocalClientReturnsItsAnswer()
        {
            int port;
            RapidServerEngine server = Harness.StartServer(out port);
            ClientRecorder aliceEvents = new ClientRecorder();
            RapidPassiveEngine alice = Harness.Logon(port, "alice", aliceEvents);

            // Server-initiated traffic reaches ClientRecorder.HandleInformationFromServer, which
            // records "server info <type> <text>".
            server.CustomizeInfoController.Send("alice", 3, Utf8("from server"));
            aliceEvents.Expect("server info 3 from server");
            // QueryLocalClient returns what alice's HandleQueryFromServer built, here "answer 130
            // question".
            Assert.Equal("answer 130 question", Encoding.UTF8.GetString(server.CustomizeInfoController.QueryLocalClient("alice", 130, Utf8("question"))));
            alice.Close();
        }
    }
}

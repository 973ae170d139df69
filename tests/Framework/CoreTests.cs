/*
 * Unit tests for framework pieces, driven with small fakes instead of engines. They cover a text
 * TCP reader recovering after an overflow and a UDP stream reader keeping no per-sender state.
 * They also cover MessagePipe's spy and transformer order, ProcesserFactory's choice and caching,
 * and both dispatchers. The fakes leave traces the assertions read: TagTransformer appends marks
 * to FakeMessage.Tag, and ListLogger collects exceptions. A last test checks the licence verifier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using ESBasic.Loggers;
using ESBasic.Network;
using ESFramework;
using ESFramework.Core;
using ESFramework.Engine.ContractStyle.Text;
using ESFramework.Engine.Udp;
using Factories;
using ReceiveResults;
using Readers;
using Xunit;

namespace Tests.Framework
{
    internal class FakeMessage : IMessage
    {
        /// <summary>
        /// The header carries only the message type; Tag starts as given and collects the marks
        /// transformers append.
        /// </summary>
        public FakeMessage(int type, string tag) { this.Header = new FakeHeader { MessageType = type }; this.Tag = tag; }
        public string Tag;
        public IUserAddress SourceAddress { get { return null; } }
        public IMessageHeader Header { get; private set; }
        public int GetMessageLength() { return 0; }
        /// <summary>
        /// No bytes on the wire, so the fake is only usable by code that doesn't serialize it.
        /// </summary>
        public byte[] ToStream() { return new byte[0]; }
    }

    internal class FakeHeader : IMessageHeader
    {
        public string UserID { get; set; }
        public string DestUserID { get; set; }
        public int MessageType { get; set; }
        public int MessageID { get; set; }
        public IStringEncoder StringEncoder { get { return DefaultStringEncoder.Instance; } }
        /// <summary>
        /// MemberwiseClone gives a shallow copy, which is enough since every field is a string or
        /// an int.
        /// </summary>
        public object Clone() { return this.MemberwiseClone(); }
    }

    /// <summary>
    /// Appends "&gt;name" when a message is received and "&lt;name" before one is sent, then
    /// returns the same message. The Tag therefore spells out the order the transformers ran in. It
    /// casts to FakeMessage, so it only works with the fakes.
    /// </summary>
    internal class TagTransformer : IMessageTransformer
    {
        private string name;
        public TagTransformer(string name) { this.name = name; }
        public IMessage CaptureReceivedMessage(IMessage msg) { ((FakeMessage)msg).Tag += ">" + this.name; return msg; }
        public IMessage CaptureBeforeSendMessage(IMessage msg) { ((FakeMessage)msg).Tag += "<" + this.name; return msg; }
    }

    /// <summary>
    /// Returns false for both directions; the pipe test shows false blocks the message.
    /// </summary>
    internal class RefusingSpy : IMessageSpy
    {
        public bool SpyMessageReceived(IMessage msg) { return false; }
        public bool SpyMessageToBeSent(IMessage msg) { return false; }
    }

    /// <summary>
    /// Accepts exactly one message type. Handle defaults to returning the message unchanged, and
    /// tests replace it to build a new message or to throw.
    /// </summary>
    internal class TypeProcesser : IMessageProcesser
    {
        public int Type;
        public Func<IMessage, IMessage> Handle = m => m;
        public bool CanProcess(int messageType) { return messageType == this.Type; }
        public IMessage ProcessMessage(IMessage message) { return this.Handle(message); }
    }

    internal class ListLogger : IAgileLogger
    {
        public List<Exception> Logged = new List<Exception>();
        /// <summary>
        /// Keeps every logged exception in order so a test can compare them by reference.
        /// </summary>
        public void Log(Exception ee, string location, ErrorLevel level) { this.Logged.Add(ee); }
    }

    /// <summary>
    /// Text messages run from "<" to ">"; every message reads as a header.
    /// </summary>
    internal class AngleTextHelper : ITextContractHelper
    {
        public string StartToken { get { return "<"; } }
        public string EndToken { get { return ">"; } }
        public IMessageHeader ParseMessageHeader(string msg) { return new FakeHeader(); }
        public bool IsRightFormatMessage(string msg) { return msg.StartsWith("<"); }
        public string GetStrFromStream(byte[] stream, int offset, int len) { return Encoding.UTF8.GetString(stream, offset, len); }
        public byte[] GetBytesFromStr(string ss) { return Encoding.UTF8.GetBytes(ss); }
        public TBody ParseBody<TBody>(IMessage msg) where TBody : class, new() { throw new NotSupportedException(); }
        public IMessage CreateMessage<TBody>(IMessageHeader header, TBody body) where TBody : class { throw new NotSupportedException(); }
    }

    internal class QueuedUdpClient : IUdpClient
    {
        public Queue<KeyValuePair<IPEndPoint, byte[]>> Datagrams = new Queue<KeyValuePair<IPEndPoint, byte[]>>();
        public void Send(byte[] rudeData, IPEndPoint endPoint, DatagramSendingType datagramSendingType) { }
        /// <summary>
        /// Datagrams come back in the order they were queued, with the sender's endpoint set from
        /// each pair. Dequeue throws once the queue is empty.
        /// </summary>
        public byte[] Receive(ref IPEndPoint remoteEP) { KeyValuePair<IPEndPoint, byte[]> datagram = this.Datagrams.Dequeue(); remoteEP = datagram.Key; return datagram.Value; }
        public void Close() { }
    }

    public class CoreTests
    {
        /// <summary>
        /// Polls up to 100 times at 50 ms, about 5 seconds, because ReadMessage gives null while no
        /// complete message has arrived. Returns null if nothing comes in that time.
        /// </summary>
        private static ReceiveResult ReadWhenReady(IMessageReader reader)
        {
            for (int i = 0; i < 100; i++)
            {
                ReceiveResult result = reader.ReadMessage();
                if (result != null)
                {
                    return result;
                }
                Thread.Sleep(50);
            }
            return null;
        }

        [Fact]
        public void TextTcpReader_ReadsTheNextMessageAfterOneTooLongForItsBuffer()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (TcpClient peer = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
            using (TcpClient accepted = listener.AcceptTcpClient())
            {
                // The reader's buffer is 16 bytes. The first message below is exactly 16 bytes
                // with no end token, so it fills the buffer and is reported as a size overflow.
                IMessageReader reader = ContractFactory.CreateTcpReader(ContractFormatStyle.Text, accepted.GetStream(), new AngleTextHelper(), new AgileIPEndPoint((IPEndPoint)accepted.Client.RemoteEndPoint), 16, 0);
                byte[] tooLong = Encoding.UTF8.GetBytes("<no end token...");
                peer.GetStream().Write(tooLong, 0, tooLong.Length);
                Assert.Equal(MessageInvalidType.MessageSizeOverflow, ReadWhenReady(reader).GetInvalidType());

                // After the overflow, the six bytes of "<next>" must still be read as a valid
                // message, so the overflowing bytes must not stay buffered.
                byte[] next = Encoding.UTF8.GetBytes("<next>");
                peer.GetStream().Write(next, 0, next.Length);
                ReceiveResult result = ReadWhenReady(reader);
                Assert.True(result.IsValid());
                Assert.Equal("<next>", ((TextMessage)result.GetMessage()).Content);
            }
            listener.Stop();
        }

        [Fact]
        public void UdpStreamReader_KeepsNoSessionAfterASendersDatagram()
        {
            ESPlus.Core.StreamPlusContractHelper helper = new ESPlus.Core.StreamPlusContractHelper();
            QueuedUdpClient client = new QueuedUdpClient();
            // Two datagrams arrive from different senders, on ports 5001 and 5002, each holding
            // one complete message.
            client.Datagrams.Enqueue(new KeyValuePair<IPEndPoint, byte[]>(new IPEndPoint(IPAddress.Loopback, 5001), helper.CreateMessage<object>("u1", 204, null, "_0", 1).ToStream()));
            client.Datagrams.Enqueue(new KeyValuePair<IPEndPoint, byte[]>(new IPEndPoint(IPAddress.Loopback, 5002), helper.CreateMessage<object>("u2", 204, null, "_0", 2).ToStream()));
            IMessageReader reader = ContractFactory.CreateUdpReader(ContractFormatStyle.Stream, client, helper, 1024, 0);

            Assert.Equal("u1", reader.ReadMessage().GetMessage().Header.UserID);
            Assert.Equal("u2", reader.ReadMessage().GetMessage().Header.UserID);
            // After both datagrams are read, the reader's private sessions dictionary must be
            // empty, so no per-sender state is kept.
            Assert.Empty((IDictionary)reader.GetType().GetField("sessions", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(reader));
        }

        [Fact]
        public void MessagePipe_RefusingSpyGivesNullAndRaisesMessageForbidden()
        {
            MessagePipe pipe = new MessagePipe();
            pipe.GatewayMessageSpy = new RefusingSpy();
            List<IMessage> forbidden = new List<IMessage>();
            // Collects every message the spy stops, in order.
            pipe.MessageForbidden += forbidden.Add;
            FakeMessage msg = new FakeMessage(1, "");

            Assert.Null(pipe.PipeInMessage(msg));
            Assert.Null(pipe.PipeOutMessage(msg));
            // A refusing spy blocks in both directions: each pipe call returns null and raises
            // MessageForbidden, so the same message is listed twice.
            Assert.Equal(new IMessage[] { msg, msg }, forbidden);
        }

        [Fact]
        public void MessagePipe_TransformersRunInOrderInAndInReverseOut()
        {
            MessagePipe pipe = new MessagePipe();
            ContainerStyleTransformer transformer = new ContainerStyleTransformer();
            // On the way in, a runs before b and gives ">a>b". On the way out the order reverses
            // and gives "<b<a".
            transformer.TransformerList = new List<IMessageTransformer> { new TagTransformer("a"), new TagTransformer("b") };
            pipe.MessageTransformer = transformer;

            Assert.Equal(">a>b", ((FakeMessage)pipe.PipeInMessage(new FakeMessage(1, ""))).Tag);
            Assert.Equal("<b<a", ((FakeMessage)pipe.PipeOutMessage(new FakeMessage(1, ""))).Tag);
        }

        [Fact]
        public void ProcesserFactory_GivesTheFirstThatCanProcessThenTheCachedOne()
        {
            TypeProcesser first = new TypeProcesser { Type = 5 };
            TypeProcesser second = new TypeProcesser { Type = 5 };
            // The list order is a type-4 processer, then first, then second; both of the last two
            // accept type 5.
            List<IMessageProcesser> list = new List<IMessageProcesser> { new TypeProcesser { Type = 4 }, first, second };
            ProcesserFactory factory = new ProcesserFactory(list);

            // The first processer in list order that accepts the type wins, so second is never
            // chosen.
            Assert.Same(first, factory.CreateProcesser(5));
            list.Remove(first);
            // After first is removed from the list the factory was built from, asking for type 5
            // must still give first.
            Assert.Same(first, factory.CreateProcesser(5));
            // No processer accepts type 6, so the factory returns null rather than throwing.
            Assert.Null(factory.CreateProcesser(6));
        }

        [Fact]
        public void NakeDispatcher_WithoutProcesserThrows()
        {
            NakeDispatcher dispatcher = new NakeDispatcher(new ProcesserFactory(new TypeProcesser { Type = 1 }));
            // No processer accepts type 2. Assert.Throws requires exactly Exception, not a
            // subclass.
            Assert.Throws<Exception>(() => dispatcher.DispatchMessage(new FakeMessage(2, "")));
        }

        [Fact]
        public void MessageDispatcher_PipesInDispatchesAndPipesOut()
        {
            MessagePipe pipe = new MessagePipe();
            pipe.MessageTransformer = new TagTransformer("t");
            // The processer replaces the message with a new one whose Tag is the incoming Tag plus
            // "|".
            TypeProcesser processer = new TypeProcesser { Type = 1, Handle = m => new FakeMessage(2, ((FakeMessage)m).Tag + "|") };
            MessageDispatcher dispatcher = new MessageDispatcher(new NakeDispatcher(new ProcesserFactory(processer)), pipe);

            // Traced: piping in gives ">t", the processer makes a new message ">t|", and piping
            // that out gives ">t|<t". So the pipe runs on the way in, the dispatch follows, and
            // the pipe runs again on the result.
            Assert.Equal(">t|<t", ((FakeMessage)dispatcher.DispatchMessage(new FakeMessage(1, ""))).Tag);
        }

        [Fact]
        public void MessageDispatcher_LogsAProcessersExceptionAndGivesNull()
        {
            InvalidOperationException failure = new InvalidOperationException();
            TypeProcesser processer = new TypeProcesser { Type = 1, Handle = m => { throw failure; } };
            MessageDispatcher dispatcher = new MessageDispatcher(new NakeDispatcher(new ProcesserFactory(processer)), new MessagePipe());
            ListLogger logger = new ListLogger();
            dispatcher.EsfLogger = logger;

            // A processer's exception doesn't escape: the dispatcher returns null and logs the
            // very exception instance thrown.
            Assert.Null(dispatcher.DispatchMessage(new FakeMessage(1, "")));
            Assert.Equal(new Exception[] { failure }, logger.Logged);
        }

        [Fact]
        public void Licence_FreeUserPassesAndAnotherNameThrows()
        {
            // The free user name with an empty key is accepted; any other user name with a key
            // throws exactly Exception.
            AuthorizationVerifier.SetAuthorizedUser(AuthorizationVerifier.FreeUser, "");
            Assert.Throws<Exception>(() => AuthorizationVerifier.SetAuthorizedUser("SomeoneElse", "key"));
        }
    }
}

/*
 * Tests the client's receive path. MessageAssembler must cut whole messages out of a byte buffer,
 * and the TCP engine must drop a partial message when it reconnects. ResponseWaiter must hand a
 * registered response out once. Bytes builds real wire messages with ContractSerializer, and
 * Receive copies them into the assembler's own buffer the way a socket read would, then advances
 * the buffered count. RecordingProcessor accepts every message type and queues what it gets, so
 * the network test can wait on it.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using ContractSerialization;
using MessageBuffering;
using Messaging;
using RequestTracking;
using ESFramework.SL.Application.Basic;
using Xunit;

namespace Tests.ClientEngine
{
    internal class RecordingProcessor : MessageProcessing.IMessageProcessor
    {
        /// <summary>
        /// BlockingCollection lets a test wait with a timeout for a message added from another
        /// thread.
        /// </summary>
        public BlockingCollection<NetworkMessage> Received = new BlockingCollection<NetworkMessage>();
        public bool CanAccept(int messageType) { return true; }
        public NetworkMessage Process(NetworkMessage message) { this.Received.Add(message); return null; }
    }

    public class AssemblerAndWaiterTests
    {
        private static byte[] Bytes(int messageType, string text)
        {
            return new ContractSerializer().CreateBodyMessage("u", messageType, new BroadcastContract(text)).ToBytes();
        }

        private static void Receive(MessageAssembler assembler, byte[] data, int offset, int count)
        {
            // Writes right after the bytes already buffered, so the assembler's buffer (1024 here)
            // must have room for them.
            Buffer.BlockCopy(data, offset, assembler.GetBuffer(), assembler.GetBufferedCount(), count);
            assembler.SetBufferedCount(assembler.GetBufferedCount() + count);
        }

        [Fact]
        public void TwoMessagesInOneRead()
        {
            ContractSerializer serializer = new ContractSerializer();
            MessageAssembler assembler = new MessageAssembler(1024, serializer);
            byte[] first = Bytes(102, "one");
            byte[] second = Bytes(103, "two");
            Receive(assembler, first, 0, first.Length);
            Receive(assembler, second, 0, second.Length);

            // Both messages sit in one buffer. Each TryReadMessage takes one, in order, and a
            // third call finds nothing.
            NetworkMessage a = assembler.TryReadMessage();
            NetworkMessage b = assembler.TryReadMessage();

            Assert.Equal("one", serializer.ReadBody<BroadcastContract>(a).Message);
            Assert.Equal(103, b.GetHeader().MessageType);
            Assert.Equal("two", serializer.ReadBody<BroadcastContract>(b).Message);
            Assert.Null(assembler.TryReadMessage());
        }

        [Fact]
        public void OneMessageSplitAcrossTwoReads()
        {
            ContractSerializer serializer = new ContractSerializer();
            MessageAssembler assembler = new MessageAssembler(1024, serializer);
            byte[] data = Bytes(102, "split");
            // 80 bytes are the whole 78-byte header plus 2 body bytes. The body holds at least a
            // 4-byte length prefix, so the message is still incomplete.
            Receive(assembler, data, 0, 80);
            Assert.Null(assembler.TryReadMessage());

            Receive(assembler, data, 80, data.Length - 80);
            Assert.Equal("split", serializer.ReadBody<BroadcastContract>(assembler.TryReadMessage()).Message);
            // Once the last whole message is taken, no leftover bytes stay buffered.
            Assert.Equal(0, assembler.GetBufferedCount());
        }

        [Fact]
        public void AfterAReconnect_ThePartOfAMessageFromTheDroppedConnectionIsNotReadWithTheNext()
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            TcpNetworking.TcpPassiveEngine engine = new TcpNetworking.TcpPassiveEngine();
            engine.AutoReconnect = true;
            RecordingProcessor processor = new RecordingProcessor();
            ResponseWaiter waiter = new ResponseWaiter(1);
            engine.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 1024, new MessageDispatch.ReceivedMessageDispatcher(engine, new[] { processor }, waiter), waiter);
            ContractSerializer serializer = new ContractSerializer();
            using (TcpClient dropped = listener.AcceptTcpClient())
            {
                // Only 30 bytes are written, fewer than the 78-byte header. Disposing the client
                // then drops the connection, and the engine reconnects.
                dropped.GetStream().Write(Bytes(102, "lost"), 0, 30);
            }
            // The first message on the new connection must decode as "two". If the 30 stale bytes
            // were kept, its bytes would be read after them and misaligned.
            using (TcpClient again = listener.AcceptTcpClient())
            {
                foreach (string text in new[] { "two", "three" })
                {
                    // Bytes is called twice and builds two messages with different IDs but the
                    // same length, so the second's length fits the first.
                    again.GetStream().Write(Bytes(103, text), 0, Bytes(103, text).Length);
                    NetworkMessage got;
                    // Allows up to 10 seconds per message, which also covers the reconnect.
                    Assert.True(processor.Received.TryTake(out got, TimeSpan.FromSeconds(10)), "not received: " + text);
                    Assert.Equal(text, serializer.ReadBody<BroadcastContract>(got).Message);
                }
                engine.Dispose();
            }
            listener.Stop();
        }

        [Fact]
        public void RegisteredResponseIsTakenOnce()
        {
            ResponseWaiter waiter = new ResponseWaiter(1);
            NetworkMessage response = new ContractSerializer().CreateBodyMessage("_0", 116, new ResLogonContract());
            // A response registered before any wait is returned at once, matched by type 116 and
            // its MessageID.
            waiter.Register(response);

            Assert.Same(response, waiter.WaitResponse(116, response.GetHeader().MessageID));
            // Taking the response consumes it, so asking again for the same type and ID gives
            // null.
            Assert.Null(waiter.TakeResponse(116, response.GetHeader().MessageID));
        }

        [Fact]
        public void NoResponseBeforeTheTimeoutThrows()
        {
            // Nothing is registered for type 116 and ID 1. Assert.Throws passes only if exactly
            // Exception is thrown, not a subclass.
            Assert.Throws<Exception>(() => new ResponseWaiter(1).WaitResponse(116, 1));
        }
    }
}

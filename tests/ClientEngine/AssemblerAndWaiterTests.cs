using System;
using ContractSerialization;
using MessageBuffering;
using Messaging;
using RequestTracking;
using ESFramework.SL.Application.Basic;
using Xunit;

namespace Tests.ClientEngine
{
    public class AssemblerAndWaiterTests
    {
        private static byte[] Bytes(int messageType, string text)
        {
            return new ContractSerializer().CreateBodyMessage("u", messageType, new BroadcastContract(text)).ToBytes();
        }

        private static void Receive(MessageAssembler assembler, byte[] data, int offset, int count)
        {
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
            Receive(assembler, data, 0, 80);
            Assert.Null(assembler.TryReadMessage());

            Receive(assembler, data, 80, data.Length - 80);
            Assert.Equal("split", serializer.ReadBody<BroadcastContract>(assembler.TryReadMessage()).Message);
            Assert.Equal(0, assembler.GetBufferedCount());
        }

        [Fact]
        public void RegisteredResponseIsTakenOnce()
        {
            ResponseWaiter waiter = new ResponseWaiter(1);
            NetworkMessage response = new ContractSerializer().CreateBodyMessage("_0", 116, new ResLogonContract());
            waiter.Register(response);

            Assert.Same(response, waiter.WaitResponse(116, response.GetHeader().MessageID));
            Assert.Null(waiter.TakeResponse(116, response.GetHeader().MessageID));
        }

        [Fact]
        public void NoResponseBeforeTheTimeoutThrows()
        {
            Assert.Throws<Exception>(() => new ResponseWaiter(1).WaitResponse(116, 1));
        }
    }
}

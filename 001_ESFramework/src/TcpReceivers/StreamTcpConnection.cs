/*
 * Reads one length-prefixed message from a TCP stream per call: first a header of fixed length,
 * then a body whose length the header gives. The two are wrapped in a StreamMessage tagged with
 * the sender's address and the server ID.
 */
using System.Net.Sockets;
using ESBasic.Network;
using ESFramework.Core;
using ESFramework.Engine.ContractStyle.Stream;

namespace TcpReceivers
{
	internal class StreamTcpConnection : Readers.IMessageReader
	{
		public StreamTcpConnection(NetworkStream stream, IStreamContractHelper helper, AgileIPEndPoint remote, int _maxMessageSize, int appServerID)
		{
			this.stream = stream;
			this.contractHelper = helper;
			this.userAddress = new UserAddress(remote.IPEndPoint, appServerID);
			this.maxMessageSize = _maxMessageSize;
		}

		public ReceiveResults.ReceiveResult ReadMessage()
		{
			byte[] buffer = NetHelper.ReceiveData(this.stream, this.contractHelper.MessageHeaderLength);
			IStreamMessageHeader streamMessageHeader = this.contractHelper.ParseMessageHeader(buffer, 0);
			// The limit covers header plus body, and it is checked before the body is read; e.g. a
			// 16-byte header with a 1010-byte body gives 1026, over the default 1024.
			if (streamMessageHeader.MessageBodyLength + this.contractHelper.MessageHeaderLength > this.maxMessageSize)
			{
				return new ReceiveResults.ReceiveResult(this.userAddress, MessageInvalidType.MessageSizeOverflow);
			}
			byte[] body = null;
			// A body length of zero leaves body null, so the message carries only its header.
			if (streamMessageHeader.MessageBodyLength > 0)
			{
				body = NetHelper.ReceiveData(this.stream, streamMessageHeader.MessageBodyLength);
			}
			IMessage msg = new StreamMessage(streamMessageHeader, body, 0, this.userAddress);
			return new ReceiveResults.ReceiveResult(this.userAddress, msg);
		}

		private NetworkStream stream;

		private IStreamContractHelper contractHelper;

		private UserAddress userAddress;

		private int maxMessageSize = 1024;
	}
}

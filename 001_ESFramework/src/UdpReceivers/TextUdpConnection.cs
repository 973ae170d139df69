/*
 * Reads one datagram per call and decodes it to a string. When the contract helper accepts the
 * format, it parses a header and wraps both in a TextMessage tagged with the sender and the server
 * ID.
 */
using System.Net;
using ESBasic.Network;
using ESFramework.Core;
using ESFramework.Engine.ContractStyle.Text;
using ESFramework.Engine.Udp;

namespace UdpReceivers
{
	internal class TextUdpConnection : Readers.IMessageReader
	{
		public TextUdpConnection(IUdpClient client, ITextContractHelper helper, int _maxMessageSize, int appServerID)
		{
			this.udpClient = client;
			this.contractHelper = helper;
			this.maxMessageSize = _maxMessageSize;
			this.appServerID = appServerID;
		}

		public ReceiveResults.ReceiveResult ReadMessage()
		{
			IPEndPoint remote = null;
			// Receive fills remote; a null datagram makes the method return null rather than a
			// result.
			byte[] data = this.udpClient.Receive(ref remote);
			if (data == null)
			{
				return null;
			}
			UserAddress userAddress = new UserAddress(remote, this.appServerID);
			// Size is checked on the raw bytes before decoding, e.g. a 1025-byte datagram against
			// the default 1024 gives an overflow result.
			if (data.Length > this.maxMessageSize)
			{
				return new ReceiveResults.ReceiveResult(userAddress, MessageInvalidType.MessageSizeOverflow);
			}
			string str = this.contractHelper.GetStrFromStream(data, 0, data.Length);
			// A bad format still yields a result carrying the sender's address, marked
			// InvalidToken.
			if (!this.contractHelper.IsRightFormatMessage(str))
			{
				return new ReceiveResults.ReceiveResult(userAddress, MessageInvalidType.InvalidToken);
			}
			IMessageHeader header = this.contractHelper.ParseMessageHeader(str);
			TextMessage msg = new TextMessage(header, str, userAddress);
			return new ReceiveResults.ReceiveResult(userAddress, msg);
		}

		private IUdpClient udpClient;

		private ITextContractHelper contractHelper;

		private int maxMessageSize = 1024;

		private int appServerID = 0;
	}
}

/*
 * Extends a connection buffer with a header-sized byte array allocated once at construction;
 * GetHeaderBuffer returns that same array on each call, so header reads reuse it.
 */
using System.Net.Sockets;
using ESFramework.Core;

namespace HeaderSessions
{
	internal sealed class StreamConnectionKey : Sessions.MessageBufferBase
	{
		public StreamConnectionKey(NetworkStream stream, IUserAddress address, int headerLength) : base(stream, address)
		{
			this.headerBuffer = new byte[headerLength];
		}

		public byte[] GetHeaderBuffer()
		{
			return this.headerBuffer;
		}

		private byte[] headerBuffer;
	}
}

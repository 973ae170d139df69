/*
 * Base for per-connection state: keeps the network stream and peer address given at construction,
 * the creation time, a disposed flag and a counter.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using ESFramework.Core;

namespace Sessions
{
	internal abstract class MessageBufferBase : IConnectionInfo
	{
		public MessageBufferBase(NetworkStream stream, IUserAddress addr)
		{
			this.netStream = stream;
			this.userAddress = addr;
		}

		public bool FirstMessageReceived
		{
			get
			{
				// True once the counter has been incremented at least once; in this class only
				// Disconnect increments it.
				return this.receivedCount > 0L;
			}
		}

		public void Disconnect()
		{
			// Interlocked keeps increments from concurrent threads from being lost.
			Interlocked.Increment(ref this.receivedCount);
		}

		public DateTime CreateTime
		{
			get
			{
				return this.createTime;
			}
		}

		public bool NetStreamDisposed
		{
			get
			{
				return this.netStreamDisposed;
			}
			set
			{
				this.netStreamDisposed = value;
			}
		}

		public NetworkStream NetStream
		{
			get
			{
				return this.netStream;
			}
		}

		public IUserAddress UserAddress
		{
			get
			{
				return this.userAddress;
			}
		}

		private IUserAddress userAddress;

		private long receivedCount = 0L;

		/// <summary>
		/// Captured in local time when the object is constructed.
		/// </summary>
		private DateTime createTime = DateTime.Now;

		private bool netStreamDisposed = false;

		private NetworkStream netStream = null;
	}
}

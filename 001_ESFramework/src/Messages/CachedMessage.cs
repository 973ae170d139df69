/*
 * Holds a message together with a string key and a timestamp, each readable and replaceable
 * through get and set methods; nothing here checks the time or compares keys.
 */
using System;
using ESFramework.Core;

namespace Messages
{
	internal class CachedMessage
	{
		public CachedMessage(string key, IMessage message, DateTime time)
		{
			this.key = key;
			this.message = message;
			this.time = time;
		}

		public IMessage GetMessage()
		{
			return this.message;
		}

		public void SetMessage(IMessage message)
		{
			this.message = message;
		}

		public DateTime GetTime()
		{
			return this.time;
		}

		public void SetTime(DateTime time)
		{
			this.time = time;
		}

		public string GetKey()
		{
			return this.key;
		}

		public void SetKey(string key)
		{
			this.key = key;
		}

		private IMessage message;

		private DateTime time;

		private string key;
	}
}

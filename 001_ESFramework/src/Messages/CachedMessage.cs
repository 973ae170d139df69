using System;
using ESFramework.Core;

namespace Messages
{
	internal class CachedMessage
	{
		public CachedMessage(string _key, IMessage res, DateTime time)
		{
			this.key = _key;
			this.message = res;
			this.time = time;
		}

		public IMessage GetMessage()
		{
			return this.message;
		}

		public void SetMessage(IMessage ar)
		{
			this.message = ar;
		}

		public DateTime GetTime()
		{
			return this.time;
		}

		public void SetTime(DateTime ar)
		{
			this.time = ar;
		}

		public string GetKey()
		{
			return this.key;
		}

		public void SetKey(string ar)
		{
			this.key = ar;
		}

		private IMessage message;

		private DateTime time;

		private string key;
	}
}

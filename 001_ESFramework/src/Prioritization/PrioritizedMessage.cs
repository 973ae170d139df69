/*
 * Pairs a message with an integer priority level so it can be handled as an IPriorityObject.
 */
using ESBasic.ObjectManagement.Managers;
using ESFramework.Core;

namespace Prioritization
{
	internal class PrioritizedMessage : IPriorityObject
	{
		/// <summary>
		/// Leaves the message null and the level at 0 until they are set.
		/// </summary>
		public PrioritizedMessage()
		{
		}

		public PrioritizedMessage(IMessage _message, int _priorityLevel)
		{
			this.message = _message;
			this.priorityLevel = _priorityLevel;
		}

		public IMessage GetMessage()
		{
			return this.message;
		}

		public void SetMessage(IMessage message)
		{
			this.message = message;
		}

		public int PriorityLevel
		{
			get
			{
				return this.priorityLevel;
			}
			set
			{
				this.priorityLevel = value;
			}
		}

		private IMessage message;

		private int priorityLevel = 0;
	}
}


/*
 * Reports zero on every call without tracking any connections.
 */
namespace Monitoring
{
	internal class ConnectionCounter : IConnectionCounter
	{
		public int GetConnectionCount()
		{
			return 0;
		}
	}
}

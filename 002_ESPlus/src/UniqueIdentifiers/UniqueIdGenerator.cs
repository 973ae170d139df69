/*
 * Builds unique strings within a process by appending an atomically incremented counter to a
 * prefix, so the first call returns the prefix followed by "_1".
 */
namespace UniqueIdentifiers
{
    internal static class UniqueIdGenerator
    {
        static int counter = 0;
        public static string CreateUniqueId(string str)
        {
            int id = System.Threading.Interlocked.Increment(ref counter);
            return str + "_" + id.ToString();
        }
    }
}

/*
 * An empty sealed class with no members or behavior of its own.
 */
namespace ESFramework.Core
{
    public sealed class NullBodyContract
    {
    }
}

/*
 * Turns a message type number into the label shown for a service; the default just prints the
 * number, so key 1005 shows as "1005".
 */
namespace ESPlus.Core
{
    /// <summary>
    /// 由消息类型得到服务的名称（UserDisplayer的服务一栏）
    /// </summary>
    public interface IServiceTypeNameMatcher
    {
        string GetServiceName(int serviceKey);
    }

    /// <summary>
    /// 以消息类型的数字作为服务名称
    /// </summary>
    public class DefaultServiceTypeNameMatcher : IServiceTypeNameMatcher
    {
        public string GetServiceName(int serviceKey)
        {
            return serviceKey.ToString();
        }
    }
}

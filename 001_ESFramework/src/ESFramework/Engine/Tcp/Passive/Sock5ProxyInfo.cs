namespace ESFramework.Engine.Tcp.Passive
{
    /// <summary>
    /// The Sock5 proxy that a passive TCP engine goes through.
    /// </summary>
    public class Sock5ProxyInfo
    {
    }
}

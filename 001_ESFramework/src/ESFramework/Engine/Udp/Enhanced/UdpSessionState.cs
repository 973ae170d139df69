namespace ESFramework.Engine.Udp.Enhanced
{
    /// <summary>
    /// The state of one enhanced UDP session.
    /// </summary>
    public class UdpSessionState
    {
    }
}

/*
 * Reply body carrying a client's IP as text and its port. The parameterless constructor leaves IP
 * empty and Port 0.
 */
namespace ESPlus.Application.Basic
{
    /// <summary>
    /// 回复用户的IP与端口。
    /// </summary>
    public class UserIpeResContract
    {
        public UserIpeResContract()
        {
        }

        public UserIpeResContract(string ip, int port)
        {
            this.IP = ip;
            this.Port = port;
        }

        public string IP { get; set; } = "";
        public int Port { get; set; }
    }
}

namespace ESFramework.SL.Application.Basic
{
    /// <summary>
    /// Carries an IP address and port pair.
    /// </summary>
    public class UserIpeResContract
    {
        /// <summary>
        /// The IP starts as an empty string and the port as 0 until they are set.
        /// </summary>
        private string ip = "";
        private int port = 0;
        /// <summary>
        /// Default constructor.
        /// </summary>
        public UserIpeResContract()
        {
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public UserIpeResContract(string theIP, int thePort)
        {
            ip = theIP;
            port = thePort;
        }
        /// <summary>
        /// IP of the endpoint.
        /// </summary>
        public string IP
        {
            get
            {
                return ip;
            }
            set
            {
                ip = value;
            }
        }
        /// <summary>
        /// Port of the endpoint.
        /// </summary>
        public int Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }
    }
}

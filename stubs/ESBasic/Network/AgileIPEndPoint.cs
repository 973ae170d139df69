// Stand-in for the support library ESBasic: an IP end point.
using System.Net;

namespace ESBasic.Network
{
    public class AgileIPEndPoint
    {
        public AgileIPEndPoint(IPEndPoint ipe)
        {
            this.IPEndPoint = ipe;
        }

        public IPEndPoint IPEndPoint { get; private set; }
    }
}

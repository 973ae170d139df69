// Stand-in for the support library ESBasic: network helpers. Nothing outside this machine is reached.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace ESBasic.Network
{
    public static class NetHelper
    {
        public static IPAddress GetFirstLocalIp()
        {
            IList<string> list = GetLocalIpList();
            return list.Count > 0 ? IPAddress.Parse(list[0]) : IPAddress.Loopback;
        }

        public static IList<string> GetLocalIpList()
        {
            List<string> list = new List<string>();
            foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    list.Add(address.ToString());
                }
            }
            return list;
        }

        /// <summary>
        /// The library would ask a public service; this stand-in reaches nothing outside this machine.
        /// </summary>
        public static string GetLocalPublicIp()
        {
            return null;
        }

        /// <summary>
        /// Reads exactly count bytes; throws when the peer has closed before they came.
        /// </summary>
        public static byte[] ReceiveData(NetworkStream stream, int count)
        {
            byte[] buff = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(buff, offset, count - offset);
                if (read <= 0)
                {
                    throw new IOException("The connection was closed by the peer.");
                }
                offset += read;
            }
            return buff;
        }
    }
}

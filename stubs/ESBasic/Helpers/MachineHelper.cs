// Stand-in for the support library ESBasic: facts about this machine.
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace ESBasic.Helpers
{
    public static class MachineHelper
    {
        public static IList<string> GetMacAddress()
        {
            List<string> list = new List<string>();
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                string mac = item.GetPhysicalAddress().ToString();
                if (mac.Length > 0)
                {
                    list.Add(mac);
                }
            }
            return list;
        }
    }
}

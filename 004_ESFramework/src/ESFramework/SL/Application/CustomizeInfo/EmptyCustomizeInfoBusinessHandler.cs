/*
 * Implements the custom-information handler with methods that discard every incoming information,
 * broadcast and query; the two methods that must answer return null instead of a byte payload.
 */
namespace ESFramework.SL.Application.CustomizeInfo
{
    public class EmptyCustomizeInfoBusinessHandler : ICustomizeInfoBusinessHandler
    {
        public void HandleInformation(string sourceUserID, int informationType, byte[] info)
        {
        }

        public void HandleInformationFromServer(int informationType, byte[] info)
        {
        }

        public void HandleBroadcast(string sourceUserID, string groupID, int informationType, byte[] info)
        {
        }

        public void HandleBroadcastFromServer(string groupID, int informationType, byte[] info)
        {
        }

        public byte[] HandleP2PRequest(string sourceUserID, int requestInfoType, byte[] requestInfo)
        {
            // Returns null rather than an empty array, so callers see no payload at all.
            return null;
        }

        public byte[] HandleQueryFromServer(int informationType, byte[] info)
        {
            return null;
        }
    }
}

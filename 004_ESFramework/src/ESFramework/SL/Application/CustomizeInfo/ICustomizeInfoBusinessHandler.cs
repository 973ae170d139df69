/*
 * Receives custom information as an integer type plus a byte payload, from a user, from the server
 * or as a group broadcast; the server-query and P2P-request handlers return a byte reply.
 */
namespace ESFramework.SL.Application.CustomizeInfo
{
    public interface ICustomizeInfoBusinessHandler
    {
        void HandleInformation(string sourceUserID, int informationType, byte[] info);
        void HandleInformationFromServer(int informationType, byte[] info);
        byte[] HandleQueryFromServer(int informationType, byte[] info);
        void HandleBroadcast(string broadcasterID, string groupID, int informationType, byte[] info);
        void HandleBroadcastFromServer(string groupID, int informationType, byte[] info);
        byte[] HandleP2PRequest(string sourceUserID, int requestInfoType, byte[] requestInfo);
    }
}

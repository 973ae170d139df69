/*
 * Sends custom information as an integer type plus bytes, either to the server or to a named user,
 * in plain and Certainly variants, with request methods that return a byte reply and a broadcast
 * to one group.
 */
using ESFramework.SL.Core;

namespace ESFramework.SL.Application.CustomizeInfo
{
    public interface ICustomizeInfoOutter
    {
        void Send(int informationType, byte[] info);
        void SendCertainly(int informationType, byte[] info);
        byte[] CommitRequest(int requestInfoType, byte[] requestInfo);
        byte[] CommitP2PRequest(string targetUserID, int requestInfoType, byte[] requestInfo);
        void Send(string targetUserID, int informationType, byte[] info);
        void SendCertainly(string targetUserID, int informationType, byte[] info);
        void BroadcastInGroup(string groupID, int informationType, byte[] info);
    }
}

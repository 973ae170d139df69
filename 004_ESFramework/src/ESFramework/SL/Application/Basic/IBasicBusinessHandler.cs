/*
 * Callbacks for friends and groupmates connecting or going offline, for this session being ended
 * in several ways, and for broadcasts from another user or from the server.
 */
namespace ESFramework.SL.Application.Basic
{
    public interface IBasicBusinessHandler
    {
        void OnFriendConnected(string friendID);
        void OnFriendOffline(string friendID);
        void OnGroupmateConnected(string memberID);
        void OnGroupmateOffline(string memberID);
        void OnBeingPushedOut();
        void OnTimeoutOffline();
        void OnHaveLogonNotify();
        void OnBeingKickedOut();
        void HandleBroadcast(string broadcasterID, string msg);
        void HandleBroadcastFromServer(string msg);
    }
}

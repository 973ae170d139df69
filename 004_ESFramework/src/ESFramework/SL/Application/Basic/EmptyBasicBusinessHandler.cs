/*
 * Implements the basic business handler with methods that ignore every friend, group member, logon
 * state and broadcast event, so it can be passed to the engine when an application has nothing to
 * react to.
 */
namespace ESFramework.SL.Application.Basic
{
    public class EmptyBasicBusinessHandler : IBasicBusinessHandler
    {
        public void OnFriendConnected(string friendID)
        {
        }

        public void OnFriendOffline(string friendID)
        {
        }

        public void OnBeingPushedOut()
        {
        }

        public void OnTimeoutOffline()
        {
        }

        public void OnHaveLogonNotify()
        {
        }

        public void OnBeingKickedOut()
        {
        }

        public void HandleBroadcast(string broadcasterID, string msg)
        {
        }

        public void HandleBroadcastFromServer(string msg)
        {
        }

        public void OnGroupmateConnected(string memberID)
        {
        }

        public void OnGroupmateOffline(string memberID)
        {
        }
    }
}

/*
 * Client-side calls of the basic service: logon and logout, lookups of its own endpoint and of
 * online users, friends and groupmates, and kick-out, broadcast and heartbeat sending.
 */
using System.Collections.Generic;
using System.Net;
using ESFramework.SL.Core;
namespace ESFramework.SL.Application.Basic {
 public interface IBasicOutter {

 bool Initialized { get; }

 LogonResult Logon (string systemToken, string password);
 void Logout ();

 IPEndPoint GetMyIPE ();

 List<string> GetAllOnlineUsers ();
 List<string> GetAllOnlineFriends ();
 List<string> GetFriends ();
 List<string> GetAllOnlineGroupmates ();


bool IsUserOnline (string userID);
 void KickOut (string targetUserID);
 void Broadcast (string msg);

 void SendHeartBeatMessage ();
 }
}

/*
 * Sends basic requests from the client. Each method builds a message with the current user ID and
 * a message type taken from BasicMessageTypeRoom, using the contract helper, and hands it to the
 * transceiver. Query methods call CommitRequest with a response type and parse the reply body into
 * a contract. Execute methods send without reading any reply. BasicMessageTypeRoom,
 * PlusContractHelper and MessageTransceiver must all be set before any call. Until Initialize
 * runs, requests carry an empty user ID.
 */
using System.Net;
using ESFramework.Core;
using ESFramework.Passive;
using ESPlus.Core;
using ESPlus.Core.Passive;


namespace ESPlus.Application.Basic.Passive
{
	/// <summary>
	/// 处理基本消息的输出器
	/// </summary>
	public class BasicOutter: IBasicOutter
	{
		#region Constructors
		public BasicOutter()
		{
		}

		#endregion

		#region Intializable members

		/// <summary>
		/// HeartBeater reads this flag and skips each heartbeat until Initialize has run.
		/// </summary>
		private bool initialized = false;						
		public bool Initialized
		{
			get
			{
				return this.initialized;
			}
		}

		/// <summary>
		/// Stamped on every outgoing message as the sender, so it must be set through Initialize
		/// before requests are meaningful.
		/// </summary>
		private string currentUserID = "";
		/// <summary>
		/// 由于该类库不管理用户的密码，所以用户需要自己手工给该类库设置当前用户标识。而当前用户的密码可以在设置用户标识前后设置。当前用户标识只在首次设置后才会发生作用。
		/// </summary>
		/// <param name="_currentUserID"></param>
		public void Initialize(string _currentUserID)
		{
			this.currentUserID = _currentUserID;
			this.initialized = true;
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Supplies the message type for every request and is read on each call, so a null room
		/// fails at the first request.
		/// </summary>
		private BasicMessageTypeRoom basicMessageTypeRoom = null;
		public BasicMessageTypeRoom BasicMessageTypeRoom
		{
			get
			{
				return basicMessageTypeRoom;
			}
			set
			{
				basicMessageTypeRoom = value;
			}
		}

		private IPlusContractHelper plusContractHelper = null;
		public IPlusContractHelper PlusContractHelper
		{
			set
			{
				this.plusContractHelper = value ;
			}
		}



		private IMessageTransceiver transceiver = null;
		public IMessageTransceiver MessageTransceiver
		{
			set
			{
				this.transceiver = value ;
			}
		}
		#endregion

		#region Query Methods

		public IPEndPoint GetMyIPE()
		{			
			IMessage reqMsg = plusContractHelper.CreateMessage(currentUserID , this.basicMessageTypeRoom.GetMyIPE ) ;
			// This CommitRequest overload takes an expected response type and returns the reply.
			// Here the expected type is the same as the request type.
			IMessage resMsg = transceiver.CommitRequest(reqMsg , DataPriority.Normal , this.basicMessageTypeRoom.GetMyIPE );
			
			UserIpeResContract contract = plusContractHelper.ParseBody<UserIpeResContract>(resMsg) ;
			// IPAddress.Parse throws if the IP text in the reply is not a valid address.
			return new IPEndPoint(IPAddress.Parse(contract.IP) , contract.Port );
		}

		public System.Collections.Generic.List<string> GetAllOnlineUsers()
		{
			IMessage reqMsg = plusContractHelper.CreateMessage(currentUserID , this.basicMessageTypeRoom.GetAllOnlineUsers ) ;
			IMessage resMsg = transceiver.CommitRequest(reqMsg , DataPriority.Normal , this.basicMessageTypeRoom.GetAllOnlineUsers );
			
			ResUsersContract contract = plusContractHelper.ParseBody<ResUsersContract>(resMsg) ;
			
			return contract.UserList;
		}

		public System.Collections.Generic.List<string> GetAllOnlineFriends()
		{
			return this.GetFriends(true) ;
		}

		public System.Collections.Generic.List<string> GetFriends()
		{
			return this.GetFriends(false) ;
		}

		/// <summary>
		/// Shared by GetAllOnlineFriends (true) and GetFriends (false). The flag travels in a
		/// ReqFriendsContract body rather than in the message type.
		/// </summary>
		private System.Collections.Generic.List<string> GetFriends(bool justOnline)
		{
			ReqFriendsContract contract = new ReqFriendsContract(justOnline) ;
			IMessage reqMsg = plusContractHelper.CreateMessage(currentUserID , this.basicMessageTypeRoom.GetFriends , contract ) ;
			IMessage resMsg = transceiver.CommitRequest(reqMsg , DataPriority.Normal ,this.basicMessageTypeRoom.GetFriends );
			
			ResUsersContract resContract = plusContractHelper.ParseBody<ResUsersContract>(resMsg) ;			
			return resContract.UserList;
		}

		public System.Collections.Generic.List<string> GetAllOnlineGroupmates()
		{
			IMessage reqMsg = plusContractHelper.CreateMessage(currentUserID , this.basicMessageTypeRoom.GetAllOnlineGroupmates ) ;
			IMessage resMsg = transceiver.CommitRequest(reqMsg , DataPriority.Normal , this.basicMessageTypeRoom.GetAllOnlineGroupmates );
			
			ResUsersContract contract = plusContractHelper.ParseBody<ResUsersContract>(resMsg) ;
			
			return contract.UserList;
		}

		public bool IsUserOnline(string userID)
		{
			QueryOnlineContract contract = new QueryOnlineContract(userID) ;
			IMessage reqMsg = plusContractHelper.CreateMessage<QueryOnlineContract>(currentUserID , this.basicMessageTypeRoom.QueryOnline , contract ) ;
			IMessage resMsg = transceiver.CommitRequest(reqMsg , DataPriority.Normal ,this.basicMessageTypeRoom.QueryOnline );
			
			ResOnlineContract resContract = plusContractHelper.ParseBody<ResOnlineContract>(resMsg) ;
			return resContract.Online ;
		}

		public LogonResult Logon(string systemToken , string password)
		{
			// The contract constructor takes the password first and then the token, which is the
			// reverse of this method's parameter order.
			ReqLogonContract contract = new ReqLogonContract(password , systemToken) ;
			IMessage reqMsg = plusContractHelper.CreateMessage(currentUserID , this.basicMessageTypeRoom.Logon , contract ) ;
			IMessage resMsg = transceiver.CommitRequest(reqMsg , DataPriority.Normal , this.basicMessageTypeRoom.Logon  );
			
			ResLogonContract resContract = plusContractHelper.ParseBody<ResLogonContract>(resMsg) ;
			return resContract.LogonResult;
		}
		#endregion

		#region Execute Methods

		public void Logout()
		{
			IMessage reqMsg = plusContractHelper.CreateMessage(currentUserID , this.basicMessageTypeRoom.Logout ) ;
			// Uses the overload without a response type, so no reply is parsed and logout reports
			// nothing back.
			transceiver.CommitRequest(reqMsg , DataPriority.Normal  );
		}

		public void SendHeartBeatMessage()
		{
			// Sends a null body under the HeartBeat type. It passes a decoded string constant and
			// 0 as the helper's extra arguments and awaits no reply.
			IMessage reqMessage = plusContractHelper.CreateMessage<NullBodyContract>(currentUserID , this.basicMessageTypeRoom.HeartBeat , null , EncodedStringLookup.DecodeBase64Unicode("XwAwAA==") , 0);
			transceiver.CommitRequest(reqMessage , DataPriority.Normal  );
		}

		public void KickOut(string targetUserID)
		{
			// The same decoded string constant as the heartbeat is passed to the helper. The
			// target ID goes in the body, not the header.
			IMessage reqMessage = plusContractHelper.CreateMessage<KickOutContract>(currentUserID , this.basicMessageTypeRoom.KickOut , new KickOutContract(targetUserID) , EncodedStringLookup.DecodeBase64Unicode("XwAwAA==")) ;
			transceiver.CommitRequest(reqMessage , DataPriority.Normal  );
		}

		public void Broadcast(string msg)
		{
			
			// The broadcast text is wrapped in a BroadcastContract. Receivers route it through
			// BasicPassiveProcesser by the sender ID in the header.
			IMessage reqMessage = plusContractHelper.CreateMessage<BroadcastContract>(currentUserID , this.basicMessageTypeRoom.Broadcast , new BroadcastContract(msg) , EncodedStringLookup.DecodeBase64Unicode("XwAwAA==")) ;
			transceiver.CommitRequest(reqMessage , DataPriority.Normal  );
		}
		#endregion
	}//end
}

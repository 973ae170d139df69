/*
 * Handles server-pushed basic messages on the client. CanProcess accepts any type in the room, and
 * ProcessMessage dispatches on the header's message type. The four notification types (pushed out,
 * timeout, already logged on, kicked out) first stop the passive engine and then raise the
 * matching handler callback. Friend and group-member notices parse a contract and use its flag to
 * pick the connected or offline callback. Broadcasts are routed by whether the sender is the
 * server user. Every path returns null, so no reply message is produced.
 */
using System;
using ESFramework;
using ESFramework.Core;
using ESFramework.Passive;
using ESPlus.Core;
using ESPlus.Core.Passive;

namespace ESPlus.Application.Basic.Passive
{
	/// <summary>
	/// 被动接收系统基础消息的处理器。
	/// </summary>
	public class BasicPassiveProcesser: IMessageProcesser
	{
		#region Constructors
		public BasicPassiveProcesser()
		{
			
		}
		#endregion

		#region Public Properties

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
        
		private IBasicBusinessHandler basicBusinessHandler = null;
		public IBasicBusinessHandler BasicBusinessHandler
		{
			set
			{
				this.basicBusinessHandler = value ;
			}
		}

		private IPlusContractHelper plusContractHelper = null;
		public IPlusContractHelper PlusContractHelper
		{
			set
			{
				this.plusContractHelper = value  ;
			}
		}


		private IPassiveEngine passiveEngine;
		public IPassiveEngine PassiveEngine
		{
			set
			{
				this.passiveEngine = value;
			}
		}
		#endregion
		
		#region Process Methods
		public bool CanProcess( int messageType )
		{
			// Claims every type the room contains, not only those ProcessMessage has a branch for.
			return this.basicMessageTypeRoom.Contains( messageType ) ;
		}

		/// <summary>
		/// 停止帧听。
		/// </summary>
		private void StopListen()
		{
			// Chooses Dispose when the engine handles messages asynchronously and DisposeAsyn
			// otherwise. Either way, the engine stops listening.
			if (this.passiveEngine.HandleMessageAsynchronismly)
			{
                this.passiveEngine.Dispose();
			}
			else
			{
                this.passiveEngine.DisposeAsyn();
			}
		}
	
		public IMessage ProcessMessage( IMessage reqMsg )
		{
            if (reqMsg.Header.MessageType == basicMessageTypeRoom.BeingPushedOutNotify)
			{
				// The engine is stopped before the handler is told, so the callback runs after
				// listening has been shut down.
				this.StopListen() ;
				this.basicBusinessHandler.OnBeingPushedOut();
				return null ;
			}

            if (reqMsg.Header.MessageType == basicMessageTypeRoom.TimeoutNotify)
			{
				this.StopListen() ;
				this.basicBusinessHandler.OnTimeoutOffline();
				return null ;
			}

            if (reqMsg.Header.MessageType == basicMessageTypeRoom.HaveLogonNotify)
			{
				this.StopListen() ;
				this.basicBusinessHandler.OnHaveLogonNotify();
				return null ;
			}

            if (reqMsg.Header.MessageType == basicMessageTypeRoom.BeingKickedOutNotify)
			{
				this.StopListen() ;
				this.basicBusinessHandler.OnBeingKickedOut();
				return null ;
			}

            if (reqMsg.Header.MessageType == basicMessageTypeRoom.FriendNotify)
			{
				// Connected picks which callback receives the friend ID. A contract missing the
				// flag keeps its default of true.
				FriendNotifyContract contract = this.plusContractHelper.ParseBody<FriendNotifyContract>(reqMsg);
				if (contract.Connected)
				{
					this.basicBusinessHandler.OnFriendConnected(contract.FriendUserID) ;
				}
				else
				{
					this.basicBusinessHandler.OnFriendOffline(contract.FriendUserID) ;
				}
				return null ;
			}
            if (reqMsg.Header.MessageType == basicMessageTypeRoom.GroupMemberNotify)
			{
				GroupMemberNotifyContract contract = this.plusContractHelper.ParseBody<GroupMemberNotifyContract>(reqMsg);
				if (contract.Connected)
				{
					this.basicBusinessHandler.OnGroupmateConnected(contract.MemberID) ;
                }
				else
				{
					this.basicBusinessHandler.OnGroupmateOffline(contract.MemberID) ;
				}
				return null ;
			}

            if (reqMsg.Header.MessageType == basicMessageTypeRoom.Broadcast)
			{
				BroadcastContract contract = this.plusContractHelper.ParseBody<BroadcastContract>(reqMsg);
				// A sender that is the server user gets the server-specific callback without an
				// ID. Any other sender's ID is passed along with the text.
				if (ESFramework.NetServer.IsServerUser(reqMsg.Header.UserID))
				{
					this.basicBusinessHandler.HandleBroadcastFromServer(contract.Message) ;
				}
				else
				{
					this.basicBusinessHandler.HandleBroadcast(reqMsg.Header.UserID , contract.Message);
				}
				return null;
			}
			// Types that the room contains but no branch matches are accepted by CanProcess and
			// ignored here.
			return null ;
		}

		#endregion
	}
}

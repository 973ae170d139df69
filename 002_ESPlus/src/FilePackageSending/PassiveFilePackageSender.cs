/*
 * Sends file packages from a client. Each package is wrapped in a FilePackageContract, the
 * contract helper turns it into a message from the current user to the destination user, and the
 * message transceiver commits it as a request at the priority the caller gives.
 */
using ESPlus.FileTransceiver;
using ESFramework.Server;
using ESPlus.Core;
using ESFramework.Passive;

namespace FilePackageSending
{
    internal class PassiveFilePackageSender : FilePackageRouting.IFilePackageSender
    {
        /// <summary>
        /// The sender's user ID and the message type are fixed here and are used for every package
        /// this instance sends.
        /// </summary>
        public PassiveFilePackageSender(string curUserID, int _filePackageMessageType, IMessageTransceiver _messageTransceiver, IPlusContractHelper helper)
        {
            this.curUserID = curUserID;
            this.filePackageMessageType = _filePackageMessageType;
            this.messageTransceiver = _messageTransceiver;
            this.helper = helper;
        }

        private string curUserID;
        private IPlusContractHelper helper;
        private int filePackageMessageType;
        private IMessageTransceiver messageTransceiver = null;
        #region IFilePackageSender 成员
        /// <summary>
        /// send file package to a user
        /// </summary>
        public void SendPackage(string destUserID, FilePackage package, DataPriority sendPriority)
        {
            FilePackageContract contract = new FilePackageContract(package);
            ESFramework.Core.IMessage message = this.helper.CreateMessage<FilePackageContract>(this.curUserID, this.filePackageMessageType, contract, destUserID);
            // The priority chosen by the file sender reaches the transceiver unchanged.
            this.messageTransceiver.CommitRequest(message, sendPriority);
        }

        #endregion
    }
}

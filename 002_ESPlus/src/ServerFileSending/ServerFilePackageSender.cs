/*
 * Sends file packages from the server. Each package is wrapped in a FilePackageContract, the
 * contract helper turns it into a message addressed to the destination user, and the regular
 * sender delivers it to a one-element recipient list.
 */
using ESPlus.FileTransceiver;
using ESFramework.Server;
using ESPlus.Core;
using ESFramework.Passive;

namespace ServerFileSending
{
    internal class ServerFilePackageSender : FilePackageRouting.IFilePackageSender
    {
        /// <summary>
        /// The sender ID and the message type given here are stamped on every message this instance
        /// builds.
        /// </summary>
        public ServerFilePackageSender(string curUserID, int _filePackageMessageType, IRegularSender _regularSender, IPlusContractHelper helper)
        {
            this.curUserID = curUserID;
            this.filePackageMessageType = _filePackageMessageType;
            this.regularSender = _regularSender;
            this.helper = helper;
        }

        private string curUserID;
        private IPlusContractHelper helper;
        private int filePackageMessageType;
        private IRegularSender regularSender = null;
        #region IFilePackageSender 成员
        /// <summary>
        /// send file package to a user
        /// </summary>
        public void SendPackage(string destUserID, FilePackage package, DataPriority sendPriority)
        {
            FilePackageContract contract = new FilePackageContract(package);
            ESFramework.Core.IMessage message = this.helper.CreateMessage<FilePackageContract>(this.curUserID, this.filePackageMessageType, contract, destUserID);
            // The priority parameter is accepted to fit the package-sender interface, but it does
            // not reach this send call.
            this.regularSender.SendMessage(message, new string[] { destUserID });
        }

        #endregion
    }
}

/*
 * Declares which message types it accepts and maps an incoming message to a returned message.
 */
using ESFramework.SL.Application.Basic;
using Messaging;

namespace MessageProcessing
{
    internal interface IMessageProcessor
    {
        bool CanAccept(int messageType);
        NetworkMessage Process(NetworkMessage message);
    }
}

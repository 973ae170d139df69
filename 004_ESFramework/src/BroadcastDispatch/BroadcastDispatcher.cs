/*
 * Gathers message keys from a set of key trackers. Dispatch first appends every tracker's group
 * broadcast keys to one shared list, then hands each tracker's push key list to the
 * received-message dispatcher for registration. GetBroadcastKeys exposes the gathered list.
 */
using System.Collections.Generic;

namespace BroadcastDispatch
{
    internal class BroadcastDispatcher
    {
        private List<KeyTracking.IKeyTracker> messageTypeRooms = new List<KeyTracking.IKeyTracker>();
        private MessageDispatch.ReceivedMessageDispatcher distributor = null;
        private List<int> broadcastKeys = new List<int>();

        public BroadcastDispatcher()
        {
        }

        /// <param name="messageTypeRooms">Message type rooms whose keys are dispatched.</param>
        /// <param name="processer">Distributor that receives the push keys.</param>
        public BroadcastDispatcher(IEnumerable<KeyTracking.IKeyTracker> messageTypeRooms, MessageDispatch.ReceivedMessageDispatcher processer)
        {
            // Copies the sequence, so later changes to the caller's collection do not alter the
            // rooms dispatched.
            this.messageTypeRooms = new List<KeyTracking.IKeyTracker>(messageTypeRooms);
            distributor = processer;
        }

        public void Dispatch()
        {
            foreach (KeyTracking.IKeyTracker room in messageTypeRooms)
            {
                foreach (int key in room.GroupBroadcastKeyList)
                {
                    // Appends without clearing, so a second Dispatch call adds every key again.
                    broadcastKeys.Add(key);
                }
            }
            foreach (KeyTracking.IKeyTracker room in messageTypeRooms)
            {
                distributor.RegisterHandledTypes(room.PushKeyList);
            }
        }

        public List<int> GetBroadcastKeys()
        {
            return broadcastKeys;
        }
    }
}

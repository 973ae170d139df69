/*
 * Assigns the custom-information message types their keys, using the same offset scheme as the
 * basic room but based at 200. Initialize shifts each writable int property by startKey, and
 * Contains checks the resulting range. Two lists split the keys: PushKeyList goes to the receiving
 * dispatcher for registration, and GroupBroadcastKeyList goes to its broadcast key list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
namespace ESFramework.SL.Application.CustomizeInfo
{
    public class CustomizeInfoMessageTypeRoom : KeyTracking.IKeyTracker
    {
        /// <summary>
        /// With the default base, offsets 1 to 6 become 201 to 206, which keeps them clear of the
        /// basic room's 101 to 116.
        /// </summary>
        private int startKey = 200;

        private int maxKey = 0;

        private int information = 1;

        private int broadcast = 2;

        private int request = 3;

        private int response = 4;

        private int informationNeedAck = 5;

        private int ack = 6;
        public int StartKey
        {
            get
            {
                return startKey;
            }
            set
            {
                startKey = value;
            }
        }
        public void Initialize()
        {
            maxKey = startKey;
            Type type = GetType();
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo property in properties)
            {
                if (!property.CanWrite || property.PropertyType != typeof(int) || property.Name == StringCodec.FromBase64Unicode("UwB0AGEAcgB0AEsAZQB5AA=="))
                    continue;
                int value = (int)property.GetValue(this, null);
                // For example, Response at offset 4 becomes 204 and Ack at 6 becomes 206, which is
                // also the final maxKey.
                int key = value + startKey;
                if (key > maxKey)
                    maxKey = key;
                property.SetValue(this, key, null);
            }
        }
        public bool Contains(int messageType)
        {
            // Inclusive range; with defaults it accepts 200 through 206, and before Initialize it
            // accepts nothing because maxKey is still 0.
            return startKey <= messageType && messageType <= maxKey;
        }
        public int Information
        {
            get
            {
                return information;
            }
            set
            {
                information = value;
            }
        }
        public int Broadcast
        {
            get
            {
                return broadcast;
            }
            set
            {
                broadcast = value;
            }
        }
        public int Request
        {
            get
            {
                return request;
            }
            set
            {
                request = value;
            }
        }
        public int Response
        {
            get
            {
                return response;
            }
            set
            {
                response = value;
            }
        }
        public int InformationNeedAck
        {
            get
            {
                return informationNeedAck;
            }
            set
            {
                informationNeedAck = value;
            }
        }
        public int Ack
        {
            get
            {
                return ack;
            }
            set
            {
                ack = value;
            }
        }
        public IList<int> PushKeyList
        {
            get
            {
                // Read after Initialize this yields 204 and 206; read before, it yields the raw
                // offsets 4 and 6.
                IList<int> list = new List<int>();
                list.Add(response);
                list.Add(ack);
                return list;
            }
        }
        public List<int> GroupBroadcastKeyList
        {
            get
            {
                // Only Broadcast is listed, so with defaults the dispatcher's broadcast list gains
                // 202.
                List<int> list = new List<int>();
                list.Add(broadcast);
                return list;
            }
        }
    }
}

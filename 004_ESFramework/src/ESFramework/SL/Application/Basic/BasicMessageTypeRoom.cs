/*
 * Assigns the basic message types their keys. Each type starts as a small offset, and Initialize
 * shifts every public writable int property by startKey so the whole set falls in one block.
 * Contains then tests membership by range, and PushKeyList gives six of the keys to the receiving
 * dispatcher for registration. Initialize must run before any key is read, since until then the
 * properties return raw offsets.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
namespace ESFramework.SL.Application.Basic
{
    public class BasicMessageTypeRoom : KeyTracking.IKeyTracker
    {
        /// <summary>
        /// Base of the key block; setting StartKey after Initialize moves the range checked by
        /// Contains but not the keys already assigned.
        /// </summary>
        private int startKey = 100;

        /// <summary>
        /// Highest key produced by Initialize; it stays 0 until then, so Contains returns false for
        /// every type before the first call.
        /// </summary>
        private int maxKey = 0;

        /// <summary>
        /// Offsets 1 to 16 below become keys startKey+1 to startKey+16; with the default 100 they
        /// run from 101 to 116.
        /// </summary>
        private int getMyIPE = 1;

        private int broadcast = 2;

        private int logout = 3;

        private int heartBeat = 4;

        private int beingPushedOutNotify = 5;

        private int timeoutNotify = 6;

        private int haveLogonNotify = 7;

        private int kickOut = 8;

        private int beingKickedOutNotify = 9;

        private int friendNotify = 10;

        private int groupMemberNotify = 11;

        private int getAllOnlineUsers = 12;

        private int queryOnline = 13;

        private int getFriends = 14;

        private int getAllOnlineGroupmates = 15;

        private int logon = 16;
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
            // Seeding maxKey with startKey keeps the range valid even if no property is shifted.
            maxKey = startKey;
            Type type = GetType();
            // Reflection picks up only public instance properties, so any new writable int
            // property added to this class is shifted too and widens the range.
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo property in properties)
            {
                // Skips properties that cannot be set or are not int, plus the one property whose
                // name equals the encoded string.
                if (!property.CanWrite || property.PropertyType != typeof(int) || property.Name == StringCodec.FromBase64Unicode("UwB0AGEAcgB0AEsAZQB5AA=="))
                    continue;
                int value = (int)property.GetValue(this, null);
                // For example, HeartBeat at offset 4 with startKey 100 becomes 104; a second
                // Initialize call would add 100 again and give 204, while maxKey rises to 216.
                int key = value + startKey;
                if (key > maxKey)
                    maxKey = key;
                property.SetValue(this, key, null);
            }
        }
        public bool Contains(int messageType)
        {
            // Inclusive on both ends, so startKey itself counts as a member although no type is
            // given that key; with defaults, 100 and 116 return true and 117 returns false.
            return startKey <= messageType && messageType <= maxKey;
        }
        public int GetMyIPE
        {
            get
            {
                return getMyIPE;
            }
            set
            {
                getMyIPE = value;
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
        public int Logout
        {
            get
            {
                return logout;
            }
            set
            {
                logout = value;
            }
        }
        public int HeartBeat
        {
            get
            {
                return heartBeat;
            }
            set
            {
                heartBeat = value;
            }
        }
        public int BeingPushedOutNotify
        {
            get
            {
                return beingPushedOutNotify;
            }
            set
            {
                beingPushedOutNotify = value;
            }
        }
        public int TimeoutNotify
        {
            get
            {
                return timeoutNotify;
            }
            set
            {
                timeoutNotify = value;
            }
        }
        public int HaveLogonNotify
        {
            get
            {
                return haveLogonNotify;
            }
            set
            {
                haveLogonNotify = value;
            }
        }
        public int KickOut
        {
            get
            {
                return kickOut;
            }
            set
            {
                kickOut = value;
            }
        }
        public int BeingKickedOutNotify
        {
            get
            {
                return beingKickedOutNotify;
            }
            set
            {
                beingKickedOutNotify = value;
            }
        }
        public int FriendNotify
        {
            get
            {
                return friendNotify;
            }
            set
            {
                friendNotify = value;
            }
        }
        public int GroupMemberNotify
        {
            get
            {
                return groupMemberNotify;
            }
            set
            {
                groupMemberNotify = value;
            }
        }
        public int GetAllOnlineUsers
        {
            get
            {
                return getAllOnlineUsers;
            }
            set
            {
                getAllOnlineUsers = value;
            }
        }
        public int QueryOnline
        {
            get
            {
                return queryOnline;
            }
            set
            {
                queryOnline = value;
            }
        }
        public int GetFriends
        {
            get
            {
                return getFriends;
            }
            set
            {
                getFriends = value;
            }
        }
        public int GetAllOnlineGroupmates
        {
            get
            {
                return getAllOnlineGroupmates;
            }
            set
            {
                getAllOnlineGroupmates = value;
            }
        }
        public int Logon
        {
            get
            {
                return logon;
            }
            set
            {
                logon = value;
            }
        }
        public IList<int> PushKeyList
        {
            get
            {
                // Builds a new list on each read with six of the sixteen keys, so callers may
                // modify it without affecting the room.
                IList<int> list = new List<int>();
                list.Add(getMyIPE);
                list.Add(getAllOnlineUsers);
                list.Add(queryOnline);
                list.Add(getFriends);
                list.Add(getAllOnlineGroupmates);
                list.Add(logon);
                return list;
            }
        }
        public List<int> GroupBroadcastKeyList
        {
            get
            {
                // This room has no group broadcast keys, so it adds nothing to the dispatcher's
                // broadcast list.
                return new List<int>();
            }
        }
    }
}

/*
 * Pairs a client endpoint with an app-server ID. Equality and hashing use only the endpoint, so
 * two addresses with the same IPEndPoint but different ServerID values count as equal and hash
 * alike. The endpoint and ID can be changed after construction, which also changes the hash.
 */
using System;
using System.Net;

namespace ESFramework.Core
{
    [Serializable]
    public class UserAddress : IEquatable<IUserAddress>, IUserAddress
    {
        private IPEndPoint ipe;
        private int serverID;//用于区分AppServer的ID

        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="addr">UDP_Client的远端EndPoint.</param>
        /// <param name="appServerID">App_Server端的ID</param>
        public UserAddress(IPEndPoint addr, int appServerID)
        {
            this.ipe = addr;
            this.serverID = appServerID;
        }

        #region IUserAddress 成员
        public IPEndPoint Ipe
        {
            get
            {
                return ipe;
            }
            set
            {
                this.ipe = value;
            }
        }

        public int ServerID
        {
            get
            {
                return serverID;
            }
            set
            {
                this.serverID = value;
            }
        }

        public override bool Equals(object obj)
        {
            UserAddress ua = obj as UserAddress;
            if (ua == null)
            {
                return false;
            }

            // object.Equals also makes two addresses with null endpoints equal.
            return object.Equals(this.ipe, ua.ipe);//目前不包括serverID, 因为Servers之间的IPEndPoint不会是重复的.
        }


        public override int GetHashCode()
        {
            // This matches Equals, which compares only the endpoint, so equal addresses always
            // give the same hash.
            return this.ipe.GetHashCode();
        }

        #endregion

        #region IEquatable<IUserAddress> 成员

        public bool Equals(IUserAddress other)
        {
            // Only UserAddress instances can be equal; any other IUserAddress implementation gives
            // false, even with the same endpoint.
            UserAddress obj = other as UserAddress;
            if (obj == null)
            {
                return false;
            }

            return this.ipe.Equals(obj.ipe);
        }

        public override string ToString()
        {
            // The text shows only the endpoint; ServerID is left out.
            return this.ipe.ToString();
        }

        #endregion
    }
}

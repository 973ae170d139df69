/*
 * Turns a derived room's offset values into absolute message types by adding StartKey, and records
 * the largest result so Contains can test a closed range. Initialize must run once, after StartKey
 * is set; a second call adds StartKey again. Example: start 100 with offsets 1 to 16 gives 101 to
 * 116 and the range 100 to 116.
 */
using System;
using System.Reflection;

namespace ESPlus.Core
{
    /// <summary>
    /// 消息类型房间的基类：子类的每个公有int读写属性存放相对StartKey的偏移，Initialize之后变为绝对的消息类型。
    /// </summary>
    public abstract class BaseMessageTypeRoom
    {
        private int startKey;
        private int maxKey = 0;

        protected BaseMessageTypeRoom(int defaultStartKey)
        {
            this.startKey = defaultStartKey;
        }

        /// <summary>
        /// 在Initialize之前设置。
        /// </summary>
        public int StartKey
        {
            get { return this.startKey; }
            set { this.startKey = value; }
        }

        public void Initialize()
        {
            this.maxKey = this.startKey;
            foreach (PropertyInfo property in this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // Properties declared on this base class, such as StartKey, are skipped so the
                // start key is not shifted. Only public int properties with a setter on derived
                // types are treated as offsets.
                if (!property.CanWrite || property.PropertyType != typeof(int) || property.DeclaringType == typeof(BaseMessageTypeRoom))
                {
                    continue;
                }
                int key = (int)property.GetValue(this, null) + this.startKey;
                this.maxKey = Math.Max(this.maxKey, key);
                property.SetValue(this, key, null);
            }
        }

        /// <summary>
        /// 两端都包含在内。
        /// </summary>
        public bool Contains(int messageType)
        {
            // The start key itself counts as contained even though no property holds it. Before
            // Initialize, maxKey is 0, so nothing matches for a positive start key.
            return this.startKey <= messageType && messageType <= this.maxKey;
        }
    }
}

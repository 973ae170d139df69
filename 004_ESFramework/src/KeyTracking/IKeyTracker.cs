/*
 * Contract for tracking integer keys, with a settable start key and lists of push and
 * group-broadcast keys.
 */
using System.Collections.Generic;

namespace KeyTracking
{
    internal interface IKeyTracker
    {
        void Initialize();
        bool Contains(int key);
        int StartKey { set; }
        IList<int> PushKeyList { get; }
        List<int> GroupBroadcastKeyList { get; }
    }
}

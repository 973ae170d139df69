/*
 * Sends heartbeats through an IBasicOutter on a fixed period driven by a System.Threading.Timer.
 * The outter and span come from the constructor or the setters, and the outter must be set before
 * Start; a tick sends nothing while the outter is not Initialized.
 */
using System.Threading;
using ESFramework.SL.Application.Basic;

namespace Heartbeat
{
    internal class HeartBeatSender
    {
        private Timer heartBeatTimer;
        private IBasicOutter basicOutter;
        private int beatSpanInSecs = 5;

        public HeartBeatSender()
        {
        }

        public HeartBeatSender(IBasicOutter _basicOutter, int _beatSpanInSecs)
        {
            this.basicOutter = _basicOutter;
            this.beatSpanInSecs = _beatSpanInSecs;
        }

        public void SetBasicOutter(IBasicOutter value)
        {
            this.basicOutter = value;
        }

        public int GetBeatSpanInSecs()
        {
            return this.beatSpanInSecs;
        }

        public void SetBeatSpanInSecs(int value)
        {
            this.beatSpanInSecs = value;
        }

        public void Start()
        {
            // A span of zero or less creates no timer, so heartbeats stay off.
            if (this.beatSpanInSecs > 0)
            {
                // The first delay and the period both equal the span in milliseconds: a span of 5
                // gives a first tick at 5000 ms and then one every 5000 ms.
                this.heartBeatTimer = new Timer(new TimerCallback(this.OnTimerTick), null, beatSpanInSecs * 1000, beatSpanInSecs * 1000);
            }
        }

        public void Stop()
        {
            if (this.heartBeatTimer != null)
            {
                this.heartBeatTimer.Dispose();
            }
        }

        private void OnTimerTick(object _state)
        {
            if (this.basicOutter.Initialized)
            {
                this.basicOutter.SendHeartBeatMessage();
            }
        }

    }
}

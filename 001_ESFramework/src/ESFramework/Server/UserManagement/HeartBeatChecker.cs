/*
 * Periodically scans the user manager's online users on a background thread and raises
 * SomeOneTimeOuted for each user whose LastActiveTime is too old. Start and Stop share a per-run
 * stop event: Start first ends any earlier run, and Stop signals the current run's event so its
 * loop exits at its next wait.
 */
using System;
using System.Threading;
using ESBasic;

namespace ESFramework.Server.UserManagement
{
    /// <summary>
    /// 心跳检查器：每DetectSpanInSecs秒检查一次在线用户，最后活动时间早于SurviveSpanInSecs秒之前的用户被报告为超时。
    /// </summary>
    public class HeartBeatChecker : IHeartBeatChecker
    {
        private IUserManager userManager;
        private ManualResetEvent stopEvent;

        public HeartBeatChecker()
        {
        }

        public int SurviveSpanInSecs { get; set; } = 600;

        public int DetectSpanInSecs { get; set; } = 60;

        public event CbGeneric<string> SomeOneTimeOuted;

        public void Start(IUserManager userManager)
        {
            this.Stop();
            this.userManager = userManager;
            // Each run gets its own event, captured by its thread, so replacing stopEvent never
            // leaves an earlier loop without a way to end.
            ManualResetEvent stop = new ManualResetEvent(false);
            this.stopEvent = stop;
            Thread thread = new Thread(() => this.CheckLoop(stop));
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            ManualResetEvent stop = this.stopEvent;
            this.stopEvent = null;
            if (stop != null)
            {
                stop.Set();
            }
        }

        private void CheckLoop(ManualResetEvent stop)
        {
            // WaitOne returns false after the timeout, which triggers a scan, and true once Stop
            // sets the event. DetectSpanInSecs is read each time, so a change applies from the
            // next wait.
            while (!stop.WaitOne(this.DetectSpanInSecs * 1000))
            {
                // Example: with SurviveSpanInSecs 600, a user last active 11 minutes ago is
                // reported, and is reported again on each scan while still listed.
                DateTime deadline = DateTime.Now.AddSeconds(-this.SurviveSpanInSecs);
                foreach (string userID in this.userManager.GetOnlineUserList())
                {
                    RichUserData data = this.userManager.GetRichUserData(userID);
                    if (data == null || data.LastActiveTime >= deadline)
                    {
                        continue;
                    }
                    // Handler exceptions are swallowed so the scan continues with the next user.
                    try
                    {
                        if (this.SomeOneTimeOuted != null)
                        {
                            this.SomeOneTimeOuted(userID);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}

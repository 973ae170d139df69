/*
 * Contract for a client TCP link that reports errors, interruption and each reconnect phase
 * through events, and exposes automatic-reconnect settings and a manual Reconnect with a retry
 * count and spacing.
 */
using System;

namespace ESFramework.SL.Core
{
    public interface ITcpPassiveEngine : IDisposable
    {
        event CbGeneric<Exception> ExceptionOccurred;
        event CbGeneric ConnectionInterrupted;
        event CbGeneric ConnectionRebuildStart;
        event CbGeneric ConnectionRebuildSucceed;
        event CbGeneric ConnectionRebuildFailure;

        bool Connected { get; }
        bool AutoReconnect { get; set; }
        int MaxRetryCount4AutoReconnect { get; set; }

        void Reconnect(int retryCount, int retrySpanInMSecs);
    }
}

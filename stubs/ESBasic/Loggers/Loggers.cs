// Stand-in for the support library ESBasic: the logger interface and its silent implementation.
using System;

namespace ESBasic.Loggers
{
    public enum ErrorLevel
    {
        Standard = 0,
        High = 1,
        Fatal = 2
    }

    public interface IAgileLogger
    {
        void Log(Exception ee, string location, ErrorLevel level);
    }

    public class EmptyAgileLogger : IAgileLogger
    {
        public void Log(Exception ee, string location, ErrorLevel level)
        {
        }
    }
}

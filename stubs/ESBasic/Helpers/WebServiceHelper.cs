// Stand-in for the support library ESBasic: the licence server that AuthorizationVerifier calls.
// It makes no network call and always refuses.
using System;

namespace ESBasic.Helpers
{
    public static class WebServiceHelper
    {
        public static object InvokeWebService(string url, string className, string methodName, params object[] args)
        {
            throw new InvalidOperationException("The licence server refuses: there is none in this stand-in.");
        }
    }
}

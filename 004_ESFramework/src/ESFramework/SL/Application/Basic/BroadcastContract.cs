/*
 * Carries the text of one broadcast message; Message starts as an empty string rather than null,
 * and the one-argument constructor stores whatever string it receives, null included.
 */
namespace ESFramework.SL.Application.Basic
{
    public class BroadcastContract
    {
        private string message = "";

        /// <summary>
        /// Default constructor.
        /// </summary>
        public BroadcastContract()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BroadcastContract(string msg)
        {
            message = msg;
        }

        /// <summary>
        /// Message being broadcasted.
        /// </summary>
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }
    }
}

/*
 * Answers an online query with one flag, which is false unless the constructor or setter makes it
 * true.
 */
namespace ESFramework.SL.Application.Basic
{
    public class ResOnlineContract
    {
        private bool online = false;
        public ResOnlineContract()
        {
        }
        public ResOnlineContract(bool _online)
        {
            online = _online;
        }
        public bool Online
        {
            get
            {
                return online;
            }
            set
            {
                online = value;
            }
        }
    }
}

// Stand-in for the host's utility helpers: VALVARIAGlobalObjectAccessor.
using Unity;

namespace BelneLia.TorroRex.Utility
{
    public class VALVARIAGlobalObjectAccessor
    {
        private static readonly VALVARIAGlobalObjectAccessor instance = new VALVARIAGlobalObjectAccessor();

        private VALVARIAGlobalObjectAccessor()
        {
        }

        public static VALVARIAGlobalObjectAccessor Instance
        {
            get { return instance; }
        }

        public IUnityContainer UnityContainer { get; set; }
    }
}

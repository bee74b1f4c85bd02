using System.Runtime.InteropServices;

namespace ASCOM.PerseusServer
{
    /// <summary>
    /// Base of every served driver: each object counts while it lives, so that the local server
    /// ends once the last object (and lock) is gone.
    /// </summary>
    [ComVisible(false)]
    public class ReferenceCountedObjectBase
    {
        public ReferenceCountedObjectBase()
        {
            LocalServer.CountObject();
        }

        ~ReferenceCountedObjectBase()
        {
            LocalServer.UncountObject();
        }
    }
}

/*
 * Declares an IUnknown-based COM interface, imported by its interface ID, whose methods create an
 * object for a requested interface ID and lock the server in memory.
 */
using System;
using System.Runtime.InteropServices;
namespace ASCOM.PerseusServer
{

    [ComImport]
    [GuidAttribute("00000001-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(false)]
    public interface IClassFactory
    {
        void CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);
        void LockServer(bool fLock);
    }
}

/*
 * Serves one COM class to clients. Register adds this factory to COM's class table under the
 * served type's GUID, and Revoke removes it again using the cookie that Register kept.
 * CreateInstance builds a new instance of the served type for each request and returns the
 * interface pointer the caller asked for. LockServer passes lock and unlock calls to LocalServer's
 * lock count. Registration is suspended, so clients can only get objects after LocalServer.Main
 * has registered every factory and called CoResumeClassObjects.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ASCOM.PerseusServer
{
    /// <summary>
    /// Hands out objects of one served class to COM clients; registered by LocalServer.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class ClassFactory : IClassFactory
    {
        /// <summary>
        /// Flags for CoRegisterClassObject: the local-server context, combined with multiple use
        /// and suspended, which together make 1 | 4 = 5.
        /// </summary>
        private const int CLSCTX_LOCAL_SERVER = 4;
        private const int REGCLS_MULTIPLEUSE = 1;
        private const int REGCLS_SUSPENDED = 4;
        /// <summary>
        /// Failure HRESULTs that Marshal.ThrowExceptionForHR turns into exceptions for the caller.
        /// </summary>
        private const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);
        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        private static readonly Guid IID_IDispatch = new Guid("00020400-0000-0000-C000-000000000046");

        private readonly Type servedType;
        /// <summary>
        /// Zero means not registered. Revoke sets it back to zero, so a second Revoke does nothing.
        /// </summary>
        private int cookie;

        public ClassFactory(Type servedType)
        {
            this.servedType = servedType;
        }

        /// <summary>
        /// Registers this factory with COM, suspended until LocalServer resumes all of them.
        /// </summary>
        public void Register()
        {
            Guid clsid = servedType.GUID;
            // The served type's GUID is the CLSID. A failing HRESULT throws, and on success COM
            // writes the registration cookie that Revoke needs.
            Marshal.ThrowExceptionForHR(CoRegisterClassObject(ref clsid, this, CLSCTX_LOCAL_SERVER, REGCLS_MULTIPLEUSE | REGCLS_SUSPENDED, out cookie));
        }

        public void Revoke()
        {
            if (cookie != 0) CoRevokeClassObject(cookie);
            cookie = 0;
        }

        public void CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            // Any outer unknown is refused, because aggregation is not supported.
            if (pUnkOuter != IntPtr.Zero) Marshal.ThrowExceptionForHR(CLASS_E_NOAGGREGATION);
            // Needs a public parameterless constructor. Each call creates a separate object, since
            // the factory is registered for multiple use.
            object served = Activator.CreateInstance(servedType);
            if (riid == IID_IUnknown)
            {
                ppvObject = Marshal.GetIUnknownForObject(served);
            }
            else if (riid == IID_IDispatch)
            {
                ppvObject = Marshal.GetIDispatchForObject(served);
            }
            else
            {
                Guid wanted = riid;
                // The ref parameter is copied first because C# cannot use a ref parameter inside a
                // lambda.
                Type iface = servedType.GetInterfaces().FirstOrDefault(i => i.GUID == wanted);
                // ThrowExceptionForHR throws for this failure code, so the next line is never
                // reached with a null interface.
                if (iface == null) Marshal.ThrowExceptionForHR(E_NOINTERFACE);
                ppvObject = Marshal.GetComInterfaceForObject(served, iface);
            }
        }

        public void LockServer(bool fLock)
        {
            if (fLock) LocalServer.Lock();
            else LocalServer.Unlock();
        }

        [DllImport("ole32.dll")]
        private static extern int CoRegisterClassObject(ref Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnk, int dwClsContext, int flags, out int lpdwRegister);

        [DllImport("ole32.dll")]
        private static extern int CoRevokeClassObject(int dwRegister);
    }
}

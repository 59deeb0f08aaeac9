/*
 * Wraps native handles in SafeHandle types whose release step closes the handle through
 * NativeMethods.CloseHandle, so the runtime frees it even when a caller never disposes it. Both
 * classes follow one pattern: the base class treats zero and minus one as invalid, so those values
 * never reach CloseHandle.
 */
using System;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

[assembly:CLSCompliant(true)]

namespace SyveNor
{
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    internal sealed class SafeObjectHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Lets P/Invoke marshaling create an owning instance for a handle that native code
        /// returns.
        /// </summary>
        private SafeObjectHandle() : base(true) { }

        /// <summary>
        /// With ownsHandle false the wrapper never closes the handle, and whoever else holds it
        /// stays responsible.
        /// </summary>
        internal SafeObjectHandle(IntPtr preexistingHandle, bool ownsHandle)
            : base(ownsHandle)
        {
            base.SetHandle(preexistingHandle);
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(base.handle);
        }
    }

    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    internal sealed class SafeProcessHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeProcessHandle()
            : base(true)
        {
        }

        internal SafeProcessHandle(IntPtr preexistingHandle, bool ownsHandle)
            : base(ownsHandle)
        {
            base.SetHandle(preexistingHandle);
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(base.handle);
        }
    }
}

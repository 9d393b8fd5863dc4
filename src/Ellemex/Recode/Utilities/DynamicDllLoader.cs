/*
 * Loads a native library by path and keeps it loaded for the object's lifetime, handing out
 * managed delegates for its exports. Dispose or the finalizer frees the library once, guarded by
 * _isDisposed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Ellemex.Recode.Utilities
{
    public class DynamicDllLoader : IDisposable
    {
        private IntPtr hLib;

        private bool _isDisposed;

        public DynamicDllLoader(string dllPath)
        {
            if (dllPath == null)
            {
                throw new ArgumentNullException("dllPath");
            }

            hLib = NativeMethods.LoadLibrary(dllPath);
        }

        /// <summary>
        /// Returns null when the export is not found; type must be a delegate type whose signature
        /// matches the native function.
        /// </summary>
        public Delegate GetDelegate(string apiName, Type type)
        {
            if (apiName == null)
            {
                throw new ArgumentNullException("apiName");
            }

            IntPtr ptrFunc = NativeMethods.GetProcAddress(hLib, apiName);
            if (ptrFunc == IntPtr.Zero)
            {
                return null;
            }

            // The delegate calls into the loaded library, so it may be used only until Dispose
            // frees it.
            return Marshal.GetDelegateForFunctionPointer(ptrFunc, type);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool releaseManagedResources)
        {
            if (!_isDisposed)
            {
                // Runs from either Dispose or the finalizer; _isDisposed ensures FreeLibrary is
                // called only once.
                NativeMethods.FreeLibrary(hLib);
                hLib = IntPtr.Zero;

                _isDisposed = true;
            }
        }

        ~DynamicDllLoader()
        {
            Dispose(false);
        }
    }
}

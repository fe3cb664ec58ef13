/*
 * Wraps an iTunes COM application object so a file can be added to its library and the COM
 * reference released at a known point. The object is created with the wrapper, and Dispose or the
 * finalizer releases it once, guarded by the disposed flag under a lock.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using iTunesLib;

namespace CyviMex.AddFile2iTunes {
    class iTunes : IDisposable {
        private bool disposed = false;
        iTunesAppClass iTunesApp = new iTunesAppClass();

        public iTunes() {
            disposed = false;
        }
        ~iTunes() {
            // The finalizer passes false, but Dispose(bool) treats both paths the same way.
            Dispose(false);
        }
        public void Dispose() {
            Dispose(true);
            // Finalization is skipped because the COM object has already been released.
            GC.SuppressFinalize(this);
        }
        public void AddFile(string filePath) {
            iTunesApp.LibraryPlaylist.AddFile(filePath);
        }

        protected virtual void Dispose(bool disposing) {
            // The lock and flag make repeated or concurrent Dispose calls release the object only
            // once.
            lock (this) {
                if (disposed) {
                    return;
                }

                disposed = true;
                MarshalReleaseComObject(iTunesApp);
            }
        }

        protected void ThrowExceptionIfDisposed() {
            if (disposed) {
                throw new ObjectDisposedException(GetType().ToString());
            }
        }

        private void MarshalReleaseComObject(object objCom) {
            try {
                int intRet = 1;
                // ReleaseComObject returns the remaining reference count, so the loop runs until
                // it reaches zero. For example, a count of 2 takes two calls.
                if ((objCom != null) && Marshal.IsComObject(objCom)) {
                    do {
                        intRet = Marshal.ReleaseComObject(objCom);
                    } while (intRet > 0);
                }
            }
            finally {
                objCom = null;
            }
        }
    }
}

/*
 * Keeps a second copy of the program from running in the same session by claiming a named mutex
 * that is tested without waiting. Call IsUniqueInstanceToLaunch once at startup and Dispose on
 * exit to release the mutex.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;

namespace AlmeNia.OnAir
{
    /// <summary>
    /// Checks and ensures that only one instance of an application is running at a time.
    /// </summary>
    class AppSingleInstance : IDisposable
    {
        Mutex mAppMutex;
        bool mOwnsMutex;

        /// <summary>
        /// Determines whether it is unique instance or not.
        /// </summary>
        /// <returns>true if it is unique instance; otherwise, false.</returns>
        public bool IsUniqueInstanceToLaunch()
        {
            Assembly lAssembly = Assembly.GetExecutingAssembly();
            // Doubled braces print as literal braces, giving a name shaped like
            // Local\{guid}{name}. The Local\ prefix limits the mutex to the current session.
            string lBaseMutexName = string.Format(CultureInfo.InvariantCulture, "Local\\{{{0}}}{{{1}}}", lAssembly.GetType().GUID, lAssembly.GetName().Name);

            // Need a place to store it and a string name to share with other processes, 
            // make it unique for different users in Terminal Services. 
            mAppMutex = new Mutex(false, lBaseMutexName);
            // we avoid GC collecting the mutex.
            GC.KeepAlive(mAppMutex);

            // A timeout of zero returns at once. True means this process now owns the mutex; false
            // means another process already holds it.
            return mOwnsMutex = mAppMutex.WaitOne(0, false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            // The field is null if no check ran, and it is cleared afterwards, so calling Dispose
            // again does nothing. Only the instance that owns the mutex releases it.
            if (mAppMutex != null)
            {
                if (mOwnsMutex) mAppMutex.ReleaseMutex();
                mAppMutex.Close();
                mAppMutex = null;
            }
        }

        #endregion
    }
}

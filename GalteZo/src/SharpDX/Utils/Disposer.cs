using System;

namespace SharpDX.Utils
{
    /// <summary>
    /// Disposing stuff
    /// </summary>
    public static class Disposer
    {
        /// <summary>
        /// Disposes the specified object, if null, ignore.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">The object, can be null.</param>
        public static void SafeDispose<T>(ref T obj)
            where T : class, IDisposable
        {
            if (obj != null)
            {
                obj.Dispose();
                // Clearing the caller's reference makes a second call do nothing instead of
                // disposing twice.
                obj = null;
            }
        }
    }
}

// Stand-in for the Helpers.Listener class that ships beside GOG Galaxy's SDK: creates and disposes
// the SDK's listeners for GogGalaxyManager.
using System;

namespace Helpers
{
    public static class Listener
    {
        /// <summary>
        /// Makes a listener where the field holds none.
        /// </summary>
        public static void Create<T>(ref T listener) where T : class, IDisposable, new()
        {
            if (listener == null)
            {
                listener = new T();
            }
        }

        /// <summary>
        /// Disposes the listener, which unregisters it, and clears the field.
        /// </summary>
        public static void Dispose<T>(ref T listener) where T : class, IDisposable
        {
            listener?.Dispose();
            listener = null;
        }
    }
}

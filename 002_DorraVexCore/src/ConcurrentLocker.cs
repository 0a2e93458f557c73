using System.Collections.Generic;

namespace DorraVex.Core
{
    /// <summary>
    /// Contains tools to make operations thread-safe.
    /// </summary>
    internal static class ConcurrentLocker
    {
        /// <summary>
        /// Returns an object that can be used to lock a resource with a given key.
        /// </summary>
        /// <typeparam name="T">The <paramref name="key"/> type.</typeparam>
        /// <param name="resourceLocks">
        /// The mapping from the key to the locker object.
        /// <para>
        /// This dictionary must not be modified while using this method as the
        /// synchronization is reached by locking this dictionary.
        /// </para>
        /// </param>
        /// <param name="key">Defines the resource to get the locker for.</param>
        internal static object GetLockForResource<T>(IDictionary<T, object> resourceLocks, T key)
        {
            object resourceLockObject;
            // The dictionary itself serves as the monitor, so every caller must pass the same
            // instance, and nothing else may change it without taking this lock.
            lock (resourceLocks)
            {
                if (!resourceLocks.TryGetValue(key, out resourceLockObject))
                {
                    // The first request for a key creates its lock object, and later requests
                    // return that same instance.
                    resourceLockObject = resourceLocks[key] = new object();
                }
            }
            return resourceLockObject;
        }
    }
}

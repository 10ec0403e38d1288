using System;
using System.Collections.Generic;

namespace BrivaTec.Framework.Core
{
    /// <summary>
    /// Holds one service of each type: what a component registers in its Awake, the others get by type.
    /// </summary>
    public static class DependencyService
    {
        private static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        /// <summary>
        /// Registers the service under the type T, replacing the one registered before.
        /// </summary>
        public static void RegisterService<T>(T service)
        {
            // Services are keyed by the static type T, so a service registered as its class is not
            // found by one of its interfaces.
            _services[typeof(T)] = service;
        }

        /// <summary>
        /// Returns the service registered under the type T, or its default when there is none.
        /// </summary>
        public static T GetService<T>()
        {
            // A service registered as null reads the same as none.
            return _services.TryGetValue(typeof(T), out object service) ? (T)service : default;
        }
    }
}

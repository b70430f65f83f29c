using System;

namespace NortaRix.Core
{
    public static class ServiceProviderExtensions
    {
        public static T GetService<T>(this IServiceProvider provider)
        {
            return (T)provider.GetService(typeof(T));
        }

        /// <summary>
        /// False, with a null service, when nothing is registered for the type.
        /// </summary>
        public static bool TryGetService(this IServiceProvider provider, Type serviceType, out object service)
        {
            service = provider.GetService(serviceType);
            return service != null;
        }
    }
}

// Stand-in for Splat.Autofac (the package is not served): Splat's dependency resolver over an
// Autofac container. Splat's own registrations (ReactiveUI's, made before or after the container is
// built) are kept in Splat's ModernDependencyResolver; a lookup asks the Autofac lifetime scope first,
// once SetLifetimeScope has handed it over, so Splat and ReactiveUI also find what the application
// registered in Autofac.
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;

namespace Splat.Autofac
{
    public class AutofacDependencyResolver : IDependencyResolver
    {
        private readonly ModernDependencyResolver registrations = new ModernDependencyResolver();
        private ILifetimeScope lifetimeScope;

        public AutofacDependencyResolver(ContainerBuilder builder)
        {
        }

        /// <summary>
        /// Hands over the built container (or a scope of it) that lookups ask first.
        /// </summary>
        public void SetLifetimeScope(ILifetimeScope lifetimeScope)
        {
            this.lifetimeScope = lifetimeScope;
        }

        public object GetService(Type serviceType, string contract = null)
        {
            serviceType = serviceType ?? typeof(NullServiceType);
            if (lifetimeScope != null && IsInScope(serviceType, contract))
                return contract == null ? lifetimeScope.Resolve(serviceType) : lifetimeScope.ResolveNamed(contract, serviceType);
            return registrations.GetService(serviceType, contract);
        }

        public IEnumerable<object> GetServices(Type serviceType, string contract = null)
        {
            serviceType = serviceType ?? typeof(NullServiceType);
            var fromScope = Enumerable.Empty<object>();
            if (lifetimeScope != null && IsInScope(serviceType, contract))
            {
                var all = typeof(IEnumerable<>).MakeGenericType(serviceType);
                fromScope = ((System.Collections.IEnumerable)(contract == null ? lifetimeScope.Resolve(all) : lifetimeScope.ResolveNamed(contract, all))).Cast<object>();
            }
            return fromScope.Concat(registrations.GetServices(serviceType, contract)).ToList();
        }

        public bool HasRegistration(Type serviceType, string contract = null)
        {
            serviceType = serviceType ?? typeof(NullServiceType);
            return (lifetimeScope != null && IsInScope(serviceType, contract)) || registrations.HasRegistration(serviceType, contract);
        }

        public void Register(Func<object> factory, Type serviceType, string contract = null)
        {
            registrations.Register(factory, serviceType, contract);
        }

        public void UnregisterCurrent(Type serviceType, string contract = null)
        {
            registrations.UnregisterCurrent(serviceType, contract);
        }

        public void UnregisterAll(Type serviceType, string contract = null)
        {
            registrations.UnregisterAll(serviceType, contract);
        }

        public IDisposable ServiceRegistrationCallback(Type serviceType, string contract, Action<IDisposable> callback)
        {
            return registrations.ServiceRegistrationCallback(serviceType, contract, callback);
        }

        private bool IsInScope(Type serviceType, string contract)
        {
            return contract == null ? lifetimeScope.IsRegistered(serviceType) : lifetimeScope.IsRegisteredWithName(contract, serviceType);
        }

        public void Dispose()
        {
            registrations.Dispose();
        }
    }
}

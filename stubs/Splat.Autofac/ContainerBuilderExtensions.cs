// Stand-in for Splat.Autofac (the package is not served): makes an AutofacDependencyResolver
// Splat's current locator.
using Autofac;

namespace Splat.Autofac
{
    public static class ContainerBuilderExtensions
    {
        public static AutofacDependencyResolver UseAutofacDependencyResolver(this ContainerBuilder builder)
        {
            var resolver = new AutofacDependencyResolver(builder);
            Locator.SetLocator(resolver);
            return resolver;
        }
    }
}

using Autofac;

namespace NortaRix.Core
{
    public class ServiceConfigurationContext
    {
        public ContainerBuilder ServiceBuilder { get; }

        public ServiceConfigurationContext(ContainerBuilder serviceBuilder)
        {
            ServiceBuilder = serviceBuilder;
        }
    }
}

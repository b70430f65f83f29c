using System;

namespace NortaRix.Core
{
    public class ApplicationInitializationContext
    {
        public IServiceProvider ServiceProvider { get; }

        public ApplicationInitializationContext(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }
    }
}

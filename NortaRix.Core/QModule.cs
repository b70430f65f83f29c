namespace NortaRix.Core
{
    /// <summary>
    /// A module of the application: adds its registrations while the container is built and
    /// takes part in the initialization once it is built.
    /// </summary>
    public abstract class QModule
    {
        public virtual void ConfigureServices(ServiceConfigurationContext context)
        {
        }

        public virtual void OnPreApplicationInitialization(ApplicationInitializationContext context)
        {
        }
    }
}

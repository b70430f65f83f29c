using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace NortaRix.Core
{
    /// <summary>
    /// Loads the startup module and every module it depends on (dependencies first), registers the
    /// [TransientDependency]/[SingletonDependency] classes of the module assemblies and each module's
    /// own services in Autofac when the host builds its container through Factory, and runs the
    /// modules' initialization once it is built.
    /// </summary>
    public class QApplication
    {
        private readonly List<QModule> modules = new List<QModule>();
        private readonly Action<ContainerBuilder> configure;

        public QApplication(Type startupModuleType, string appDataFolder, Action<ContainerBuilder> configure)
        {
            AppDataFolder = appDataFolder;
            this.configure = configure;
            LoadModule(startupModuleType, new HashSet<Type>());
            Factory = new ModuleServiceProviderFactory(this);
        }

        public string AppDataFolder { get; }

        /// <summary>
        /// The factory the host builds its container with.
        /// </summary>
        public IServiceProviderFactory<ContainerBuilder> Factory { get; }

        public IServiceProvider ServiceProvider { get; private set; }

        public IContainer ServiceContainer { get; private set; }

        private void LoadModule(Type moduleType, HashSet<Type> visited)
        {
            if (!visited.Add(moduleType))
                return;
            foreach (var dependsOn in moduleType.GetCustomAttributes<DependsOnAttribute>(true))
            {
                foreach (var dependency in dependsOn.DependedModuleTypes)
                    LoadModule(dependency, visited);
            }
            modules.Add((QModule)Activator.CreateInstance(moduleType));
        }

        private void ConfigureServices(ContainerBuilder builder)
        {
            configure?.Invoke(builder);
            foreach (var assembly in modules.Select(m => m.GetType().Assembly).Distinct())
                RegisterDependencies(builder, assembly);
            var context = new ServiceConfigurationContext(builder);
            foreach (var module in modules)
                module.ConfigureServices(context);
        }

        private static void RegisterDependencies(ContainerBuilder builder, Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition))
            {
                var singleton = type.IsDefined(typeof(SingletonDependencyAttribute), false);
                if (!singleton && !type.IsDefined(typeof(TransientDependencyAttribute), false))
                    continue;
                var registration = builder.RegisterType(type);
                var expose = type.GetCustomAttribute<ExposeServicesAttribute>(false);
                if (expose == null || expose.IncludeSelf)
                    registration.AsSelf();
                if (expose != null)
                    registration.As(expose.ServiceTypes);
                if (singleton)
                    registration.SingleInstance();
            }
        }

        /// <summary>
        /// Runs OnPreApplicationInitialization of every module, then Initialize of the modules that
        /// are IInitializable, in load order.
        /// </summary>
        public void Initialize()
        {
            var context = new ApplicationInitializationContext(ServiceProvider);
            foreach (var module in modules)
                module.OnPreApplicationInitialization(context);
            foreach (var module in modules.OfType<IInitializable>())
                module.Initialize();
        }

        private sealed class ModuleServiceProviderFactory : IServiceProviderFactory<ContainerBuilder>
        {
            private readonly QApplication application;

            public ModuleServiceProviderFactory(QApplication application)
            {
                this.application = application;
            }

            public ContainerBuilder CreateBuilder(IServiceCollection services)
            {
                var builder = new ContainerBuilder();
                builder.Populate(services);
                application.ConfigureServices(builder);
                return builder;
            }

            public IServiceProvider CreateServiceProvider(ContainerBuilder containerBuilder)
            {
                application.ServiceContainer = containerBuilder.Build();
                application.ServiceProvider = new AutofacServiceProvider(application.ServiceContainer);
                return application.ServiceProvider;
            }
        }
    }
}

// Stand-in for System.Runtime.Loader's AssemblyLoadContext, which does not exist under Mono (the
// package's net462 build is empty): the default context over the AppDomain, with the Resolving
// event raised from AppDomain.AssemblyResolve and LoadFromAssemblyPath over Assembly.LoadFrom.
using System.Reflection;

namespace System.Runtime.Loader
{
    public class AssemblyLoadContext
    {
        private static readonly Lazy<AssemblyLoadContext> defaultContext = new Lazy<AssemblyLoadContext>(() => new AssemblyLoadContext());

        private AssemblyLoadContext()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var handlers = Resolving;
                if (handlers == null)
                {
                    return null;
                }
                var name = new AssemblyName(args.Name);
                foreach (Func<AssemblyLoadContext, AssemblyName, Assembly> handler in handlers.GetInvocationList())
                {
                    var assembly = handler(this, name);
                    if (assembly != null)
                    {
                        return assembly;
                    }
                }
                return null;
            };
        }

        /// <summary>The context of the application's own assemblies (the AppDomain).</summary>
        public static AssemblyLoadContext Default => defaultContext.Value;

        /// <summary>Raised when an assembly cannot be found; the first handler that returns one wins.</summary>
        public event Func<AssemblyLoadContext, AssemblyName, Assembly> Resolving;

        public Assembly LoadFromAssemblyPath(string assemblyPath)
        {
            return Assembly.LoadFrom(assemblyPath);
        }
    }
}

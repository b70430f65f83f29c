using System;

namespace NortaRix.Core
{
    /// <summary>
    /// The service types a dependency class is registered as; IncludeSelf adds the class itself.
    /// Without this attribute the class is registered as itself only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ExposeServicesAttribute : Attribute
    {
        public Type[] ServiceTypes { get; }

        public bool IncludeSelf { get; set; }

        public ExposeServicesAttribute(params Type[] serviceTypes)
        {
            ServiceTypes = serviceTypes ?? new Type[0];
        }
    }
}

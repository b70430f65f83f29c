using System;

namespace NortaRix.Core
{
    /// <summary>
    /// The modules a module needs; QApplication loads them before the module itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DependsOnAttribute : Attribute
    {
        public Type[] DependedModuleTypes { get; }

        public DependsOnAttribute(params Type[] dependedModuleTypes)
        {
            DependedModuleTypes = dependedModuleTypes ?? new Type[0];
        }
    }
}

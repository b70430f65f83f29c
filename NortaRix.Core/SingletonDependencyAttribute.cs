using System;

namespace NortaRix.Core
{
    /// <summary>
    /// Marks a class of a module assembly that QApplication registers in the container as one shared
    /// instance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SingletonDependencyAttribute : Attribute
    {
    }
}

using System;

namespace NortaRix.Core
{
    /// <summary>
    /// Marks a class of a module assembly that QApplication registers in the container, a new
    /// instance for every resolve.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class TransientDependencyAttribute : Attribute
    {
    }
}

using System.Windows.Forms;
using NortaRix.Core;

namespace NortaRix
{
    /// <summary>
    /// Hands the main window to the application context; the program's own windows are not in the
    /// repository, so it is a plain form.
    /// </summary>
    [SingletonDependency]
    [ExposeServices(typeof(IMainWindowHolder<Form>))]
    public class MainWindowHolder : IMainWindowHolder<Form>
    {
        public Form Value { get; } = new Form();
    }
}

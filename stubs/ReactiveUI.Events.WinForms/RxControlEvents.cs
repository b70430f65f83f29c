// Stand-in for ReactiveUI.Events.WinForms (the package is not served): the base of the Rx event
// wrappers of 003's controls, holding the wrapped control.
namespace System.Windows.Forms
{
    public class RxControlEvents
    {
        private readonly Control _data;

        public RxControlEvents(Control data)
        {
            _data = data;
        }
    }
}

// Stand-in for ReactiveUI.Events.WinForms (the package is not served): the Rx event wrapper base of
// a tab control.
namespace System.Windows.Forms
{
    public class RxTabControlEvents : RxControlEvents
    {
        private readonly TabControl _data;

        public RxTabControlEvents(TabControl data) : base(data)
        {
            _data = data;
        }
    }
}

// Stand-in for ReactiveUI.Events.WinForms (the package is not served): the Rx event wrapper base of
// a button.
namespace System.Windows.Forms
{
    public class RxButtonEvents : RxControlEvents
    {
        private readonly Button _data;

        public RxButtonEvents(Button data) : base(data)
        {
            _data = data;
        }
    }
}

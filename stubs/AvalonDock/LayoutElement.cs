// Stand-in for AvalonDock's LayoutElement (AvalonDock is not served): change notification only.
using System.ComponentModel;

namespace AvalonDock.Layout
{
    public abstract class LayoutElement : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

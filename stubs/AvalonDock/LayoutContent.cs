// Stand-in for AvalonDock's LayoutContent (AvalonDock is not served): the id, the flags and the
// floating state; Float() and Dock() only switch IsFloating, there is no docking manager.
namespace AvalonDock.Layout
{
    public abstract class LayoutContent : LayoutElement
    {
        private string _contentId;
        public string ContentId
        {
            get { return _contentId; }
            set { _contentId = value; RaisePropertyChanged(nameof(ContentId)); }
        }

        private bool _canClose = true;
        public bool CanClose
        {
            get { return _canClose; }
            set { _canClose = value; RaisePropertyChanged(nameof(CanClose)); }
        }

        private bool _canFloat = true;
        public bool CanFloat
        {
            get { return _canFloat; }
            set { _canFloat = value; RaisePropertyChanged(nameof(CanFloat)); }
        }

        private bool _isFloating;
        public bool IsFloating
        {
            get { return _isFloating; }
            private set { _isFloating = value; RaisePropertyChanged(nameof(IsFloating)); }
        }

        public void Float()
        {
            IsFloating = true;
        }

        public void Dock()
        {
            IsFloating = false;
        }
    }
}

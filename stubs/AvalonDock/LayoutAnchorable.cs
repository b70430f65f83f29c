// Stand-in for AvalonDock's LayoutAnchorable (AvalonDock is not served): the tool-panel flags.
namespace AvalonDock.Layout
{
    /// <summary>
    /// Hide() and Show() of AvalonDock's LayoutAnchorable are absent in this stub.
    /// </summary>
    public class LayoutAnchorable : LayoutContent
    {
        private bool _canHide = true;
        public bool CanHide
        {
            get { return _canHide; }
            set { _canHide = value; RaisePropertyChanged(nameof(CanHide)); }
        }

        private bool _canMove = true;
        public bool CanMove
        {
            get { return _canMove; }
            set { _canMove = value; RaisePropertyChanged(nameof(CanMove)); }
        }

        private bool _canDockAsTabbedDocument = true;
        public bool CanDockAsTabbedDocument
        {
            get { return _canDockAsTabbedDocument; }
            set { _canDockAsTabbedDocument = value; RaisePropertyChanged(nameof(CanDockAsTabbedDocument)); }
        }
    }
}

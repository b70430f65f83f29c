/*
 * A loading dialog form exposed as the view for LoadingViewModel. It creates its own view model
 * and, while activated, binds the close button's visibility, the progress bar and the message
 * label to it one way.
 */
using ReactiveUI;
using NortaRix.Core;
using NortaRix.WinForm.ViewModels;

namespace NortaRix.WinForm.Views
{
    [TransientDependency]
    [ExposeServices(typeof(IViewFor<LoadingViewModel>), IncludeSelf = true)]
    public partial class LoadingView : CustomCaptionForm, IViewFor<LoadingViewModel>
    {
        public LoadingView() : base()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.ShowClose, v => v.close.Visible));
                d(this.OneWayBind(ViewModel, vm => vm.Progress, v => v.progressBar1.Value));
                d(this.OneWayBind(ViewModel, vm => vm.Text, v => v.lbMessage.Text));
            });

            ViewModel = new LoadingViewModel();
        }

        public LoadingViewModel ViewModel { get; set; }

        object? IViewFor.ViewModel
        {
            get => ViewModel;
            // Assigning an object that is not a LoadingViewModel through the interface throws
            // InvalidCastException; null passes.
            set => ViewModel = (LoadingViewModel)value;
        }
    }
}

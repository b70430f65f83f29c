/*
 * Holds the state a loading dialog shows as change-notifying properties: the close button's
 * visibility, a progress value and a message. It also holds the BuilderHandler that PutTask and
 * Start use for callbacks, result and exception.
 */
using Newtonsoft.Json;
using ReactiveUI;
using NortaRix.WinForm.Views;
using System.Windows.Forms;

namespace NortaRix.WinForm.ViewModels
{
    /// <summary>
    /// LoadingViewModel
    /// </summary>
    public class LoadingViewModel : ReactiveObject, IBuilderHandler
    {
        public BuilderHandler BuilderHandler { get; private set; } = new BuilderHandler();
        bool m_ShowClose = true;
        /// <summary>
        ///是否显示关闭按钮
        /// </summary>
        [JsonProperty(nameof(ShowClose))]
        public bool ShowClose
        {
            get { return m_ShowClose; }
            set { this.RaiseAndSetIfChanged(ref m_ShowClose, value); }
        }
        int m_Progress = 0;
        [JsonProperty(nameof(Progress))]
        public int Progress
        {
            get { return m_Progress; }
            // LoadingView binds this to a progress bar whose range is left at the default 0 to
            // 100, which ProgressBar.Value enforces; a value such as 150 falls outside it.
            set { this.RaiseAndSetIfChanged(ref m_Progress, value); }
        }
        string m_Text = "加载中，请稍候......";
        [JsonProperty(nameof(Text))]
        public string Text
        {
            get { return m_Text; }
            set { this.RaiseAndSetIfChanged(ref m_Text, value); }
        }
    }
}

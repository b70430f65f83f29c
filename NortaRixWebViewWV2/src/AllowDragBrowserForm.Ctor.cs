namespace NortaRix.WebView.WV2
{
    public partial class AllowDragBrowserForm
    {
        /// <summary>
        /// Registers the drag proxy as the page object "browserHelper" and binds the page's drag, max, min and close
        /// functions to it.
        /// </summary>
        public AllowDragBrowserForm(string url, bool useProxy) : base(url, useProxy)
        {
            Proxy = new BrowserDragProxy(this);
            Proxy.DragChanged += Proxy_DragChanged;
            LoadUrlEnd += AllowDragBrowserForm_LoadUrlEnd;
            OnInitialization += AllowDragBrowserForm_OnInitialization;
            RegisterObj(PROXY_NAME, Proxy);
            InitFunc();
        }
    }
}

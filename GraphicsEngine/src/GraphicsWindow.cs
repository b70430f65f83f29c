using System;

namespace GraphicsEngine
{
    /// <summary>
    /// A window a swap chain presents into; the host reports size changes through
    /// OnClientSizeChanged.
    /// </summary>
    public abstract class GraphicsWindow
    {
        protected GraphicsSize m_Size;

        public delegate void ClientSizeChangedEventHandler(object sender, EventArgs e);

        public event ClientSizeChangedEventHandler ClientSizeChanged;

        public GraphicsSize ClientSize
        {
            get { return m_Size; }
        }

        protected void OnClientSizeChanged()
        {
            ClientSizeChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

/*
 * Shows a window by keeping one GDI render target sized to it. Present blits the target's surface
 * onto the window. A resize reported through OnSizeChanged is only recorded, and the target is
 * rebuilt at the new size after the next Present has shown the current frame.
 */
using GraphicsEngine;
using System.Drawing;

namespace D2DEngine
{
    /// <summary>
    /// GDI 交换链
    /// </summary>
    public class GDISwapChain : GraphicsSwapChain
    {
        /// <summary>
        /// 曲面.
        /// </summary>
        private GDISurface m_Surface;
        /// <summary>
        /// 渲染目标.
        /// </summary>
        private GDIRenderTarget m_RenderTarget;
        /// <summary>
        /// 待应用的尺寸.
        /// </summary>
        private GraphicsSize m_PendingSize;

        /// <summary>
        /// 获取渲染目标.
        /// </summary>
        /// <returns>渲染目标.</returns>
        public override GraphicsRenderTarget GetRenderTarget()
        {
            // The caller draws into this target between Present calls; after a resize it is a new
            // object.
            return m_RenderTarget;
        }

        /// <summary>
        /// 当尺寸发生变化.
        /// </summary>
        protected override void OnSizeChanged()
        {
            // The new client size is only stored here; it takes effect in Present.
            m_PendingSize = m_Window.ClientSize;
            base.OnSizeChanged();
        }

        /// <summary>
        /// 呈现.
        /// </summary>
        public override void Present()
        {
            // The window must be an HwndWindow, or the cast throws. A Graphics on the window
            // handle is created and disposed for each Present.
            using (Graphics g=Graphics.FromHwnd(((HwndWindow)m_Window).Handle))
            {
                // The surface is copied to the window's top-left corner.
                g.DrawImage(m_Surface.Bitmap, Point.Empty);
            }
            // GraphicsSize.Empty marks that no resize is pending.
            if(m_PendingSize!=GraphicsSize.Empty)
            {
                m_Size = m_PendingSize;
                m_PendingSize = GraphicsSize.Empty;
                // Rebuilding disposes the old target and creates one at the new m_Size.
                CreateSwapChain();
            }
        }

        /// <summary>
        /// 构造 GDI 交换链.
        /// </summary>
        /// <param name="dev">设备.</param>
        /// <param name="w">窗口.</param>
        public GDISwapChain(GraphicsDevice dev, GraphicsWindow w) : base(dev, w)
        {
            // The first target is created at the size the base constructor set.
            CreateSwapChain();
        }

        /// <summary>
        /// 清理交换链.
        /// </summary>
        private void ClearSwapChain()
        {
            if(m_RenderTarget!=null)
            {
                // Disposing the render target is the cleanup done here; the surface field is only
                // dropped.
                m_RenderTarget.Dispose();
                m_RenderTarget = null;
            }
            m_Surface = null;
        }
        /// <summary>
        /// 创建交换链.
        /// </summary>
        private void CreateSwapChain()
        {
            ClearSwapChain();
            GraphicsRenderTargetProperties props = new GraphicsRenderTargetProperties();
            props.Size = m_Size;
            // Window targets use low quality and premultiplied alpha.
            props.Quality = GraphicsQuality.Low;
            props.AlphaType = GraphicsAlphaType.Premultiplied;
            // The target is created through the device's context, so its surface comes from the
            // device's CreateSurface and can be cast to GDISurface.
            m_RenderTarget = (GDIRenderTarget)m_Device.GetContext().CreateRenderTarget(props);
            m_Surface = (GDISurface)m_RenderTarget.Surface;
        }
    }
}

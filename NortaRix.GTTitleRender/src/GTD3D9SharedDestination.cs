/*
 * Hands each rendered frame to an outside consumer by copying the render target into a texture
 * opened from a shared handle, then notifying an optional callback. The texture is opened lazily
 * on the first frame and released in DisposeInternal before the base cleanup. An editor flag,
 * readable across calls through a volatile field, turns off the copy but not the callback.
 */
using D2DEngine;
using GraphicsEngine;
using System;

namespace NortaRix.GTTitleRender
{
    public class GTD3D9SharedDestination : GraphicsDestination
    {
        private GraphicsSurface m_sharedTexture;
        private readonly IntPtr m_sharedHandle;
        private readonly GraphicsContext m_context;
        private IGtTitleRenderCallback m_callback;
        /// <summary>
        /// When true, frames are not copied into the shared texture.
        /// </summary>
        private volatile bool m_Editor = false;


        /// <summary>
        /// The handle is only stored here, and the callback may be null.
        /// </summary>
        public GTD3D9SharedDestination(GraphicsDevice device, IntPtr sharedHandle, IGtTitleRenderCallback callback = null) : base(device)
        {
            m_sharedHandle = sharedHandle;
            m_context = device.GetContext();
            m_callback = callback;
        }

        public void SetEditor(bool b)
        {
            m_Editor = b;
        }

        public void SetCallback(IGtTitleRenderCallback callback)
        {
            m_callback = callback;
        }
        public override void FrameRendered(GraphicsRenderTarget rt)
        {
            // The shared texture is opened on the first frame, not in the constructor, and then
            // reused for later frames. A device that is not Direct3D 11 (GDI) has none to copy to.
            if (m_sharedTexture == null)
            {
                var device = m_Device as D3D11Device;
                // While this stays null, the next frame tries to open the texture again.
                m_sharedTexture = device?.OpenShared(m_sharedHandle);
            }

            if (!m_Editor && m_sharedTexture != null)
            {
                m_context.CopySurface(rt.Surface, m_sharedTexture);
                // Flush submits the queued copy to the device before the callback is notified.
                m_context.Flush();
            }

            if (m_callback != null)
            {
                // Runs on every frame, in editor mode too and even when no copy took place.
                m_callback.OnFrameRendered();
            }
        }

        protected override void DisposeInternal()
        {
            if (m_sharedTexture != null)
            {
                m_sharedTexture.Dispose();
                // Clearing the field stops a second dispose call from disposing the texture again.
                m_sharedTexture = null;
            }

            base.DisposeInternal();
        }
    }
}

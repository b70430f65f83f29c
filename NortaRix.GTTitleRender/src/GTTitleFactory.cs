using D2DEngine;
using GraphicsEngine;

namespace NortaRix.GTTitleRender
{
    /// <summary>
    /// The titles' D2DFactory: where Direct2D cannot be created (no Direct3D 11, as under Mono), its
    /// device is 007's GDI device, which draws instead.
    /// </summary>
    internal class GTTitleFactory : D2DFactory
    {
        public GTTitleFactory(GraphicsRational fps) : base(fps)
        {
        }

        public override GraphicsDevice CreateDevice(OpenResult openResult)
        {
            GraphicsDevice device = base.CreateDevice(openResult);
            if (device != null)
            {
                return device;
            }
            if (openResult != null)
            {
                openResult.IsOK = true;
                openResult.Message = string.Empty;
            }
            return new GDIDevice(m_FPS) { IsDesignMode = IsDesignMode };
        }
    }
}

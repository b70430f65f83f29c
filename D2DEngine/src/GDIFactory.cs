using System;
using GraphicsEngine;

namespace D2DEngine
{
    /// <summary>
    /// Factory for the System.Drawing (GDI+) device: software rendering that needs no Direct3D,
    /// so it also draws under Mono with libgdiplus.
    /// </summary>
    public class GDIFactory : GraphicsFactory
    {
        public GDIFactory(GraphicsRational fps) : base(fps)
        {
        }

        public override GraphicsDevice CreateDevice()
        {
            return CreateDevice(null);
        }

        /// <summary>
        /// A null result object is replaced by a local one, so the outcome is then only visible
        /// through the return value.
        /// </summary>
        public override GraphicsDevice CreateDevice(OpenResult openResult)
        {
            if (openResult == null)
                openResult = new OpenResult();

            try
            {
                var d = new GDIDevice(m_FPS);
                openResult.IsOK = true;
                openResult.Message = string.Empty;
                return d;
            }
            catch (Exception ex)
            {
                openResult.IsOK = false;
                openResult.Message = ex.Message;
                return null;
            }
        }
    }
}

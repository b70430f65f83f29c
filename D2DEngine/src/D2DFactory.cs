/*
 * Creates Direct2D-based graphics devices by passing the base class frame rate and the UseWarp
 * choice to D2D1Device, and reports failure through an OpenResult instead of throwing.
 */
using GraphicsEngine;
using System;
using System.Diagnostics;

namespace D2DEngine
{
    public class D2DFactory : GraphicsFactory
    {
        public D2DFactory(GraphicsRational fps) : base(fps)
        {
        }

        /// <summary>
        /// Supplies the second D2D1Device argument; it is false here, and subclasses may override
        /// it.
        /// </summary>
        protected virtual bool UseWarp()
        {
            return false;
        }

        public override GraphicsDevice CreateDevice()
        {
            return CreateDevice((OpenResult?)null);
        }

        /// <summary>
        /// A null openResult is replaced by a local one, so the status is always written. Any
        /// construction exception returns null, with IsOK false and the exception message.
        /// </summary>
        public override GraphicsDevice? CreateDevice(OpenResult? openResult)
        {
            if (openResult == null)
            {
                openResult = new OpenResult();
            }

            try
            {
                Trace.WriteLine(nameof(CreateDevice) + " begin");
                var d2D1Device = new D2D1Device(m_FPS, UseWarp())
                {
                    IsDesignMode = IsDesignMode
                };
                openResult.IsOK = true;
                openResult.Message=string.Empty;
                Trace.WriteLine(nameof(CreateDevice) + " end");
                return d2D1Device;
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

/*
 * Builds DummyDevice instances at a fixed 60/1 frame rate, reporting success or the thrown message
 * through an OpenResult.
 */
using System;

namespace GraphicsEngine
{
    public class DummyFactory : GraphicsFactory
    {
        public DummyFactory() : base(new GraphicsRational(60, 1))
        {
        }

        public override GraphicsDevice CreateDevice()
        {
            return CreateDevice(null);
        }

        public override GraphicsDevice CreateDevice(OpenResult openResult)
        {
            // A null result gets a local object so the try block can still write to it; the caller
            // then sees only the returned device or null.
            if (openResult == null)
                openResult = new OpenResult();

            try
            {
                var d = new DummyDevice(m_FPS);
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

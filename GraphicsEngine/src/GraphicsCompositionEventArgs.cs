/*
 * Carries a render target and its graphics context together as event data.
 */
namespace GraphicsEngine
{
	public class GraphicsCompositionEventArgs : System.EventArgs
	{
		public GraphicsRenderTarget RenderTarget;
		public GraphicsContext Context;
		public GraphicsCompositionEventArgs(GraphicsRenderTarget rt, GraphicsContext ctx)
		{
			RenderTarget = rt;
			Context = ctx;
		}
	}
}

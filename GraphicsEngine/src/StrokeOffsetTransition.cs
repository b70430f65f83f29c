/*
 * Continuous offset transition bound to the Stroke target, registered as StrokeOffset.
 */
namespace GraphicsEngine
{
	[GraphicsAnimationBuilderXML("StrokeOffset", GraphicsAnimationBuilderType.Continuous, true)]
	public class StrokeOffsetTransition : OffsetTransition
	{
		public StrokeOffsetTransition(GraphicsCompositionBase c) : base(c, "Stroke")
		{
		}
	}
}

/*
 * Registers, as continuous builder "FillOffset", an OffsetTransition given the name "Fill".
 */
namespace GraphicsEngine
{
    [GraphicsAnimationBuilderXMLAttribute("FillOffset", GraphicsAnimationBuilderType.Continuous)]
    public class FillOffsetTransition : OffsetTransition
    {
        public FillOffsetTransition(GraphicsCompositionBase c) : base(c, "Fill")
        {
        }
    }
}

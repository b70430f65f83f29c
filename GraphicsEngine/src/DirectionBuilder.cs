using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    /// <summary>
    /// Defines an animation builder that allows to selec a direction for the motion.
    /// </summary>
    /// <remarks></remarks>
    public abstract class DirectionBuilder : GraphicsAnimationBuilder
    {
        /// <summary>
        /// Name of the Direction propert.
        /// </summary>
        /// <remarks></remarks>
        public const string DIRECTION_PROPERTY = "Direction";

        /// <summary>
        /// Gets and sets the Direction property.
        /// </summary>
        /// <remarks></remarks>
        public GraphicsDirection Direction
        {
            get
            {
                // The stored value is converted with Visual Basic rules, so either an enum or a
                // number is accepted.
                return (GraphicsDirection)Conversions.ToInteger(GetProperty(DIRECTION_PROPERTY).Value);
            }

            set
            {
                GetProperty(DIRECTION_PROPERTY).Value = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the DirectionBuilder object.
        /// </summary>
        /// <param name="c">Owner object.</param>
        /// <remarks></remarks>
        public DirectionBuilder(GraphicsCompositionBase c) : base(c)
        {
            // New builders default to Left.
            AddProperty(DIRECTION_PROPERTY, GraphicsDirection.Left);
        }

        /// <summary>
        /// Copies only Direction, and only when the target is a DirectionBuilder.
        /// </summary>
        protected override void InnerCopyTo(GraphicsAnimationBuilder b)
        {
            var fb = b as DirectionBuilder;
            if (!ReferenceEquals(fb, null))
            {
                fb.Direction = Direction;
            }
        }
    }
}

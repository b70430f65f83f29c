/*
 * Adds a two-component corner radius to stroked objects, stored as one vector property. RadiusX
 * and RadiusY read the vector, change one component and write the whole vector back. Any Radius
 * change invalidates rendering before the base class sees it. A null stored value reads as zero.
 */
using System.ComponentModel;

namespace GraphicsEngine
{
    public abstract class RadiusObjectBase : StrokeObjectBase
    {
        public const string RADIUS_PROPERTY = "Radius";

        [Browsable(false)]
        public GraphicsVector2 Radius
        {
            get
            {
                object o = GetProperty(RADIUS_PROPERTY).Value;
                if (o == null)
                {
                    return GraphicsVector2.Zero;
                }
                return (GraphicsVector2)o;
            }
            set => GetProperty(RADIUS_PROPERTY).Value = value;
        }

        [Category("Corners")]
        public float RadiusX
        {
            get => Radius.X;
            set
            {
                GraphicsVector2 v = Radius;
                v.X = value;
                Radius = v;
            }
        }

        [Category("Corners")]
        public float RadiusY
        {
            get => Radius.Y;
            set
            {
                GraphicsVector2 v = Radius;
                v.Y = value;
                Radius = v;
            }
        }

        public RadiusObjectBase(GraphicsCompositionBase c) : base(c)
        {
            AddProperty(RADIUS_PROPERTY, new GraphicsVector2(0,0));
        }

        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            if (e.Property.Name == RADIUS_PROPERTY)
            {
                Invalidate(InvalidatedType.Render);
            }

            base.OnPropertyChanged(e);
        }
    }
}

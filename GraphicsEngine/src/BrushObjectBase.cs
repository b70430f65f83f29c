using System.ComponentModel;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    /// <summary>
    /// Abstract object for handling brushes.
    /// </summary>
    /// <remarks></remarks>
    public abstract class BrushObjectBase : GraphicsObject
    {
        /// <summary>
        /// Name for the Fill property.
        /// </summary>
        /// <remarks></remarks>
        public const string FILL_PROPERTY = "Fill";

        /// <summary>
        /// Name of the Fill data property.
        /// </summary>
        /// <remarks></remarks>
        public const string FILL_DATA = "Fill.Bitmap";

        /// <summary>
        /// Created lazily, only once Fill becomes a bitmap brush; it stays in place if the brush
        /// type later changes.
        /// </summary>
        GraphicsDataBitmap m_FillData;

        /// <summary>
        /// Gets and sets the fill brush.
        /// </summary>
        /// <remarks></remarks>
        [Category("Brush")]
        public GraphicsBrush Fill
        {
            get
            {
                return (GraphicsBrush)GetProperty(FILL_PROPERTY).Value;
            }

            set
            {
                GetProperty(FILL_PROPERTY).Value = value;
            }
        }

        /// <summary>
        /// Initializes a new BrushObjectBase object.
        /// </summary>
        /// <param name="c">Owner composition.</param>
        /// <remarks></remarks>
        public BrushObjectBase(GraphicsCompositionBase c) : base(c)
        {
            // The property must be registered before the Fill setter runs, because the setter
            // looks it up by name.
            AddProperty(FILL_PROPERTY, typeof(GraphicsBrush));
            Fill = new GraphicsBrush(c);
            // CreateFillData passes m_Data, so the data container has to exist before any bitmap
            // fill is set.
            CreateData(GraphicsDataFlags.Hidden);
        }

        /// <summary>
        /// Checks and initalizes the Fill Data Item if it is not yet created.
        /// </summary>
        /// <remarks></remarks>
        void CreateFillData()
        {
            if (m_FillData == null)
            {
                m_FillData = new GraphicsDataBitmap(m_Data, Fill.GetProperty("Bitmap"), FILL_DATA, null);
            }
        }

        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            // Ordinal, case-sensitive name comparison.
            if (Operators.CompareString(e.Property.Name, FILL_PROPERTY, false) == 0)
            {
                if (Fill.Type == GraphicsBrushType.Bitmap)
                {
                    CreateFillData();
                }

                // Existing fill data is updated even if the brush is no longer a bitmap brush.
                if (m_FillData != null)
                {
                    m_FillData.Update();
                }

                Invalidate(InvalidatedType.Render);
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Pending items reach the fill data before the base class processes them.
        /// </summary>
        protected override void OnProcessData(IGraphicsDataItem[] i)
        {
            if (m_FillData != null)
            {
                m_FillData.ProcessPending(i);
            }

            base.OnProcessData(i);
        }

        /// <summary>
        /// The representative color is the brush color, whatever the brush type.
        /// </summary>
        public override ColorF GenerateColor()
        {
            return Fill.Color;
        }
    }
}

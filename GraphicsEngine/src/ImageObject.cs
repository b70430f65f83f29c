using System;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsEngine
{
    /// <summary>
    /// Bitmap visual object
    /// </summary>
    [GraphicsXMLAttribute("Image", true)]
    public class ImageObject : GraphicsObject
    {
        /// <summary>
        /// Constant for the "Bitmap" property
        /// </summary>
        private const String BITMAP_PROPERTY = "Bitmap";

        /// <summary>
        /// Constant for the SizeMode property
        /// </summary>
        public const String BITMAP_SIZE_MODE_PROPERTY = "SizeMode";

        /// <summary>
        /// This is the key the bitmap data is stored under in the object's data store.
        /// </summary>
        private const String DATA_NAME = "Source";

        /// <summary>
        /// The object that stores the data for the bitmap
        /// </summary>
        private GraphicsDataBitmap m_BitmapData;

        /// <summary>
        /// Gets/sets bitmap resource
        /// </summary>
        public GraphicsBitmap Bitmap
        {
            get { return (GraphicsBitmap) this.GetProperty(BITMAP_PROPERTY).Value; }
            set { this.GetProperty(BITMAP_PROPERTY).Value = value; }
        }

        /// <summary>
        /// Gets/sets the size to render the image
        /// </summary>
        public GraphicsBitmapSizeMode SizeMode
        {
            // The value is converted through Int32 because it may be stored as an enum or as a
            // boxed integer after loading.
            get { return (GraphicsBitmapSizeMode) (Convert.ToInt32(this.GetProperty(BITMAP_SIZE_MODE_PROPERTY).Value)); }
            set { this.GetProperty(BITMAP_SIZE_MODE_PROPERTY).Value = value; }
        }

        /// <summary>
        /// Initializes a new instance of the ImageObject class
        /// </summary>
        /// <param name="c">The composition that will own this object</param>
        public ImageObject(GraphicsCompositionBase c) : base(c)
        {
            this.AddProperty(BITMAP_PROPERTY, typeof(GraphicsBitmapSource));
            // The default is Centered, which keeps the image's aspect ratio.
            this.AddProperty(BITMAP_SIZE_MODE_PROPERTY, GraphicsBitmapSizeMode.Centered);

            // Create a place to store data
            this.CreateData(GraphicsDataFlags.None);
            // Set up an object to store the data
            this.m_BitmapData = new GraphicsDataBitmap(m_Data, this.GetProperty(BITMAP_PROPERTY), DATA_NAME, this);
            // Provide a default initial value
            this.Bitmap = new GraphicsBitmapSource(c);
        }

        /// <summary>
        /// Occurs when property of this object changes
        /// </summary>
        /// <param name="e">(EventArgs) The event parameters</param>
        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            GraphicsProperty p = e.Property;
            if (string.CompareOrdinal(p.Name, BITMAP_PROPERTY) == 0)
            {
                this.Invalidate(InvalidatedType.Render);
                // The constructor's Bitmap assignment fires this handler before m_BitmapData
                // exists; the null check covers that case.
                if (this.m_BitmapData != null)
                {
                    m_BitmapData.Update();
                }
            }
            else if (string.CompareOrdinal(p.Name, BITMAP_SIZE_MODE_PROPERTY) == 0)
            {
                this.Invalidate(InvalidatedType.Render);
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Occurs when we are to process data for this object
        /// </summary>
        /// <param name="i">The items to process</param>
        protected override void OnProcessData(IGraphicsDataItem[] i)
        {
            this.m_BitmapData.ProcessPending(i);
            base.OnProcessData(i);
        }

        /// <summary>
        /// Occurs when we are asked to render
        /// </summary>
        /// <param name="ctx"></param>
        protected override void OnRender(GraphicsContext ctx)
        {
            ctx.Clear(Surface, ColorF.Transparent);

            ctx.BeginRender(Surface);

            // If we have a bitmap to render
            var bp = new GraphicsBitmapProperties();
            // A Bitmap that is not a GraphicsBitmapResource throws on this cast rather than
            // yielding null.
            bp.Bitmap = (GraphicsBitmapResource)Bitmap.GetResource();  // Might be null
            if (bp.Bitmap != null)
            {
                GraphicsVector d = this.Dimensions;

                GraphicsBitmapSizeMode mode = this.SizeMode;
                switch (mode)
                {
                    case GraphicsBitmapSizeMode.Normal:
                        // Destination coordinates are fractions of the object size. Normal mode
                        // draws at the bitmap's pixel size, so a 200-pixel-wide bitmap in a
                        // 400-unit object gets a width of 0.5.
                        bp.Source = new GraphicsRectangleF(0, 0, 1, 1);
                        float w = (bp.Bitmap.Size.Width / (float)d.X);
                        float h = (bp.Bitmap.Size.Height / (float)d.Y);
                        bp.Destination = new GraphicsRectangleF(0, 0, w, h);
                        break;

                    case GraphicsBitmapSizeMode.Centered:
                        bp.Source = new GraphicsRectangleF(0, 0, 1, 1);
                        // This is letterboxing. With an object aspect of 2.0 and an image aspect
                        // of 1.0, f = 1 - 0.5 = 0.5, so the image fills the middle half
                        // horizontally, starting at 0.25.
                        float fOuterRatio = d.X / (float)d.Y;
                        float fInnerRatio = (bp.Bitmap.Size.Width / (float)bp.Bitmap.Size.Height);
                        if (fOuterRatio >= fInnerRatio)
                        {
                            float f = 1 - (1 / fOuterRatio * fInnerRatio);
                            bp.Destination = new GraphicsRectangleF(f / 2, 0, 1 - f, 1);
                        }
                        else
                        {
                            // With an object aspect of 1.0 and an image aspect of 2.0, f = 0.5,
                            // and the image spans the full width from 0.25 to 0.75 vertically. A
                            // zero dimension gives an infinite or NaN ratio.
                            float f = 1 - (fOuterRatio / fInnerRatio);
                            bp.Destination = new GraphicsRectangleF(0, f / 2, 1, 1 - f);
                        }

                        break;

                    default:
                        bp.Source = new GraphicsRectangleF(0, 0, 1, 1);
                        bp.Destination = new GraphicsRectangleF(0, 0, 1, 1);
                        break;
                }

                bp.Opacity = 1;
                ctx.DrawBitmap(bp);
            }

            ctx.EndRender();
        }

        internal override IGraphicsData GetData()
        {
            return this.m_Data;
        }
    }
}

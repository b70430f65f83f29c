/*
 * Renders its Text property as a QR code bitmap on a white surface. Text is kept in the property
 * and mirrored into a data item in OnPropertyChanged. The last generated bitmap is cached together
 * with the content it was made from and regenerated only when Text changes. Incoming data items
 * named "<Name>.Text" set Text.
 */
using System;

namespace GraphicsEngine
{
    [GraphicsXMLAttribute("QRCode", true)]
    public class QRObject : GraphicsObject
    {
        public const string TEXT_PROPERTY = "Text";


        const string DEFAULT_TEXT = "https://www.qrdemo.example";
        const int QR_WIDTH = 512;
        private string m_Content;
        /// <summary>
        /// Cached bitmap for m_Content; owned here and disposed when it is replaced or in
        /// DisposeInternal.
        /// </summary>
        private GraphicsBitmapResource m_Bitmap;

        public string Text
        {
            get => Convert.ToString(GetProperty(TEXT_PROPERTY).Value);
            set => GetProperty(TEXT_PROPERTY).Value = value;
        }

        public QRObject(GraphicsCompositionBase c) : base(c)
        {
            m_Content = "";

            AddProperty(TEXT_PROPERTY, DEFAULT_TEXT);
            CreateData(GraphicsDataFlags.None);

            m_Data.Add(TEXT_PROPERTY, GraphicsDataType.Text, null, null, DEFAULT_TEXT);
        }

        internal override IGraphicsData GetData()
        {
            return m_Data;
        }

        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            GraphicsProperty p = e.Property;
            if (p.Name == TEXT_PROPERTY)
            {
                string s = Convert.ToString(p.Value);
                m_Data.UpdateValue(TEXT_PROPERTY, s);

                Invalidate(InvalidatedType.Render);
            }

            base.OnPropertyChanged(e);
        }

        protected override void OnProcessData(IGraphicsDataItem[] i)
        {
            for (int j = 0; j < i.Length; j++)
            {
                IGraphicsDataItem d = i[j];
                // Example: for an object named qr1, only the item "qr1.Text" is applied.
                if (d.Name == Name + "." + TEXT_PROPERTY)
                {
                    Text = d.Value;
                }
            }
            base.OnProcessData(i);
        }

        /// <summary>
        /// Returns the cached bitmap when the content is unchanged, otherwise asks the device for a
        /// new 512 by 512 QR bitmap. If creation fails, null is returned and the old cache is kept;
        /// empty content always yields null.
        /// </summary>
        private GraphicsBitmapResource GetQRBitmap(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                if (content == m_Content && m_Bitmap != null)
                {
                    return m_Bitmap;
                }

                var p = new GraphicsBitmapGeneratorProperties();
                p.Size = new GraphicsSize(QR_WIDTH, QR_WIDTH);
                p.Type = GraphicsBitmapGeneratorType.QRCode;
                p.Value = content;

                GraphicsBitmapResource b = m_Composition.Device.CreateBitmap(p);
                if (b != null)
                {
                    m_Content = content;

                    if (m_Bitmap != null)
                    {
                        m_Bitmap.Dispose();
                        m_Bitmap = null;
                    }
                    m_Bitmap = b;
                    return b;
                }
            }

            return null;
        }

        protected override void OnRender(GraphicsContext ctx)
        {
            ctx.Clear(Surface, ColorF.White);
            ctx.BeginRender(Surface);
            string text = Text;
            if (!string.IsNullOrEmpty(text))
            {
                GraphicsBitmapResource b = GetQRBitmap(text);

                if (b != null)
                {
                    GraphicsVector sz = Dimensions;

                    GraphicsBitmapProperties p = default(GraphicsBitmapProperties);
                    p.Bitmap = b;
                    p.Opacity = 1.0f;
                    p.Source = new GraphicsRectangleF(0, 0, 1.0f, 1.0f);

                    // Fits the square bitmap into the surface keeping its aspect, in normalized
                    // coordinates. Example: a 200 by 100 object gives dsi 2, l 0.5 and destination
                    // (0.25, 0, 0.5, 1.0); a 100 by 200 object gives t 0.5 and (0, 0.25, 1.0,
                    // 0.5).
                    float dsi = (float)(sz.X/sz.Y);
                    float dsai = 1.0f;
                    if (dsi >= dsai)
                    {
                        float l = 1 - (1.0f / dsi) * dsai;
                        p.Destination = new GraphicsRectangleF(l / 2, 0, 1.0f - l, 1.0f);
                    }
                    else
                    {
                        float t = 1 - (dsi / dsai);
                        p.Destination = new GraphicsRectangleF(0, t / 2, 1.0f, 1.0f - t);
                    }

                    ctx.DrawBitmap(p);
                }
            }
            ctx.EndRender();
        }

        protected override void DisposeInternal()
        {
            if (m_Bitmap != null)
            {
                m_Bitmap.Dispose();
                m_Bitmap = null;
            }

            base.DisposeInternal();
        }
    }
}

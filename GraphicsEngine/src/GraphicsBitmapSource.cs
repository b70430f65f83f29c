using System;
using System.Threading;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    /// <summary>
    /// A bitmap taken from a file, URL or document resource ("Source"), loaded through the device's
    /// bitmap cache. A source may hold several frames (an image sequence); "Position" from 0 to 1
    /// picks the frame to draw.
    /// </summary>
    [GraphicsXMLAttribute("Bitmap", false)]
    public class GraphicsBitmapSource : GraphicsBitmap
    {
        public const string SOURCE_PROPERTY = "Source";
        public const string POSITION_PROPERTY = "Position";

        private GraphicsBitmapResource[] m_Resources;
        private string m_LoadedSource;
        private string m_RequestedSource;
        private readonly ManualResetEvent m_Loaded = new ManualResetEvent(true);

        public delegate void SourceChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised when the frames of the source have been loaded or cleared.
        /// </summary>
        public event SourceChangedEventHandler SourceChanged;

        public string Source
        {
            get { return Conversions.ToString(GetProperty(SOURCE_PROPERTY).Value); }
            set { GetProperty(SOURCE_PROPERTY).Value = value; }
        }

        public float Position
        {
            get { return Conversions.ToSingle(GetProperty(POSITION_PROPERTY).Value); }
            set { GetProperty(POSITION_PROPERTY).Value = value; }
        }

        public int FrameCount
        {
            get
            {
                var r = m_Resources;
                return r == null ? 0 : r.Length;
            }
        }

        /// <summary>
        /// Pixel size of the first frame; Empty while nothing is loaded.
        /// </summary>
        public GraphicsSize NativeSize
        {
            get
            {
                var r = m_Resources;
                if (r == null || r.Length == 0 || r[0] == null)
                    return GraphicsSize.Empty;
                return r[0].Size;
            }
        }

        public GraphicsBitmapSource(GraphicsCompositionBase c) : base(c)
        {
            AddProperty(SOURCE_PROPERTY, "");
            AddProperty(POSITION_PROPERTY, 0.0f);
            AddDisp(m_Loaded);
        }

        /// <summary>
        /// Takes frames already loaded for src (by a data update), without asking the cache again.
        /// </summary>
        public void SetSource(string src, GraphicsBitmapResource[] res)
        {
            m_RequestedSource = src;
            SetResources(src, res);
            Source = src;
        }

        /// <summary>
        /// Waits until the current source has been loaded; true when it gave at least one frame.
        /// </summary>
        public bool WaitForImage(int ms)
        {
            return m_Loaded.WaitOne(ms) && FrameCount > 0;
        }

        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            if (e.Property != null && e.Property.Name == SOURCE_PROPERTY)
            {
                RequestSource();
            }
            base.OnPropertyChanged(e);
        }

        private void RequestSource()
        {
            string src = Source;
            if (string.Equals(src, m_RequestedSource, StringComparison.Ordinal))
                return;
            m_RequestedSource = src;
            if (string.IsNullOrEmpty(src) || m_Composition == null || m_Composition.Device == null)
            {
                SetResources(src, null);
                return;
            }
            m_Loaded.Reset();
            m_Composition.Device.BitmapCache.RequestResource(src, BitmapCallback);
        }

        private void BitmapCallback(string src, GraphicsBitmapResource[] res)
        {
            if (IsDisposed || !string.Equals(src, m_RequestedSource, StringComparison.Ordinal))
                return;
            SetResources(src, res);
            // tell the owner that the picture changed, so that it is drawn again
            if (!string.Equals(Source, src, StringComparison.Ordinal))
                return;
            base.OnPropertyChanged(new GraphicsPropertyEventArgs(GetProperty(SOURCE_PROPERTY)));
        }

        private void SetResources(string src, GraphicsBitmapResource[] res)
        {
            GraphicsBitmapCache cache = m_Composition?.Device?.BitmapCache;
            if (cache != null && !string.Equals(m_LoadedSource, src, StringComparison.Ordinal))
            {
                cache.ReleaseUse(m_LoadedSource);
                cache.AddUse(src, res);
            }
            m_LoadedSource = src;
            m_Resources = res;
            Invalidate();
            m_Loaded.Set();
            SourceChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override GraphicsResource CreateResource()
        {
            var r = m_Resources;
            if (r == null || r.Length == 0)
                return null;
            int i = (int)Math.Floor(Position * r.Length);
            i = Math.Max(0, Math.Min(r.Length - 1, i));
            return r[i];
        }

        public override object Clone()
        {
            var b = new GraphicsBitmapSource(m_Composition);
            b.Position = Position;
            b.Source = Source;
            return b;
        }

        public override string ToString()
        {
            return Source;
        }

        protected override void DisposeInternal()
        {
            m_Composition?.Device?.BitmapCache?.ReleaseUse(m_LoadedSource);
            m_LoadedSource = null;
            m_Resources = null;
            base.DisposeInternal();
        }
    }
}

/*
 * Keeps the device's font family names without duplicates and renders a preview strip for each one
 * on demand. The constructor only collects names. The first EnsureRender call runs RenderCache on
 * the dispatcher, which builds the composition and a 30-pixel-high render target. RenderCache then
 * draws every name twice, black on white and white on black. Both cache lists line up by index
 * with the name list, and GetSurface and GetSurfaceInverted index into them. Disposing releases
 * the render target, every cached surface, the composition and the device given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

namespace GraphicsEngine
{
    /// <summary>
    /// 针对字体族的简单解析
    /// 专门为GetFontFamilyNames方法生成列表结果
    /// 以GraphicsSurface的方式生成缓存图像
    /// </summary>
    public class GraphicsFontFamilyList : GraphicsBase
    {
        /// <summary>
        /// Family names in the order the device first reports them, with duplicates dropped.
        /// </summary>
        private List<string> m_Fonts;
        public int Count { get { return m_Fonts.Count; } }
        private GraphicsCompositionRenderBase m_Composition;
        private GraphicsDevice m_Device;
        public const float ITEM_HEIGHT = 30.0f;
        private const float PADDING = 4.0f;
        /// <summary>
        /// Scratch target each name is drawn onto before being copied out; Initialize creates it
        /// with the list width and ITEM_HEIGHT (30) as height.
        /// </summary>
        private GraphicsSurface m_RenderTarget;
        private GraphicsSize m_Size;
        /// <summary>
        /// Black-on-white previews, one per entry of m_Fonts at the same index; m_CacheInv holds
        /// the white-on-black ones.
        /// </summary>
        private List<GraphicsSurface> m_Cache;
        private List<GraphicsSurface> m_CacheInv;
        /// <summary>
        /// Set once RenderCache has been dispatched, so EnsureRender renders only on its first
        /// call.
        /// </summary>
        private bool m_Rendered;

        public string[] FontFamilyNames { get { return m_Fonts.ToArray(); } }

        /// <summary>
        /// 从基本设备与大小生成字体解释
        /// </summary>
        public GraphicsFontFamilyList(GraphicsDevice dev, GraphicsSize sz)
        {
            // Matching is exact and case-sensitive: device names A, B, A, a become the list A, B,
            // a.
            HashSet<string> set = new HashSet<string>();
            m_Fonts = new List<string>();
            m_Cache = new List<GraphicsSurface>();
            m_CacheInv = new List<GraphicsSurface>();
            m_Rendered = false;
            
            m_Device = dev;
            m_Size = sz;

            string[] fonts = m_Device.GetFontFamilyNames();
            foreach (string font in fonts)
            {
                if (set.Contains(font))
                {
                    continue;
                }
                set.Add(font);
                m_Fonts.Add(font);
            }
        }

        private void RenderCache()
        {
            // Creates the composition and render target on first use; the brushes below need
            // m_Composition.
            this.Initialize();
            GraphicsContext ctx = m_Device.GetContext();

            // Each cached copy has the render target's size but the Read surface type.
            GraphicsSurfaceProperties sp = new GraphicsSurfaceProperties();
            sp.Size = m_RenderTarget.Size;
            sp.Type = GraphicsSurfaceType.Read;

            using (GraphicsBrush defbr = new GraphicsBrush(m_Composition))
            using (GraphicsStrokeStyle defstr = new GraphicsStrokeStyle(m_Composition))
            using (GraphicsBrush blackbr = new GraphicsBrush(m_Composition))
            {
                blackbr.Type = GraphicsBrushType.Color;
                // Arial 18 serves only as a template: the loop replaces the family for each name,
                // and the text box spans the target width and one 30-pixel item.
                GraphicsTextProperties textProps = new GraphicsTextProperties("Arial", 18, GraphicsFontWeight.Regular, GraphicsFontStyle.Normal, defbr, defstr, 0, blackbr, m_RenderTarget.Size.Width, GraphicsFontFamilyList.ITEM_HEIGHT);
                textProps.IgnoreOverhang = true;
                for (int i = 0; i < m_Fonts.Count; i++)
                {
                    string f = textProps.FontFamily = m_Fonts[i];
                    // The brush colour is set before each CreateText call: black for the normal
                    // preview here, white for the inverted one.
                    blackbr.Color = ColorF.Black;

                    using (GraphicsText txt = m_Device.CreateText(textProps))
                    {
                        txt.Text = f;
                        GraphicsSurface surf = m_Device.CreateSurface(sp);

                        // Clear, draw at (4, 4) inside the padding, then copy; one render target
                        // is reused for every name, so each copy must happen before the next
                        // clear.
                        ctx.Clear(m_RenderTarget, ColorF.White);
                        ctx.BeginRender(m_RenderTarget);
                        ctx.DrawText(txt, PADDING, PADDING);
                        ctx.EndRender();
                        ctx.CopySurface(m_RenderTarget, surf);
                        
                        m_Cache.Add(surf);
                    }
                    // Second pass for the same name with the colours swapped.
                    blackbr.Color = ColorF.White;
                    using (GraphicsText txt = m_Device.CreateText(textProps))
                    {
                        txt.Text = f;
                        GraphicsSurface surf = m_Device.CreateSurface(sp);

                        ctx.Clear(m_RenderTarget, ColorF.Black);
                        ctx.BeginRender(m_RenderTarget);
                        ctx.DrawText(txt, PADDING, PADDING);
                        ctx.EndRender();
                        ctx.CopySurface(m_RenderTarget, surf);
                        
                        m_CacheInv.Add(surf);

                    }
                }

            }
        }
        /// <summary>
        /// Valid only after EnsureRender; before it the cache is empty and any position throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public GraphicsSurface GetSurface(int position) { return m_Cache[position]; }
        public GraphicsSurface GetSurfaceInverted(int position) { return m_CacheInv[position]; }

        public void EnsureRender()
        {
            if (!m_Rendered)
            {
                // RenderCache runs through the current GraphicsDispatcher rather than directly on
                // the caller's thread.
                GraphicsDispatcher.Current.Invoke(new WaitCallback((a) => this.RenderCache()));
                m_Rendered = true;
            }
        }

        private void Initialize()
        {
            // Guarded so repeated calls build the composition and render target only once.
            if (m_Composition == null)
            {
                m_Composition = new GraphicsComposition(m_Device, m_Size);
                GraphicsSurfaceProperties sp = new GraphicsSurfaceProperties();
                sp.Type = GraphicsSurfaceType.RenderTarget;
                sp.Size = new GraphicsSize(m_Size.Width, (int)GraphicsFontFamilyList.ITEM_HEIGHT);

                m_RenderTarget = m_Device.CreateSurface(sp);
            }
        }

        protected override void DisposeInternal()
        {
            if (m_RenderTarget != null)
            {
                m_RenderTarget.Dispose(); 
                m_RenderTarget = null;
            }
            if (m_Cache != null)
            {
                foreach (GraphicsSurface s in m_Cache) { s.Dispose(); }
                m_Cache = null;
            }

            if (m_CacheInv != null)
            {
                foreach (GraphicsSurface s in m_CacheInv) { s.Dispose(); }
                m_CacheInv = null;
            }

            if (m_Composition != null)
            {
                m_Composition.Dispose();
                m_Composition = null;
            }
            // The device came from the constructor's caller but is disposed here too, so it must
            // not be used after this list is disposed.
            if (m_Device != null)
            {
                m_Device.Dispose(); 
                m_Device = null;
            }

            base.DisposeInternal();
        }
    }
}

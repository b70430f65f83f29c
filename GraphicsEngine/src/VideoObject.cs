/*
 * Shows video frames inside a graphics object. Each incoming frame arrives through the
 * OnRenderVideo override, which keeps only the newest one on a concurrent stack and requests a
 * render for the very first frame. After that, renders are requested when a device-wide timer
 * message reaches OnVideoFrameTimerRender while a frame is pending and no render is queued or
 * running. OnRender pops the pending frame and letterboxes it into the surface. It keeps that
 * frame as the last drawn one, so it can be redrawn when nothing new has arrived. Frames arriving
 * while out of view are discarded, and Dispose frees the frames still held.
 */
using System.Collections.Concurrent;
using System.IO;

namespace GraphicsEngine
{
    [GraphicsXMLAttribute("Video", true)]
    public class VideoObject : MediaObject
    {
        /// <summary>
        /// Frame drawn by the most recent render. It is owned here and redrawn when no newer frame
        /// is pending. It is disposed when a newer frame replaces it or on Dispose.
        /// </summary>
        private GraphicsBitmapResource m_lastestFrame;
        /// <summary>
        /// Frames waiting to be drawn. OnRenderVideo empties the stack before each push, so
        /// normally at most the newest frame waits. OnRender disposes anything left after taking
        /// the top.
        /// </summary>
        private readonly ConcurrentStack<GraphicsBitmapResource> m_FrameCached = new ConcurrentStack<GraphicsBitmapResource>();
        /// <summary>
        /// Raw source bytes of the first frame received, kept for SaveFirstDataToPath.
        /// </summary>
        private byte[] m_firstFrameData;
        /// <summary>
        /// Set once the first frame has requested a render; later renders come from the timer
        /// message. Dispose sets it so late frames request nothing.
        /// </summary>
        private bool m_IsTimerFirstStart = false;
        /// <summary>
        /// True while OnRender runs, so the timer handler does not queue another render meanwhile.
        /// </summary>
        private bool m_IsRender = false;

        public VideoObject(GraphicsCompositionBase c) : base(c, false)
        {
            // The timer message carries a device id and reaches every registered VideoObject, so
            // the handler filters by DeviceId.
            GraphicsEngine.Messaging.Messenger.Default.Register<string>(this, GraphicsMessagerTokens.VideoFrameTimerRenderToken, OnVideoFrameTimerRender);
        }

        private void OnVideoFrameTimerRender(string devideId)
        {
            if(devideId != DeviceId)
            {
                return;
            }

            // Invalidates only when a frame is waiting and neither an invalidation
            // (m_IsInvaliding) nor a render is in progress, so one pending frame causes at most
            // one queued render.
            if(m_FrameCached.Count > 0)
            {
                if(!m_IsInvaliding && !m_IsRender)
                {
                    Invalidate(InvalidatedType.Render);
                }
                return;
            }
        }

        /// <summary>
        /// Writes the stored first-frame bytes unchanged. Returns false for a null or empty path,
        /// when no frame has arrived or its data is empty, or when the write throws.
        /// </summary>
        public bool SaveFirstDataToPath(string path)
        {
            if(string.IsNullOrEmpty(path))
            {
                return false;
            }

            if(m_firstFrameData != null && m_firstFrameData.Length > 0)
            {
                try
                {
                    File.WriteAllBytes(path, m_firstFrameData);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when the video cannot be seen, so its frames need not be kept. That covers
        /// full transparency, a size under 4 in either dimension, having no owner composition, or
        /// lying wholly outside the owner area. The owner area is the layer's size when the owner
        /// is a LayerObject and the composition's size otherwise.
        /// </summary>
        private bool CheckOutView()
        {
            if(this.Opacity <= 0)
            {
                return true;
            }
            GraphicsVector size = this.Dimensions;
            if(size.X < 4 || size.Y < 4)
            {
                return true;
            }
            float otherWidth = 0f;
            float otherHeight = 0f;
            var owner = this.OwnerComposition?.GetOwner();
            if(owner is LayerObject)
            {
                LayerObject layer = owner as LayerObject;
                otherWidth = layer.Width;
                otherHeight = layer.Height;
            }
            else
            {
                if(this.OwnerComposition == null)
                {
                    return true;
                }
                otherWidth = this.OwnerComposition.Width;
                otherHeight = this.OwnerComposition.Height;
            }
            GraphicsVector loc = this.Location;
            // A right or bottom edge at or before the origin counts as out of view, e.g.
            // Location.X = -100 with width 80 gives -20.
            if(loc.X + size.X <= 0 || loc.Y + size.Y <= 0)
            {
                return true;
            }
            if(loc.X >= otherWidth || loc.Y >= otherHeight)
            {
                return true;
            }

            // Inside a layer, the bounds test is repeated in the layer's composition, shifted by
            // the layer's location, and a transparent layer also hides the video.
            var layerOwner = owner as LayerObject;
            if(layerOwner is not null)
            {
                if(layerOwner.Opacity <= 0)
                {
                    return true;
                }
                GraphicsVector owLoc = layerOwner.Location;
                int owWidth = layerOwner.OwnerComposition.Width;
                int owHeight = layerOwner.OwnerComposition.Height;
                if(Width + Location.X + owLoc.X <= 0 || Height + Location.Y + owLoc.Y <= 0)
                {
                    return true;
                }
                if(owLoc.X + Location.X >= owWidth || owLoc.Y + Location.Y >= owHeight)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The incoming frame is taken over here: it is either queued or disposed.
        /// </summary>
        protected override void OnRenderVideo(GraphicsBitmapResource bitmap)
        {
            if(bitmap != null)
            {
                // Frames the renderer has not taken yet are dropped so only the newest is shown.
                while(m_FrameCached.Count > 0)
                {
                    if(m_FrameCached.TryPop(out var tmp))
                    {
                        tmp.Dispose();
                    }
                }

                // Once some frame has been shown, frames arriving while out of view are discarded
                // and the last frame stays on screen; the very first frame is queued regardless.
                if(m_lastestFrame != null && CheckOutView())
                {
                    bitmap.Dispose();
                    return;
                }

                if(m_firstFrameData is null)
                {
                    m_firstFrameData = bitmap.SourceData;
                }

                m_FrameCached.Push(bitmap);
            }
            else
            {
                return;
            }
            try
            {
                // Only the first queued frame requests a render directly; the timer message drives
                // the rest.
                if(!IsDisposed && !m_IsTimerFirstStart)
                {
                    m_IsTimerFirstStart = true;
                    Invalidate(InvalidatedType.Render);
                }
            }
            catch { }
        }

        protected override void OnRender(GraphicsContext ctx)
        {
            base.OnRender(ctx);
            if(IsDisposed)
            {
                return;
            }
            m_IsRender = true;
            // The surface is cleared to transparent so the letterbox bars stay see-through.
            ctx.Clear(this.Surface, ColorF.Transparent);
            ctx.BeginRender(this.Surface);
            GraphicsBitmapResource renderFrame = null;
            try
            {
                // A pending frame wins over the last one; with neither, nothing is drawn and the
                // surface stays transparent.
                if(m_FrameCached.Count > 0)
                {   
                    m_FrameCached.TryPop(out renderFrame);
                }
                else if(m_lastestFrame != null)
                {   
                    renderFrame = m_lastestFrame;
                }

                if(renderFrame != null)
                {
                    GraphicsVector dimensions = Dimensions;
                    GraphicsBitmapProperties bitmapProperties = new GraphicsBitmapProperties();
                    bitmapProperties.Bitmap = renderFrame;
                    bitmapProperties.Opacity = 1f;
                    bitmapProperties.Source = new GraphicsRectangleF(0f, 0f, 1f, 1f);
                    //当比例比原图小时
                    float imgRatio = dimensions.X / dimensions.Y;
                    GraphicsSize bitSize = bitmapProperties.Bitmap.Size;
                    float vidRatio = (float)((double)bitSize.Width * 1.0 / (double)bitSize.Height);
                    // Fits the frame inside the surface keeping its aspect ratio, in coordinates
                    // where 0..1 spans the surface. A 1920x1080 surface (1.778) with a 4:3 frame
                    // (1.333) gives sizeScale 1 - 1.333/1.778 = 0.25. The frame is then drawn 0.75
                    // wide from x 0.125, with bars left and right.
                    if(imgRatio >= vidRatio)
                    {
                        //计算缩小
                        float sizeScale = 1f - 1f / imgRatio * vidRatio;
                        //居中绘制
                        bitmapProperties.Destination = new GraphicsRectangleF(sizeScale / 2, 0f, 1 - sizeScale, 1f);
                    }
                    else
                    {
                        // A surface relatively taller than the frame gets bars top and bottom. A
                        // 1000x1000 surface (1.0) with a 16:9 frame (1.778) gives sizeScale 1 -
                        // 1/1.778 = 0.4375, so the frame is drawn 0.5625 high from y 0.21875.
                        float sizeScale = 1f - imgRatio / vidRatio;
                        bitmapProperties.Destination = new GraphicsRectangleF(0f, sizeScale / 2, 1, 1 - sizeScale);
                    }

                    ctx.DrawBitmap(bitmapProperties);
                }
            }
            finally
            {   
                // A newly drawn frame becomes the last frame and the previous one is disposed.
                // When the last frame was redrawn the two are the same and nothing is freed.
                if(renderFrame != m_lastestFrame)
                {
                    var old = m_lastestFrame;
                    m_lastestFrame = renderFrame;
                    old?.Dispose();
                    old = null;
                }
                // Frames pushed while this render ran are disposed; the next frame to arrive is
                // drawn instead.
                while(m_FrameCached.TryPop(out GraphicsBitmapResource b))
                {
                    b.Dispose();
                }
                ctx.EndRender();
                m_IsRender = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Keeps frames that arrive during or after disposal from requesting a render.
            m_IsTimerFirstStart = true;
            base.Dispose(disposing);
            if(disposing)
            {
                try
                {
                    // Frees the pending frames and the last drawn frame and drops the first-frame
                    // bytes; exceptions during cleanup are swallowed.
                    foreach(GraphicsBitmapResource b in m_FrameCached)
                    {
                        b.Dispose();
                    }

                    m_FrameCached.Clear();

                    if(m_lastestFrame != null)
                    {
                        m_lastestFrame.Dispose();
                        m_lastestFrame = null;
                    }

                    if(m_firstFrameData != null)
                    {
                        m_firstFrameData = null;
                    }
                }
                catch
                {

                }
            }
        }
    }
}

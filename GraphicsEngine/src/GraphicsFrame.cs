/*
 * Base for a video frame of fixed size that Update stamps with a timestamp, an event type and a
 * timeline state.
 */
namespace GraphicsEngine
{
    public abstract class GraphicsFrame
    {
        public long Timestamp { get { return m_Timestamp; } }
        public GraphicsTimelineState TimelineState { get { return m_TimelineState; } }
        public GraphicsEventType EventType { get { return m_EventType; } }

        public int Width { get { return m_Width; } }
        public int Height { get { return m_Height; } }
        private int m_Width, m_Height;
        private long m_Timestamp;
        private GraphicsTimelineState m_TimelineState;
        private GraphicsEventType m_EventType;

        /// <summary>
        /// The size is fixed here; the timestamp, event and state keep their zero values until the
        /// first Update.
        /// </summary>
        public GraphicsFrame(int w, int h)
        {
            m_Width = w;
            m_Height = h;
        }
        /// <summary>
        /// 更新帧信息
        /// </summary>
        /// <param name="t">时间戳</param>
        /// <param name="e">事件类型</param>
        /// <param name="s">时间线状态</param>
        public void Update(long t, GraphicsEventType e, GraphicsTimelineState s)
        {
            m_EventType = e;
            m_Timestamp = t;
            m_TimelineState = s;
        }
    }

}

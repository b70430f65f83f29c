/*
 * Tracks a single pointer drag and turns successive positions into whole-unit movement deltas.
 * Begin starts the drag with an optional 100 ms hold-off, Move returns rounded deltas from the
 * last accepted position, and End stops the drag and reports whether any nonzero delta occurred.
 */
using System.Diagnostics;

namespace GraphicsEngine
{
    public class GraphicsDrag
    {
        private bool m_Drag;
        private GraphicsVector2 m_DragLast;
        private bool m_Moved;

        /// <summary>
        /// ドラッグを続けているかどうか
        /// </summary>
        public bool Dragging
        {
            get { return m_Drag; }
        }

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public GraphicsDrag()
        {
            m_Drag = false;
            m_Moved = false;
            m_Wait = 0;
        }
        private Stopwatch m_SW;
        private int m_Wait;
        /// <summary>
        /// ドラッグ開始
        /// </summary>
        /// <param name="v">ドラッグ開始値</param>
        public void Begin(GraphicsVector2 v, bool wait)
        {
            // A second Begin during a drag is ignored and keeps the first start point and timer.
            if (!m_Drag)
            {
                if (wait)
                {
                    m_Wait = THRESHOLD_MS;
                }
                else
                {
                    m_Wait = 0;
                }
                m_SW = Stopwatch.StartNew();
                m_Drag = true;
                m_DragLast = v;
                m_Moved = false; // この時点では移動は無いはず
            }
        }
        private const int THRESHOLD_MS = 100;

        /// <summary>
        /// ドラッグ
        /// </summary>
        public GraphicsVector2 Move(GraphicsVector2 v)
        {
            GraphicsVector2 result = default(GraphicsVector2);
            if (m_Drag)
            {
                // Inside the wait window no movement is reported and the last position is
                // unchanged, so the first delta afterward is measured from the Begin point.
                if (m_SW.ElapsedMilliseconds < m_Wait)
                {
                    return GraphicsVector2.Zero;
                }
                // Math.Round uses banker's rounding, so 0.5 rounds to 0 and 1.5 to 2.
                float x = System.Convert.ToSingle(System.Math.Round(v.X - m_DragLast.X, 0));
                float y = System.Convert.ToSingle(System.Math.Round(v.Y - m_DragLast.Y, 0));
                if (x != 0 | y != 0)
                {
                    m_Moved = true;
                    // The last position moves only on a nonzero rounded delta, so small moves add
                    // up: starting at 0, a move to 0.4 returns 0, then a move to 0.6 returns 1 and
                    // the last position becomes 0.6.
                    m_DragLast = v; // Last値は必ず更新しないとずれが発生する
                }
                result = new GraphicsVector2(x, y);
            }
            // Outside a drag this is the default GraphicsVector2.
            return result;
        }

        /// <summary>
        /// ドラッグ終了
        /// </summary>
        public bool End()
        {
            if (m_Drag)
            {
                m_Drag = false;
                return m_Moved;
            }
            else
            {
                return false;
            }
        }
    }
}

namespace GraphicsEngine
{
    /// <summary>
    /// 図形の描画プロパティ
    /// </summary>
    public class GraphicsDrawShapeProperties
    {
        /// <summary>
        /// 図形
        /// </summary>
        public GraphicsShape Shape;

        /// <summary>
        /// 内部を塗りつぶすブラシ、NULLの場合はなし
        /// </summary>
        public GraphicsBrush FillBrush;

        /// <summary>
        /// 線描画するブラシ、NULLの場合はなし
        /// </summary>
        public GraphicsBrush StrokeBrush;

        /// <summary>
        /// 線の幅
        /// </summary>
        public float StrokeWidth;

        /// <summary>
        /// ストロークのスタイル
        /// </summary>
        public GraphicsStrokeStyle StrokeStyle;
    }
}

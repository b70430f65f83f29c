namespace GraphicsEngine
{
    /// <summary>
    /// A device vertex buffer built from a description; the static Create methods give the unit
    /// models objects are drawn on (x and y from 0 to 1, facing -z).
    /// </summary>
    public class GraphicsVertexBufferResource : GraphicsResource
    {
        private GraphicsVertexDescription m_Description;

        public GraphicsVertexDescription Description
        {
            get { return m_Description; }
        }

        public int Count
        {
            get { return m_Description.Vertices.Length; }
        }

        public bool CullBack
        {
            get { return m_Description.CullBack; }
        }

        public GraphicsVertexBufferResource(GraphicsVertexDescription d)
        {
            m_Description = d;
        }

        private static GraphicsVertex V(float x, float y, float z, float u, float v, float nx, float ny, float nz)
        {
            var r = new GraphicsVertex();
            r.Position = new GraphicsVector(x, y, z);
            r.Texture = new GraphicsVector2(u, v);
            r.Normal = new GraphicsVector(nx, ny, nz);
            return r;
        }

        /// <summary>
        /// A unit square as a strip of two triangles.
        /// </summary>
        public static GraphicsVertexDescription CreatePlane()
        {
            return new GraphicsVertexDescription(new[] {
                V(0, 1, 0, 0, 1, 0, 0, -1),
                V(0, 0, 0, 0, 0, 0, 0, -1),
                V(1, 1, 0, 1, 1, 0, 0, -1),
                V(1, 0, 0, 1, 0, 0, 0, -1)
            }, false, GraphicsVertexType.TriangleStrip);
        }

        /// <summary>
        /// A single triangle: top centre, bottom right, bottom left.
        /// </summary>
        public static GraphicsVertexDescription CreateTriangle()
        {
            return new GraphicsVertexDescription(new[] {
                V(0.5f, 0, 0, 0.5f, 0, 0, 0, -1),
                V(1, 1, 0, 1, 1, 0, 0, -1),
                V(0, 1, 0, 0, 1, 0, 0, -1)
            }, false, GraphicsVertexType.TriangleList);
        }

        /// <summary>
        /// A unit cube from z 0 to 1, six faces of two triangles each, every face showing the whole
        /// texture.
        /// </summary>
        public static GraphicsVertexDescription CreateCube()
        {
            var l = new System.Collections.Generic.List<GraphicsVertex>();
            // corners of each face (lt, lb, rt, rb) and its normal
            float[][] faces = {
                new float[] { 0,0,0, 0,1,0, 1,0,0, 1,1,0,  0,0,-1 }, // front
                new float[] { 1,0,1, 1,1,1, 0,0,1, 0,1,1,  0,0,1 },  // back
                new float[] { 0,0,1, 0,1,1, 0,0,0, 0,1,0,  -1,0,0 }, // left
                new float[] { 1,0,0, 1,1,0, 1,0,1, 1,1,1,  1,0,0 },  // right
                new float[] { 0,0,1, 0,0,0, 1,0,1, 1,0,0,  0,-1,0 }, // top
                new float[] { 0,1,0, 0,1,1, 1,1,0, 1,1,1,  0,1,0 }   // bottom
            };
            foreach (float[] f in faces)
            {
                GraphicsVertex lt = V(f[0], f[1], f[2], 0, 0, f[12], f[13], f[14]);
                GraphicsVertex lb = V(f[3], f[4], f[5], 0, 1, f[12], f[13], f[14]);
                GraphicsVertex rt = V(f[6], f[7], f[8], 1, 0, f[12], f[13], f[14]);
                GraphicsVertex rb = V(f[9], f[10], f[11], 1, 1, f[12], f[13], f[14]);
                l.Add(lt); l.Add(rt); l.Add(lb);
                l.Add(lb); l.Add(rt); l.Add(rb);
            }
            return new GraphicsVertexDescription(l.ToArray(), true, GraphicsVertexType.TriangleList);
        }
    }
}

/*
 * Converts an engine vertex description into GPU buffers: each vertex's position, texture
 * coordinate and normal is packed into a sequential struct and uploaded as a default-usage vertex
 * buffer, next to an index buffer that numbers the vertices 0 to n-1 in order. The binding carries
 * the struct size as stride, and Type gives the topology to draw with.
 */
using System;
using System.Runtime.InteropServices;
using GraphicsEngine;
using SharpDX;
using SharpDX.Direct3D;
using D3D11 = SharpDX.Direct3D11;

namespace D2DEngine
{
    public class D3D11VertexBuffer : GraphicsVertexBufferResource
    {
        /// <summary>
        /// Sequential layout packs 12, 8 and 12 bytes into a 32-byte vertex, so four vertices take
        /// 128 bytes and the binding stride is 32.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct VertexType
        {
            public Vector3 Position;
            public Vector2 Texture;
            public Vector3 Normal;
        }

        private D3D11Device m_Device;
        private D3D11.Buffer m_Buffer;
        private D3D11.Buffer m_Index;
        private D3D11.VertexBufferBinding m_Binding;
        private PrimitiveTopology m_Type;

        internal PrimitiveTopology Type {
            get { return m_Type; }
        }

        internal D3D11.VertexBufferBinding Binding {
            get { return m_Binding; }
        }

        internal D3D11.Buffer Index {
            get { return m_Index; }
        }

        public D3D11VertexBuffer(D3D11Device d, GraphicsVertexDescription gvd) : base(gvd)
        {
            m_Device = d;
            GraphicsVertexType t = gvd.Type;

            // Every type other than TriangleList is drawn as a strip.
            if (t == GraphicsVertexType.TriangleList) {
                m_Type = PrimitiveTopology.TriangleList;
            } else {
                m_Type = PrimitiveTopology.TriangleStrip;
            }

            //Build the vertex buffer
            GraphicsVertex[] v = gvd.Vertices;
            // The array has Count entries and is filled from Vertices by index, so Vertices needs
            // at least Count entries.
            VertexType[] vt = new VertexType[Count - 1 + 1];
            int i;

            for (i = 0; i <= vt.Length - 1; i++) {
                vt[i].Position = new Vector3(v[i].Position.X, v[i].Position.Y, v[i].Position.Z);
                vt[i].Texture = new Vector2(v[i].Texture.X, v[i].Texture.Y);
                vt[i].Normal = new Vector3(v[i].Normal.X, v[i].Normal.Y, v[i].Normal.Z);
            }

            D3D11.BufferDescription bd = new D3D11.BufferDescription();
            bd.Usage = D3D11.ResourceUsage.Default;
            bd.SizeInBytes = Marshal.SizeOf(typeof(VertexType)) * vt.Length;
            bd.BindFlags = D3D11.BindFlags.VertexBuffer;
            bd.CpuAccessFlags = D3D11.CpuAccessFlags.None;

            using (DataStream ds = new DataStream(bd.SizeInBytes, true, true)) {
                // Writing uses Vertices.Length while the stream was sized from Count, so the two
                // are expected to be equal.
                for (i = 0; i <= v.Length - 1; i++) {
                    ds.Write(vt[i]);
                }
                // The stream is rewound so the buffer is created from its first byte.
                ds.Position = 0;

                m_Buffer = new D3D11.Buffer(d.Device, ds, bd);
                AddDisp(m_Buffer);
            }

            bd = new D3D11.BufferDescription();
            bd.Usage = D3D11.ResourceUsage.Default;
            bd.BindFlags = D3D11.BindFlags.IndexBuffer;
            // Indices are 32-bit, 4 bytes each; six vertices give a 24-byte buffer holding 0 to 5.
            bd.SizeInBytes = Marshal.SizeOf(typeof(uint)) * vt.Length;

            using (DataStream ds = new DataStream(bd.SizeInBytes, true, true)) {
                for (i = 0; i <= v.Length - 1; i++) {
                    ds.Write((uint)i);
                }
                ds.Position = 0;

                m_Index = new D3D11.Buffer(d.Device, ds, bd);
                AddDisp(m_Index);
            }

            // Offset 0: vertices start at the beginning of the buffer.
            m_Binding = new D3D11.VertexBufferBinding(m_Buffer, Marshal.SizeOf(typeof(VertexType)), 0);
        }
    }
}

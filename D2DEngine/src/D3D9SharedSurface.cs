/*
 * Holds one pooled frame: a shared Direct3D 11 surface, the Direct3D 9 texture and surface opened
 * on it, and a small staging surface.
 */
using System;
using GraphicsEngine;
using SharpDX;
using D3D9 = SharpDX.Direct3D9;

namespace D2DEngine
{
    public class D3D9SharedSurface : GraphicsFrame
    {
        public D3D9.Texture Texture9;
        public D3D9.Surface Surface9;
        public GraphicsSurface Surface;
        public GraphicsSurface Staging;
        public IntPtr Handle;


        public D3D9SharedSurface(int w, int h) : base(w, h)
        {
        }
    }
}

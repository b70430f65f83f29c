// Stand-in for SharpDX.Direct3D9 (Direct3D 9Ex, d3d9.dll, is Windows-only): the types and members
// D2DEngine calls. Creating the Direct3DEx object fails here, as the real one does without
// d3d9.dll, so no device, texture, surface or swap chain is ever made on this machine.
using System;

namespace SharpDX.Direct3D9
{
    public enum Format { Unknown = 0, A8R8G8B8 = 21 }
    [Flags] public enum Usage { None = 0, RenderTarget = 1 }
    public enum Pool { Default = 0, Managed = 1, SystemMemory = 2 }
    public enum TextureFilter { None = 0, Point = 1, Linear = 2 }
    public enum DeviceType { Hardware = 1, Reference = 2 }
    [Flags] public enum CreateFlags { None = 0, Multithreaded = 4, HardwareVertexProcessing = 64 }
    public enum SwapEffect { Discard = 1, Flip = 2, Copy = 3 }
    [Flags] public enum PresentInterval { Default = 0, One = 1, Immediate = unchecked((int)0x80000000) }
    [Flags] public enum Present { None = 0 }

    public class PresentParameters
    {
        public int BackBufferWidth;
        public int BackBufferHeight;
        public Format BackBufferFormat;
        public int BackBufferCount;
        public IntPtr DeviceWindowHandle;
        public PresentInterval PresentationInterval;
        public SwapEffect SwapEffect;
        public bool Windowed;
    }

    /// <summary>Base of the stand-in's objects: none can be made here, so there is nothing to free.</summary>
    public abstract class ComObject : IDisposable
    {
        protected static Exception NotHere()
        {
            return new DllNotFoundException("d3d9.dll: Direct3D 9Ex is only on Windows");
        }

        public void Dispose()
        {
        }
    }

    public class Direct3DEx : ComObject
    {
        public Direct3DEx()
        {
            throw NotHere();
        }
    }

    public class Device : ComObject
    {
        protected Device()
        {
            throw NotHere();
        }

        public Surface GetBackBuffer(int swapChain, int backBuffer) { throw NotHere(); }
        public void StretchRectangle(Surface sourceSurface, Surface destSurface, TextureFilter filter) { throw NotHere(); }
        public void Present() { throw NotHere(); }
    }

    public class DeviceEx : Device
    {
        /// <summary>
        /// The arguments are ignored, and the protected Device constructor throws before this body
        /// runs, so making a DeviceEx always fails in this stub, whereas SharpDX creates the
        /// Direct3D 9Ex device through d3d9.dll.
        /// </summary>
        public DeviceEx(Direct3DEx direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
        {
        }
    }

    public class Surface : ComObject
    {
        private Surface()
        {
        }
    }

    public class Texture : ComObject
    {
        public Texture(Device device, int width, int height, int levelCount, Usage usage, Format format, Pool pool, ref IntPtr sharedHandle)
        {
            throw NotHere();
        }

        public Surface GetSurfaceLevel(int level) { throw NotHere(); }
    }

    public class SwapChain : ComObject
    {
        public SwapChain(Device device, PresentParameters presentParameters)
        {
            throw NotHere();
        }

        public Surface GetBackBuffer(int index) { throw NotHere(); }
        public void Present(Present flags) { throw NotHere(); }
    }
}

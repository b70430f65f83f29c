/*
 * Shows frames rendered on another graphics device in a window, through a Direct3D 9Ex swap chain.
 * For each finished frame, FrameRendered copies the render target into a D3D9 render-target
 * texture that the main device has opened as a shared surface. It then stretches that texture onto
 * the swap chain's back buffer and presents it. A window resize only records the new client size,
 * and the swap chain is rebuilt at the start of the next FrameRendered call, so it is always
 * recreated on the rendering path. Disposal detaches from the window and releases the D3D9
 * objects.
 */
using System;
using System.Runtime.CompilerServices;
using GraphicsEngine;
using SharpDX.Direct3D9;
using D3D9 = SharpDX.Direct3D9;

namespace D2DEngine;

public class D3D9SwapChainDestination : GraphicsDestination
{
    private HwndWindow? _m_Window;

    /// <summary>
    /// The setter removes the handler from the old window before adding it to the new one, so a
    /// window never keeps calling a destination it no longer belongs to. A fresh delegate can still
    /// remove the old subscription because delegates compare equal by target and method. The setter
    /// is synchronized, so concurrent assignments do not interleave.
    /// </summary>
    public virtual HwndWindow? m_Window
    {
        get { return _m_Window; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        set
        {
            var handler = new GraphicsWindow.ClientSizeChangedEventHandler(m_Window_ClientSizeChanged);
            if (_m_Window != null)
                _m_Window.ClientSizeChanged -= handler;
            _m_Window = value;
            if (_m_Window != null)
                _m_Window.ClientSizeChanged += handler;
        }
    }

    public GraphicsWindow? Window => m_Window;

    private D3D9.Direct3DEx? m_D3D;
    private D3D9.DeviceEx? m_Device9;
    private D3D9.SwapChain? m_SwapChain;
    private GraphicsSize m_PendingSize;
    private D3D9.Texture? m_Texture;
    private D3D9.Surface? m_Surface;
    private IntPtr m_TextureHandle;
    private GraphicsContext? m_Context;
    private GraphicsSurface? m_SharedTexture;

    public D3D9SwapChainDestination(GraphicsDevice? dev, GraphicsWindow window, GraphicsRational fps) : base(dev)
    {
        m_Context = dev.GetContext();
        m_Window = (HwndWindow)window;

        // The device gets a 16x16 placeholder back buffer and no window handle. Visible output
        // goes only through the swap chain, which carries the window handle and the real client
        // size.
        m_D3D = new Direct3DEx();
        var param = new PresentParameters
        {
            BackBufferWidth = 16,
            BackBufferHeight = 16,
            BackBufferFormat = D3D9.Format.A8R8G8B8,
            BackBufferCount = 1,
            Windowed = true,
            SwapEffect = SwapEffect.Discard
        };

        m_Device9 = new DeviceEx(m_D3D, 0, DeviceType.Hardware, IntPtr.Zero, CreateFlags.HardwareVertexProcessing | CreateFlags.Multithreaded, param);
        CreateSwapChain(m_Window.ClientSize);
    }

    private void CreateSwapChain(GraphicsSize sz)
    {
        // The previous swap chain is released before a new one is built at the given size.
        m_SwapChain?.Dispose();
        var pp = new PresentParameters
        {
            BackBufferCount = 1,
            BackBufferFormat = D3D9.Format.A8R8G8B8,
            BackBufferWidth = sz.Width,
            BackBufferHeight = sz.Height,
            Windowed = true,
            DeviceWindowHandle = m_Window.Handle
        };

        m_SwapChain = new SharpDX.Direct3D9.SwapChain(m_Device9, pp);
    }

    private void m_Window_ClientSizeChanged(object? sender, EventArgs e)
    {
        // Only the new size is stored here. GraphicsSize.Empty means no resize is pending.
        m_PendingSize = m_Window.ClientSize;
    }

    public override void FrameRendered(GraphicsRenderTarget rt)
    {
        // A pending resize is applied before drawing, and the flag is reset to Empty so the swap
        // chain is rebuilt only once per resize.
        if (m_PendingSize != GraphicsSize.Empty)
        {
            CreateSwapChain(m_PendingSize);
            m_PendingSize = GraphicsSize.Empty;
        }
        // The texture is created once, on the first frame, at that frame's surface size. The
        // handle returned through ref lets the main device open the same memory as
        // m_SharedTexture.
        if (m_Texture == null)
        {
            m_Texture = new Texture(m_Device9, rt.Surface.Size.Width, rt.Surface.Size.Height, 1, D3D9.Usage.RenderTarget, D3D9.Format.A8R8G8B8, D3D9.Pool.Default, ref m_TextureHandle);
            m_Surface = m_Texture.GetSurfaceLevel(0);
            var dev11 = (D3D11Device)m_Device;
            m_SharedTexture = dev11.OpenShared(m_TextureHandle);
        }

        m_Context.CopySurface(rt.Surface, m_SharedTexture);
        // Flush submits the copy before the D3D9 device reads the shared texture.
        m_Context.Flush();

        using var backBuffer = m_SwapChain.GetBackBuffer(0);
        // StretchRectangle scales the texture to the back buffer with linear filtering. For
        // example, a 1920x1080 frame fills a 960x540 window.
        m_Device9.StretchRectangle(m_Surface, backBuffer, TextureFilter.Linear);

        m_SwapChain.Present(D3D9.Present.None);
    }

    protected override void DisposeInternal()
    {
        // The window is cleared first so no further size events arrive. The shared views and the
        // surface are released before the texture, and the device before the Direct3DEx object.
        m_Window = null;
        m_SwapChain?.Dispose();
        m_SharedTexture?.Dispose();
        m_Surface?.Dispose();
        m_Texture?.Dispose();
        m_Device9?.Dispose();
        m_D3D?.Dispose();
        base.DisposeInternal();
    }
}

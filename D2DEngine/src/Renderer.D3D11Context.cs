/*
 * Renders textured, indexed models into a render target through Direct3D 11, using one vertex and
 * pixel shader pair and a fixed set of pipeline states built once. The constructor builds the
 * matrix and pixel constant buffers and the depth-stencil, rasterizer, shader, sampler,
 * input-layout and blend states, and passes each to AddDisp. BeginCompose must run before
 * DrawModel. It binds the target, sets the viewport and stores m_RenderTarget and
 * m_TargetViewport, which DrawModel reads to place each model, pick blend and stencil states and
 * upload per-draw constants. For a proxy target, drawing goes to its multisample target and
 * EndCompose resolves that into the proxy's own surface.
 */
using GraphicsEngine;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace D2DEngine
{
    public class D3D11Context : GraphicsContext
    {
        /// <summary>
        /// Device context taken from the device; every state change, buffer map, copy and draw in
        /// this class goes through it.
        /// </summary>
        private DeviceContext m_Context;
        /// <summary>
        /// CPU copy of the world, view and projection matrices, stored transposed; DrawModel copies
        /// it as the starting point for each draw and writes back only projection and view when the
        /// aspect ratio changes.
        /// </summary>
        private MatrixBufferType m_Matrix;
        /// <summary>
        /// Aspect ratio that the projection and view in m_Matrix were built for; it is still zero
        /// when the constructor calls SetupMatrices, so the first DrawModel whose aspect differs
        /// from zero rebuilds both.
        /// </summary>
        private float m_MatrixAspectRatio;
        /// <summary>
        /// Vertex shader constant buffer for slot 0, sized to MatrixBufferType and rewritten by
        /// UploadMatrix on every draw.
        /// </summary>
        private SharpDX.Direct3D11.Buffer m_MatrixBuffer;
        /// <summary>
        /// Pixel shader constant buffer for slot 0 holding three RawVector4 values in order:
        /// settings, crop and crop feather.
        /// </summary>
        private SharpDX.Direct3D11.Buffer m_PixelBuffer;
        /// <summary>
        /// True between BeginCompose and EndCompose.
        /// </summary>
        protected bool m_Composing = false;
        /// <summary>
        /// Viewport set in BeginCompose; DrawModel divides pixel positions and sizes by its width
        /// and height to get clip-space offsets and scales.
        /// </summary>
        private SharpDX.Mathematics.Interop.RawViewportF m_TargetViewport;
        private RasterizerState m_CullBack;
        private RasterizerState m_CullNone;
        private SharpDX.Direct3D11.PixelShader m_PS;
        private SharpDX.Direct3D11.VertexShader m_VS;
        /// <summary>
        /// Target all drawing goes to, set in BeginCompose; for a proxy this is the proxy's
        /// multisample target, not the proxy itself.
        /// </summary>
        private D3D11RenderTarget m_RenderTarget;
        /// <summary>
        /// Proxy whose surface receives the multisample resolve in EndCompose; null when the
        /// current target is not a proxy.
        /// </summary>
        private D3D11RenderTarget m_ProxyRenderTarget;
        private SharpDX.Direct3D11.BlendState m_BlendStatePremultiplied;
        private SharpDX.Direct3D11.BlendState m_BlendStateReplace;
        private SharpDX.Direct3D11.BlendState m_BlendStateStraight;
        private SharpDX.Direct3D11.BlendState m_BlendStateAdditive;
        /// <summary>
        /// Three depth-stencil states: normal depth testing, stencil mask writing, and drawing only
        /// where the stencil mask allows.
        /// </summary>
        private DepthStencilState m_DepthStencilDefault;
        private DepthStencilState m_DepthStencilWrite;
        private DepthStencilState m_DepthStencilRead;
        /// <summary>
        /// Crop covering the whole 0..1 texture rectangle, used when a model has no crop.
        /// </summary>
        private SharpDX.Mathematics.Interop.RawVector4 m_DefaultCrop = new SharpDX.Mathematics.Interop.RawVector4(0.0f, 0.0f, 1.0f, 1.0f);
        private SamplerState m_WrapSampler;
        private SamplerState m_ClampSampler;
        private SamplerState m_MirrorSampler;
        private Query m_Event;

        /// <summary>
        /// The setup order matters: SetupMatrices creates m_MatrixBuffer before UploadMatrix maps
        /// it, and SetupShaders stores the vertex shader bytecode in m_VS.Tag before SetInputLayout
        /// reads it.
        /// </summary>
        public D3D11Context(D3D11Device d) : base(d)
        {
            m_Context = d.Context;

            SetupMatrices();

            UploadMatrix(m_Matrix);
            SetupPixelBuffer();
            SetupDepthStencilState();
            SetupRasterizerState();
            SetupShaders();
            SetInputLayout();
            SetupBlendState();

            QueryDescription qd = new QueryDescription();
            qd.Type = QueryType.Event;
            qd.Flags = QueryFlags.None;

            m_Event = new Query(d.Device, qd);
            AddDisp(m_Event);
        }
        
        private void SetupShaders()
        {
            D3D11Device d = (D3D11Device)m_Device;

            // Each compiled shader carries a disposable object in Tag; SetInputLayout casts the
            // vertex shader's Tag to ShaderBytecode, so both shaders and their Tags are registered
            // with AddDisp.
            m_VS = d.CompileVertexShader(Properties.Resources.texturevs, "TextureVertexShader");
            m_PS = d.CompilePixelShader(Properties.Resources.textureps, "TexturePixelShader");

            m_Context.PixelShader.Set(m_PS);
            m_Context.VertexShader.Set(m_VS);

            AddDisp(m_PS);
            AddDisp(m_VS);
            AddDisp((IDisposable)m_PS.Tag);
            AddDisp((IDisposable)m_VS.Tag);

            //create sampler states

            SharpDX.Direct3D11.SamplerStateDescription ssd = new SharpDX.Direct3D11.SamplerStateDescription();
            // One description serves all three samplers: only the address modes change below, so
            // all three share trilinear filtering and an unlimited LOD range.
            ssd.Filter = Filter.MinMagMipLinear;
            ssd.AddressU = TextureAddressMode.Wrap;
            ssd.AddressV = TextureAddressMode.Wrap;
            ssd.AddressW = TextureAddressMode.Wrap;
            ssd.MaximumAnisotropy = 1;
            ssd.ComparisonFunction = Comparison.Always;
            // A MaximumLod of float.MaxValue leaves every mip level available.
            ssd.MaximumLod = float.MaxValue;

            //wrap state
            m_WrapSampler = new SharpDX.Direct3D11.SamplerState(d.Device, ssd);
            AddDisp(m_WrapSampler);

            //clamp state
            ssd.AddressU = SharpDX.Direct3D11.TextureAddressMode.Clamp;
            ssd.AddressV = SharpDX.Direct3D11.TextureAddressMode.Clamp;
            ssd.AddressW = SharpDX.Direct3D11.TextureAddressMode.Clamp;
            m_ClampSampler = new SamplerState(d.Device, ssd);
            AddDisp(m_ClampSampler);

            //mirror state
            ssd.AddressU = TextureAddressMode.Mirror;
            ssd.AddressV = TextureAddressMode.Mirror;
            ssd.AddressW = TextureAddressMode.Mirror;
            m_MirrorSampler = new SharpDX.Direct3D11.SamplerState(d.Device, ssd);
            AddDisp(m_MirrorSampler);

            // Clamp is only the initial sampler; DrawModel rebinds slot 0 on each draw according
            // to props.Wrap.
            m_Context.PixelShader.SetSampler(0, m_ClampSampler);
        }

        private void SetupBlendState()
        {
            D3D11Device d = (D3D11Device)m_Device;

            //setup blend states
            SharpDX.Direct3D11.BlendStateDescription bsd = new SharpDX.Direct3D11.BlendStateDescription();
            // Premultiplied blending: colour = src + dst*(1-srcA), same for alpha. Example: src
            // (0.5,0,0,0.5) over opaque blue dst (0,0,1,1) gives colour (0.5,0,0.5) and alpha
            // 0.5+1*0.5 = 1.
            bsd.IndependentBlendEnable = false;
            bsd.RenderTarget[0].IsBlendEnabled = true;
            bsd.RenderTarget[0].SourceBlend = SharpDX.Direct3D11.BlendOption.One;
            bsd.RenderTarget[0].DestinationBlend = SharpDX.Direct3D11.BlendOption.InverseSourceAlpha;
            bsd.RenderTarget[0].BlendOperation = SharpDX.Direct3D11.BlendOperation.Add;
            bsd.RenderTarget[0].AlphaBlendOperation = SharpDX.Direct3D11.BlendOperation.Add;
            bsd.RenderTarget[0].SourceAlphaBlend = SharpDX.Direct3D11.BlendOption.One;
            bsd.RenderTarget[0].DestinationAlphaBlend = SharpDX.Direct3D11.BlendOption.InverseSourceAlpha;
            bsd.RenderTarget[0].RenderTargetWriteMask = SharpDX.Direct3D11.ColorWriteMaskFlags.All;

            m_BlendStatePremultiplied = new SharpDX.Direct3D11.BlendState(d.Device, bsd);
            AddDisp(m_BlendStatePremultiplied);

            // Source factor One and destination factor Zero make the source overwrite the
            // destination, including alpha, even though blending stays enabled.
            bsd.RenderTarget[0].IsBlendEnabled = true;
            bsd.RenderTarget[0].SourceBlend = SharpDX.Direct3D11.BlendOption.One;
            bsd.RenderTarget[0].DestinationBlend = SharpDX.Direct3D11.BlendOption.Zero;
            bsd.RenderTarget[0].BlendOperation = SharpDX.Direct3D11.BlendOperation.Add;
            bsd.RenderTarget[0].AlphaBlendOperation = SharpDX.Direct3D11.BlendOperation.Add;
            bsd.RenderTarget[0].SourceAlphaBlend = SharpDX.Direct3D11.BlendOption.One;
            bsd.RenderTarget[0].DestinationAlphaBlend = SharpDX.Direct3D11.BlendOption.Zero;
            bsd.RenderTarget[0].RenderTargetWriteMask = SharpDX.Direct3D11.ColorWriteMaskFlags.All;

            m_BlendStateStraight = new SharpDX.Direct3D11.BlendState(d.Device, bsd);
            AddDisp(m_BlendStateStraight);

            // Only blending is switched off here; the One/Zero factors left from the previous
            // state are ignored, so the source is written unchanged.
            bsd.RenderTarget[0].IsBlendEnabled = false;
            m_BlendStateReplace = new SharpDX.Direct3D11.BlendState(d.Device, bsd);
            AddDisp(m_BlendStateReplace);

            // Additive: colour = src + dst, alpha = srcA + dstA*(1-srcA). Example: dst
            // (0.2,0.2,0.2,1) plus src (0.5,0.5,0.5,0.5) gives colour 0.7 per channel and alpha
            // 0.5+0.5 = 1.
            bsd.RenderTarget[0].IsBlendEnabled = true;
            bsd.RenderTarget[0].SourceBlend = SharpDX.Direct3D11.BlendOption.One;
            bsd.RenderTarget[0].DestinationBlend = SharpDX.Direct3D11.BlendOption.One;
            bsd.RenderTarget[0].BlendOperation = SharpDX.Direct3D11.BlendOperation.Add;
            bsd.RenderTarget[0].AlphaBlendOperation = SharpDX.Direct3D11.BlendOperation.Add;
            bsd.RenderTarget[0].SourceAlphaBlend = SharpDX.Direct3D11.BlendOption.One;
            bsd.RenderTarget[0].DestinationAlphaBlend = SharpDX.Direct3D11.BlendOption.InverseSourceAlpha;
            bsd.RenderTarget[0].RenderTargetWriteMask = SharpDX.Direct3D11.ColorWriteMaskFlags.All;

            m_BlendStateAdditive = new SharpDX.Direct3D11.BlendState(d.Device, bsd);
            AddDisp(m_BlendStateAdditive);

            // Premultiplied is bound as the starting state; DrawModel chooses the blend state
            // again on every draw.
            m_Context.OutputMerger.BlendState = m_BlendStatePremultiplied;
        }

        private void SetInputLayout()
        {
            // Vertex layout: POSITION float3 at offset 0, TEXCOORD float2 at 12 and NORMAL float3
            // at 20, with AppendAligned placing each after the previous one, so one vertex takes
            // 32 bytes in slot 0.
            D3D11Device d = (D3D11Device)m_Device;

            //setup vs input layout
            SharpDX.Direct3D11.InputElement[] elements =    {
                new SharpDX.Direct3D11.InputElement ("POSITION",0,Format.R32G32B32_Float,0,0,SharpDX.Direct3D11.InputClassification.PerVertexData,0),
                new SharpDX.Direct3D11.InputElement ("TEXCOORD",0,Format.R32G32_Float,SharpDX.Direct3D11.InputElement.AppendAligned,0,SharpDX.Direct3D11.InputClassification.PerVertexData,0)
                ,new SharpDX.Direct3D11.InputElement ("NORMAL",0,Format.R32G32B32_Float,SharpDX.Direct3D11.InputElement.AppendAligned,0,SharpDX.Direct3D11.InputClassification.PerVertexData,0)
            };

            SharpDX.D3DCompiler.ShaderBytecode m_byteVS = (SharpDX.D3DCompiler.ShaderBytecode)m_VS.Tag;

            // The layout is checked against the vertex shader bytecode, so the element names and
            // formats must match that shader's input signature.
            SharpDX.Direct3D11.InputLayout il = new SharpDX.Direct3D11.InputLayout(d.Device, (byte[])m_byteVS, elements);
            AddDisp(il);

            m_Context.InputAssembler.InputLayout = il;
            // DrawModel overrides this topology with each vertex buffer's own Type.
            m_Context.InputAssembler.PrimitiveTopology = SharpDX.Direct3D.PrimitiveTopology.TriangleStrip;
        }

        private void SetupRasterizerState()
        {
            D3D11Device d = (D3D11Device)m_Device;

            SharpDX.Direct3D11.RasterizerStateDescription rsd = new SharpDX.Direct3D11.RasterizerStateDescription();
            // Front faces are clockwise (IsFrontCounterClockwise is false), so m_CullBack drops
            // counter-clockwise triangles; m_CullNone draws both windings.
            rsd.CullMode = CullMode.Back;
            rsd.FillMode = FillMode.Solid;
            rsd.IsDepthClipEnabled = true;
            rsd.IsScissorEnabled = false;
            rsd.IsMultisampleEnabled = true;
            rsd.IsFrontCounterClockwise = false;

            m_CullBack = new RasterizerState(d.Device, rsd);

            rsd.CullMode = CullMode.None;
            m_CullNone = new RasterizerState(d.Device, rsd);

            // No culling is the starting state; DrawModel switches per vertex buffer using its
            // CullBack flag.
            m_Context.Rasterizer.State = m_CullNone;

            AddDisp(m_CullBack);
            AddDisp(m_CullNone);
        }


        private void SetupDepthStencilState()
        {
            D3D11Device d = (D3D11Device)m_Device;

            //get a default stencil state
            SharpDX.Direct3D11.DepthStencilStateDescription dsd = new SharpDX.Direct3D11.DepthStencilStateDescription();

            // Default state: depth test LessEqual with depth writes on and stencil off. dsd keeps
            // these depth settings and BackFace for all three states; only IsStencilEnabled and
            // FrontFace change later.
            dsd.IsDepthEnabled = true;
            dsd.DepthWriteMask = SharpDX.Direct3D11.DepthWriteMask.All;
            dsd.DepthComparison = SharpDX.Direct3D11.Comparison.LessEqual;

            dsd.IsStencilEnabled = false;
            // Full 8-bit stencil read and write masks.
            dsd.StencilReadMask = 255;//0xff
            dsd.StencilWriteMask = 255;//0xff

            SharpDX.Direct3D11.DepthStencilOperationDescription dd = new SharpDX.Direct3D11.DepthStencilOperationDescription();
            dd.FailOperation = SharpDX.Direct3D11.StencilOperation.Keep;
            dd.DepthFailOperation = SharpDX.Direct3D11.StencilOperation.Keep;
            dd.PassOperation = SharpDX.Direct3D11.StencilOperation.Keep;
            dd.Comparison = SharpDX.Direct3D11.Comparison.Always;
 
            // Stencil operation if pixel is front-facing.
            dsd.FrontFace = dd;

            // Stencil operation if pixel is back-facing.
            dsd.BackFace = new SharpDX.Direct3D11.DepthStencilOperationDescription();
            dsd.BackFace.FailOperation = SharpDX.Direct3D11.StencilOperation.Keep;
            dsd.BackFace.DepthFailOperation = SharpDX.Direct3D11.StencilOperation.Keep;
            dsd.BackFace.PassOperation = SharpDX.Direct3D11.StencilOperation.Keep;
            // With stencil enabled in the later states, back-facing pixels fail the Never
            // comparison and are not drawn.
            dsd.BackFace.Comparison = SharpDX.Direct3D11.Comparison.Never;

            DepthStencilState dss = new SharpDX.Direct3D11.DepthStencilState(d.Device, dsd);
            AddDisp(dss);

            m_Context.OutputMerger.DepthStencilState = dss;
            m_DepthStencilDefault = dss;

            //setup masking depth stencil state
            dd.FailOperation = SharpDX.Direct3D11.StencilOperation.Zero;
            // Mask-writing state: each front-facing pixel passing depth increments the stencil
            // (clamped at the maximum), and a depth failure zeroes it. Comparison is still Always,
            // so the stencil test itself never fails.
            dd.DepthFailOperation = SharpDX.Direct3D11.StencilOperation.Zero;
            dd.PassOperation = SharpDX.Direct3D11.StencilOperation.IncrementAndClamp;

            dsd.IsStencilEnabled = true;

            dsd.FrontFace = dd;

            m_DepthStencilWrite = new SharpDX.Direct3D11.DepthStencilState(d.Device, dsd);
            AddDisp(m_DepthStencilWrite);

            //setup mask reading depth stencil state
            dd.FailOperation = SharpDX.Direct3D11.StencilOperation.Zero;
            // Mask-reading state: a pixel is drawn only where its stencil value is not equal to
            // the stencil reference, and a failing pixel has its stencil set to zero.
            dd.DepthFailOperation = SharpDX.Direct3D11.StencilOperation.Zero;
            dd.PassOperation = SharpDX.Direct3D11.StencilOperation.Keep;
            dd.Comparison = SharpDX.Direct3D11.Comparison.NotEqual;

            dsd.FrontFace = dd;

            m_DepthStencilRead = new SharpDX.Direct3D11.DepthStencilState(d.Device, dsd);
            AddDisp(m_DepthStencilRead);
        }

        private void SetupPixelBuffer()
        {
            var bd = new SharpDX.Direct3D11.BufferDescription();

            // Dynamic usage with CPU write access lets UpdatePixelBuffer map it with WriteDiscard;
            // three 16-byte vectors make 48 bytes, a multiple of 16 as constant buffers require.
            bd.Usage = SharpDX.Direct3D11.ResourceUsage.Dynamic;
            //three raw vectors in pixel buffer
            bd.SizeInBytes = System.Runtime.InteropServices.Marshal.SizeOf(typeof(SharpDX.Mathematics.Interop.RawVector4)) * 3;

            bd.BindFlags = SharpDX.Direct3D11.BindFlags.ConstantBuffer;
            bd.CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.Write;

            m_PixelBuffer = new SharpDX.Direct3D11.Buffer(m_Context.Device, bd);
            AddDisp(m_PixelBuffer);
        }

        /// <summary>
        /// WriteDiscard hands back fresh memory on each map, so the CPU does not wait on a draw
        /// still reading the old contents. The writes must stay in the settings, crop, feather
        /// order the 48-byte layout expects, and the buffer is rebound to slot 0 on each call.
        /// </summary>
        private void UpdatePixelBuffer(SharpDX.Mathematics.Interop.RawVector4 settings, SharpDX.Mathematics.Interop.RawVector4 crop, SharpDX.Mathematics.Interop.RawVector4 cropfeather)
        {
            SharpDX.DataStream ds = null;
            SharpDX.DataBox db = m_Context.MapSubresource(m_PixelBuffer, 0, SharpDX.Direct3D11.MapMode.WriteDiscard, SharpDX.Direct3D11.MapFlags.None, out ds);
            ds.Write(settings);
            ds.Write(crop);
            ds.Write(cropfeather);

            m_Context.UnmapSubresource(m_PixelBuffer, 0);

            m_Context.PixelShader.SetConstantBuffer(0, m_PixelBuffer);
        }

        /// <summary>
        /// Builds the projection and view from the stored aspect ratio, sets an identity world, and
        /// transposes all three so they match the transposed form DrawModel uploads. It also
        /// creates the matrix buffer sized to three RawMatrix values, 3*64 = 192 bytes.
        /// </summary>
        private void SetupMatrices()
        {
            float fovDegree = D3D11Helper.CreateProjectionDegrees(m_MatrixAspectRatio);
            float viewDistance = D3D11Helper.CreateProjectionDistance(fovDegree);

            m_Matrix.Projection = D3D11Helper.CreateProjectionMatrix(m_MatrixAspectRatio, fovDegree);
            m_Matrix.View = D3D11Helper.CreateViewMatrix(viewDistance);
            m_Matrix.World = SharpDX.Matrix.Identity;

            m_Matrix.Projection = SharpDX.Matrix.Transpose(m_Matrix.Projection);
            m_Matrix.View = SharpDX.Matrix.Transpose(m_Matrix.View);
            m_Matrix.World = SharpDX.Matrix.Transpose(m_Matrix.World);

            var md = new SharpDX.Direct3D11.BufferDescription();

            md.Usage = SharpDX.Direct3D11.ResourceUsage.Dynamic;
            md.SizeInBytes = System.Runtime.InteropServices.Marshal.SizeOf(typeof(MatrixBufferType));
            md.BindFlags = SharpDX.Direct3D11.BindFlags.ConstantBuffer;
            md.CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.Write;

            m_MatrixBuffer = new SharpDX.Direct3D11.Buffer(m_Context.Device, md);

            AddDisp(m_MatrixBuffer);
        }

        /// <summary>
        /// Copies the ColorF channels one by one into a Color4 and clears the whole render view;
        /// the viewport does not limit the clear.
        /// </summary>
        public override void Clear(GraphicsSurface s, ColorF c)
        {
            D3D11Surface ds = (D3D11Surface)s;
            
            SharpDX.Color4 ci = new SharpDX.Color4();
            ci.Red = c.R;
            ci.Green = c.G;
            ci.Blue = c.B;
            ci.Alpha = c.A;

            m_Context.ClearRenderTargetView(ds.RenderView, ci);
        }

        public override void EndRender()
        {
        }

        /// <summary>
        /// Draws one textured model. It scales the model to the view, picks sampler, blend, crop
        /// and mask settings, builds per-draw matrices from position, pan and zoom, then issues an
        /// indexed draw, bracketed by mask setup when writing a stencil mask.
        /// </summary>
        public override void DrawModel (GraphicsModelProperties props)
        {
            D3D11Surface im = (D3D11Surface)props.Surface;
            // A null surface returns before any pipeline state changes.
            if (im == null) return;

            D3D11RenderTarget rt = m_RenderTarget;

            // Depth is reset to 1.0 for every model, so depth testing only orders triangles within
            // this model. The stencil is left alone, so a mask written by an earlier draw survives
            // for later Read-mode draws.
            m_Context.ClearDepthStencilView(rt.DepthView, DepthStencilClearFlags.Depth, 1.0f, 0);

            GraphicsVector panzoom = m_RenderTarget.PanZoom;

            // Viewport size in zoomed units: an 800x600 viewport at zoom 2 gives 400x300. All
            // three dimensions are then divided by the zoomed height; with that viewport, a model
            // 150 pixels tall gets a Y scale of 150/300 = 0.5.
            GraphicsVector2 viewdim = new GraphicsVector2(m_TargetViewport.Width / panzoom.Z, m_TargetViewport.Height / panzoom.Z);
            props.Transform.SetOwnerScale(new GraphicsVector(
                props.Dimensions.X / viewdim.Y,
                props.Dimensions.Y / viewdim.Y,
                props.Dimensions.Z / viewdim.Y)
                );

            // The owner scale is applied before the transform resource is fetched; if that
            // resource is null the draw is skipped.
            D3D11Transform world = (D3D11Transform)props.Transform.GetResource();
            if (world == null) return;

            //set ps with texture
            m_Context.PixelShader.SetShaderResource(0, im.ShaderView);

            //update sampler state
            switch (props.Wrap)
            {
                // Wrap values without a case keep whichever sampler the previous draw bound.
                case GraphicsWrap.Clamp: m_Context.PixelShader.SetSampler(0, m_ClampSampler); break;
                case GraphicsWrap.Mirror: m_Context.PixelShader.SetSampler(0, m_MirrorSampler); break;
                case GraphicsWrap.Wrap: m_Context.PixelShader.SetSampler(0, m_WrapSampler); break;
            }

            //set blend state
            float targetPMA = 0.0f;
            float textureProcessAlpha = 0.0f;

            // targetPMA is 0 for a premultiplied target and 1 otherwise, and textureProcessAlpha
            // is 1 when the texture is not premultiplied. Both go to the pixel shader as settings
            // Y and Z.
            if (m_RenderTarget.AlphaType == GraphicsAlphaType.Premultiplied)
            {
                targetPMA = 0.0f;
                m_Context.OutputMerger.BlendState = m_BlendStatePremultiplied;
            }
            else
            {
                targetPMA = 1.0f;
                m_Context.OutputMerger.BlendState = m_BlendStateStraight;
            }


            textureProcessAlpha = (im.AlphaType != GraphicsAlphaType.Premultiplied) ? 1.0f : 0.0f;

            float comp = 0.0f;

            // Replace and Additive override the blend state chosen from the target's alpha type above.
            // comp is set only for Replace.
            if (props.CompositingMode == GraphicsCompositingMode.Replace)
            {
                // comp goes to the pixel shader as settings W.
                m_Context.OutputMerger.BlendState = m_BlendStateReplace;
                comp = 1.0f;
            }
            else if (props.CompositingMode == GraphicsCompositingMode.Additive)
            {
                m_Context.OutputMerger.BlendState = m_BlendStateAdditive;
            }

            // Without a usable crop, the full 0..1 rectangle and zero feather are sent.
            Vector4 rawcrop = m_DefaultCrop;
            Vector4 rawrcropfeather = Vector4.Zero;

            // Positive dimensions are required because the feather is divided by them below.
            if (props.Crop != null && props.Dimensions.X > 0 && props.Dimensions.Y > 0)
            {
                GraphicsRange crop = props.Crop.Range;
                GraphicsRange cropfeather = props.Crop.Feather;

                // The crop range is passed through unchanged, while the feather is converted from
                // pixels to a fraction of the model size; a feather X0 of 10 on a 200-wide model
                // becomes 0.05.
                rawcrop = new Vector4(crop.X0, crop.Y0, crop.X1, crop.Y1);
                rawrcropfeather = new Vector4(cropfeather.X0 / props.Dimensions.X, cropfeather.Y0 / props.Dimensions.Y, cropfeather.X1 / props.Dimensions.X, cropfeather.Y1 / props.Dimensions.Y);

                // Only the right and bottom feathers are capped at crop X1 and Y1; for example
                // crop X1 0.1 with feather X1 0.3 leaves the feather at 0.1.
                if ((rawcrop.Z - rawrcropfeather.Z) < 0) rawrcropfeather.Z = rawcrop.Z;
                if ((rawcrop.W - rawrcropfeather.W) < 0) rawrcropfeather.W = rawcrop.W;
            }

            //update pixel buffer
            var mode = props.Opacity;
            // Opacity goes to the pixel shader as settings X, and is forced to 1 while writing a
            // mask.
            if (props.MaskMode == GraphicsMaskMode.Write) mode = 1.0f;

            UpdatePixelBuffer(new Vector4(mode, targetPMA, textureProcessAlpha, comp), rawcrop, rawrcropfeather);

            var y = props.Location.Y;
            var x = props.Location.X;

            // Panning moves the location before conversion to clip space.
            x -= panzoom.X;
            y -= panzoom.Y;

            var h = props.Dimensions.X;
            var v = props.Dimensions.Y;

            //need to shift based on viewport
            var th = -1.0f + (h + x * 2.0f) / m_TargetViewport.Width;
            // Same conversion for y, with the sign flipped because clip-space y points up; height
            // 600, y 0, v 100 gives 1 - 100/600 ≈ 0.833.
            var tv = 1.0f - (v + y * 2.0f) / m_TargetViewport.Height;

            // The depth offset is the location's Z in units of the viewport height.
            var td = props.Location.Z / m_TargetViewport.Height;

            // Both offsets scale with zoom, so the model stays in place under a zoom centred on
            // the pan point.
            th *= panzoom.Z;
            tv *= panzoom.Z;

            //Matrices
            MatrixBufferType td1 = m_Matrix;

            //set the correct world transform
            td1.World = world.Matrix; //transforms are a special case since we don't know their size

            // td1 is a struct copy of m_Matrix, so the world and projection edits below affect
            // only this draw. The aspect ratio comes from the viewport unless props.AspectRatio is
            // positive and different.
            float matrixaspect = m_TargetViewport.Width / m_TargetViewport.Height;

            if ((props.AspectRatio > 0) && (props.AspectRatio != (m_TargetViewport.Width / m_TargetViewport.Height)))
            {
                matrixaspect = props.AspectRatio;
            }

            //if customer matrix aspect ratio has changed recompute perspective matrix
            if (matrixaspect != m_MatrixAspectRatio)
            {
                // Projection and view are rebuilt only when the aspect ratio differs from the
                // cached one, and the result is written back to m_Matrix so later draws at the
                // same ratio reuse it.
                float ad = D3D11Helper.CreateProjectionDegrees(matrixaspect);

                td1.Projection = SharpDX.Matrix.Transpose(D3D11Helper.CreateProjectionMatrix(matrixaspect, ad));
                td1.View = SharpDX.Matrix.Transpose(D3D11Helper.CreateViewMatrix(D3D11Helper.CreateProjectionDistance(ad)));

                m_Matrix.Projection = td1.Projection;
                m_Matrix.View = td1.View;

                m_MatrixAspectRatio = matrixaspect;
            }

            //set tex transform
            if (props.Perspective == GraphicsPerspective.Centered)
            {
                // Centered: the offset is a world translation, with x scaled by the aspect ratio,
                // so the model is moved before view and projection.
                td1.World = SharpDX.Matrix.Multiply(td1.World, SharpDX.Matrix.Translation(th * matrixaspect, tv, td));
            }
            else
            {
                // Otherwise only depth goes into the world. The xy offset multiplies the
                // untransposed projection by a translation, adding th*w and tv*w to clip x and y;
                // after the divide by w the model shifts by exactly th and tv in screen space at
                // any depth.
                td1.World = SharpDX.Matrix.Multiply(td1.World, SharpDX.Matrix.Translation(0.0f, 0.0f, td));

                td1.Projection = SharpDX.Matrix.Transpose(td1.Projection);
                td1.Projection = SharpDX.Matrix.Multiply(td1.Projection, SharpDX.Matrix.Translation(th, tv, 0));
                td1.Projection = SharpDX.Matrix.Transpose(td1.Projection);
            }

            // The world is transposed last so all three uploaded matrices share the transposed
            // layout.
            td1.World = SharpDX.Matrix.Transpose(td1.World);

            UploadMatrix(td1);

            D3D11VertexBuffer vb = (D3D11VertexBuffer)props.Buffer;

            // Culling follows the vertex buffer's CullBack flag.
            if (vb.CullBack) m_Context.Rasterizer.State = m_CullBack;
            else m_Context.Rasterizer.State = m_CullNone;

            // Read limits drawing to the stencil mask, Write sends this draw into the stencil
            // only, and any other mode uses plain depth testing.
            if (props.MaskMode == GraphicsMaskMode.Read) {
                m_Context.OutputMerger.DepthStencilState = m_DepthStencilRead;
            }
            else if (props.MaskMode == GraphicsMaskMode.Write)
            {
                BeginDrawMask();
            }
            else
            {
                m_Context.OutputMerger.DepthStencilState = m_DepthStencilDefault;
            }

            // Topology, vertex binding and 32-bit index buffer all come from the model's buffer;
            // Count is the number of indices drawn.
            m_Context.InputAssembler.PrimitiveTopology = vb.Type;
            m_Context.InputAssembler.SetVertexBuffers(0, vb.Binding);
            m_Context.InputAssembler.SetIndexBuffer(vb.Index, SharpDX.DXGI.Format.R32_UInt, 0);

            m_Context.DrawIndexed(vb.Count, 0, 0);

            // Restores the colour target and default depth state after a mask draw.
            if (props.MaskMode == GraphicsMaskMode.Write)
            {
                EndDrawMask();
            }
        }
        /// <summary>
        /// Submits commands queued on the context to the GPU without waiting for them to finish.
        /// </summary>
        public override void Flush()
        {
            m_Context.Flush();
        }

        /// <summary>
        /// Copies the whole texture; Direct3D requires both textures to have the same size and a
        /// compatible format.
        /// </summary>
        public override void CopySurface(GraphicsSurface src, GraphicsSurface dst)
        {
            D3D11Surface srcsurface = (D3D11Surface)src;
            D3D11Surface dstsurface = (D3D11Surface)dst;

            m_Context.CopyResource(srcsurface.Texture, dstsurface.Texture);
        }

        /// <summary>
        /// Copies a box from the source's top-left corner, sized to the destination, into the
        /// destination at 0,0; Back = 1 selects the single depth slice of a 2D texture. A 640x480
        /// destination receives the source's top-left 640x480 pixels.
        /// </summary>
        public void CopySurfaceRegion(GraphicsSurface src, GraphicsSurface dst)
        {
            D3D11Surface srcsurface = (D3D11Surface)src;
            D3D11Surface dstsurface = (D3D11Surface)dst;

            SharpDX.Direct3D11.ResourceRegion rr = new SharpDX.Direct3D11.ResourceRegion();

            rr.Top = 0;
            rr.Front = 0;
            rr.Left = 0;
            rr.Back = 1;
            rr.Right = dst.Size.Width;
            rr.Bottom = dst.Size.Height;

            m_Context.CopySubresourceRegion(srcsurface.Texture, 0, rr, dstsurface.Texture, 0, 0, 0, 0);
        }
        /// <summary>
        /// Maps the matrix buffer with WriteDiscard, writes the whole struct, unmaps, and rebinds
        /// it to vertex shader slot 0; SetupMatrices must have created the buffer first.
        /// </summary>
        private void UploadMatrix(MatrixBufferType m)
        {
            SharpDX.DataStream ds = null;
            m_Context.MapSubresource(m_MatrixBuffer, 0, SharpDX.Direct3D11.MapMode.WriteDiscard, SharpDX.Direct3D11.MapFlags.None, out ds);
            ds.Write(m); m_Context.UnmapSubresource(m_MatrixBuffer, 0);

            //load VS constant buffer
            m_Context.VertexShader.SetConstantBuffer(0, m_MatrixBuffer);
        }
        /// <summary>
        /// Field order World, View, Projection sets the constant buffer layout: three 64-byte
        /// matrices, 192 bytes in all.
        /// </summary>
        private struct MatrixBufferType
        {
            public SharpDX.Mathematics.Interop.RawMatrix World;
            public SharpDX.Mathematics.Interop.RawMatrix View;
            public SharpDX.Mathematics.Interop.RawMatrix Projection;
        }
               
        //no need to implement these use D2DSurface instead
        public override void DrawBitmap(GraphicsBitmapProperties props)
        {
        }

        /// <summary>
        /// Empty; target binding and clearing happen in BeginCompose.
        /// </summary>
        public override void BeginRender(GraphicsSurface s)
        {
        }

        /// <summary>
        /// Binds a target for drawing. For a proxy, it copies the proxy's pan/zoom, background and
        /// viewport size onto its multisample target and draws there instead. The chosen target is
        /// cleared to its background colour, its depth is reset to 1.0, and depth and colour views
        /// are bound.
        /// </summary>
        public override void BeginCompose(GraphicsRenderTarget rt)
        {
            m_Composing = true;

            D3D11Device d = (D3D11Device)m_Device;
            D3D11RenderTarget ds = (D3D11RenderTarget)rt;

            //if this is a proxy, we need to draw to the proxy multisample
            if (ds.Proxy == true)
            {
                m_ProxyRenderTarget = (D3D11RenderTarget)rt;
                rt = ds.MultiSampleRenderTarget;

                //set other props to match
                rt.SetPanZoom(m_ProxyRenderTarget.PanZoom);
                rt.BackgroundColor = m_ProxyRenderTarget.BackgroundColor;
                rt.ViewPortSize = m_ProxyRenderTarget.ViewPortSize;
            }
            else
            {
                m_ProxyRenderTarget = null;
            }

            Clear(rt.Surface, rt.BackgroundColor);

            D3D11RenderTarget drt = (D3D11RenderTarget)rt;
            m_Context.ClearDepthStencilView(drt.DepthView, DepthStencilClearFlags.Depth, 1.0f, 0);

            D3D11Surface surface = (D3D11Surface)drt.Surface;
            m_Context.OutputMerger.SetTargets(drt.DepthView, surface.RenderView);

            //set viewport we'll do this dynamically later as well

            //check for empty viewport size
            GraphicsSize vp = drt.ViewPortSize;
            // An empty viewport size falls back to the surface size, so a 1280x720 surface with no
            // viewport set gets a 1280x720 viewport.
            if (vp == GraphicsSize.Empty) vp = surface.Size;


            // Setup the viewport for rendering.
            m_TargetViewport = new SharpDX.Mathematics.Interop.RawViewportF();
            // MinDepth stays 0 and MaxDepth is 1, covering the full depth range.
            m_TargetViewport.X = 0;
            m_TargetViewport.Y = 0;
            m_TargetViewport.Width = vp.Width;
            m_TargetViewport.Height = vp.Height;
            m_TargetViewport.MaxDepth = 1.0f;

            //Create the viewport.
            m_Context.Rasterizer.SetViewports(new List<SharpDX.Mathematics.Interop.RawViewportF>() { m_TargetViewport }.ToArray());

            // In the proxy case this stores the multisample target, which DrawModel and the mask
            // methods then use.
            m_RenderTarget = (D3D11RenderTarget)rt;
        }

        public override void EndCompose()
        {
            // Resolves the multisample drawing into the proxy's surface and clears the proxy, so
            // the next BeginCompose starts without one.
            if (m_ProxyRenderTarget != null)
            {
                CopyRenderTarget(m_RenderTarget, m_ProxyRenderTarget.Surface);
                m_ProxyRenderTarget = null;
            }

            m_Composing = false;
        }

        public override void DrawText(GraphicsText t, float x, float y)
        {
            //nothing todo
        }

        public override void DrawRectangle(GraphicsRectangleProperties props)
        {
            //nothing todo
        }

        public override void FillRectangle(GraphicsRectangleProperties props)
        {
            //nothing todo
        }

        public override GraphicsRenderTarget CreateRenderTarget(GraphicsRenderTargetProperties props)
        {
            // Targets created through the public method are always proxies, so they are drawn
            // through a multisample target and resolved in EndCompose.
            return CreateRenderTargetInternal(props, true);
        }

        /// <summary>
        /// The proxy flag is passed to both surface creation and the render target constructor.
        /// </summary>
        internal GraphicsRenderTarget CreateRenderTargetInternal(GraphicsRenderTargetProperties props, bool proxy)
        {
            GraphicsSurface surface = ((D3D11Device)m_Device).CreateSurfaceInternal(GraphicsSurfaceProperties.Create(props), proxy);
            return new D3D11RenderTarget((D3D11Device)m_Device, (D3D11Surface)surface, props.Quality, props.AlphaType, proxy);
        }

        /// <summary>
        /// Collapses subresource 0 of the multisampled source texture into subresource 0 of the
        /// destination texture.
        /// </summary>
        public void CopyRenderTarget(GraphicsRenderTarget src, GraphicsSurface dst)
        {
            D3D11Surface srcsurface = (D3D11Surface)src.Surface;
            D3D11Surface dstsurface = (D3D11Surface)dst;
            // ResolveSubresource needs an explicit format that both textures accept. Only the
            // RGBA64 pixel format picks the 16-bit format; every other pixel format resolves as
            // B8G8R8A8_UNorm.
            Format format = Format.B8G8R8A8_UNorm;
            if (dst.Properties.PixelFormat == GraphicsPixelFormat.RGBA64)
                format = Format.R16G16B16A16_UNorm;

            m_Context.ResolveSubresource(srcsurface.Texture, 0, dstsurface.Texture, 0, format);
        }

        

        public override void DrawEllipse(GraphicsEllipseProperties props)
        {            
        }

        public override void DrawLine(GraphicsLineProperties props)
        {
           
        }

        public override void FillEllipse(GraphicsEllipseProperties props)
        {
            
        }
        
        public override void DrawEffect(GraphicsDrawEffectProperties props)
        {
        }

        /// <summary>
        /// Switches to the stencil-writing state and clears the stencil to 0; depth is untouched
        /// because only the Stencil flag is given. Binding the depth view with a null render view
        /// means the mask draw writes stencil and depth but no colour. Clearing on each call keeps
        /// only the latest mask.
        /// </summary>
        private void BeginDrawMask()
        {
            m_Context.OutputMerger.DepthStencilState = m_DepthStencilWrite;

            //clear the stencil buffer
            D3D11RenderTarget rt = m_RenderTarget;
            m_Context.ClearDepthStencilView(rt.DepthView, DepthStencilClearFlags.Stencil, 0.0f, 0);

            D3D11Surface surface = (D3D11Surface)rt.Surface;
            SharpDX.Direct3D11.RenderTargetView rtv = null;

            m_Context.OutputMerger.SetTargets(rt.DepthView, rtv); 
        }

        /// <summary>
        /// Restores default depth testing and rebinds the colour view; the stencil contents remain
        /// for later Read-mode draws.
        /// </summary>
        private void EndDrawMask()
        {
            m_Context.OutputMerger.DepthStencilState = m_DepthStencilDefault;

            D3D11RenderTarget rt = m_RenderTarget;

            D3D11Surface surface = (D3D11Surface)rt.Surface;
            m_Context.OutputMerger.SetTargets(rt.DepthView, surface.RenderView); 
        }

        public override void DrawFillShape(GraphicsDrawShapeProperties props)
        {
        }
    }
}

/*
 * Wraps one Direct2D effect for the engine's effect pipeline. SetInput connects the input image,
 * or for Reflection an intermediate surface, and then Resize sets the flip, skew or reflection
 * matrix from that input's rectangle. GetOutput returns the effect's output, passed through a
 * translate effect when the offset is non-zero. For Reflection, Render redraws the source through
 * a depth opacity mask into the surface the effect reads, and the effect then mirrors it. SetInput
 * must come before Render and before GetOutput with a non-zero offset, since both read fields that
 * SetInput sets.
 */
using System;
using GraphicsEngine;
using Direct2D1 = SharpDX.Direct2D1;

namespace D2DEngine
{
    /// <summary>
    /// Wraps one Direct2D effect; when the offset is non-zero it chains a 2D affine transform
    /// effect after it, and for Reflection it owns the surfaces, bitmap and brush used to draw the
    /// faded mirror.
    /// </summary>
    public class D2D1Effect : GraphicsEffectResource
    {
        private Direct2D1.Effect m_Effect;
        private D2D1EffectSurface m_Input;
        private D2D1Device m_Device;
        /// <summary>
        /// Created by GetOutput only while m_Offset is non-zero, and disposed again once the offset
        /// is zero.
        /// </summary>
        private Direct2D1.Effect m_Translate;
        /// <summary>
        /// Starts as the properties' offset; for Reflection it is replaced by that offset plus the
        /// input rectangle's origin.
        /// </summary>
        private GraphicsVector2 m_Offset;
        /// <summary>
        /// The surface returned by the latest GetOutput; the next call or disposal releases it.
        /// </summary>
        private D2D1EffectSurface m_Output;
        /// <summary>
        /// Render target that receives the masked copy; m_ReflectionOutput wraps it as the effect's
        /// real input.
        /// </summary>
        private D2D1Surface m_ReflectionSurface;
        private D2D1EffectSurface m_ReflectionOutput;
        /// <summary>
        /// Receives an unmasked draw of the source; m_ReflectionBitmap and m_ReflectionBrush are
        /// built over it.
        /// </summary>
        private D2D1Surface m_ReflectionInput;
        private D2D1Bitmap m_ReflectionBitmap;
        private D2D1BitmapBrush m_ReflectionBrush;
        private GraphicsRectangleF m_ReflectionRectangle;
        /// <summary>
        /// The caller's original input, set only by a Reflection SetInput; Render does work only
        /// when it is non-null.
        /// </summary>
        private D2D1EffectSurface m_ReflectionSource;

        public SharpDX.Direct2D1.Effect Effect
        {
            get { return m_Effect; }
        }
        public D2D1Effect(GraphicsDevice d, SharpDX.Direct2D1.Effect effect, GraphicsEffectProperties props)
            : base(props)
        {
            m_Effect = effect;
            // Throws InvalidCastException if the device is not a D2D1Device.
            m_Device = (D2D1Device)d;
            m_Offset = props.Offset;
        }

        protected override void DisposeInternal()
        {
            if (m_Effect != null)
            {
                m_Effect.Dispose();
                m_Effect = null;
            }
            if (m_Translate != null)
            {
                m_Translate.Dispose();
                m_Translate = null;
            }
            if (m_Output != null)
            {
                m_Output.Dispose();
                m_Output = null;
            }
            // m_Input and m_ReflectionSource are not disposed here.
            ClearReflection();
            base.DisposeInternal();
        }

        /// <summary>
        /// For Reflection the effect reads from an intermediate surface instead of src, and src
        /// itself becomes the source drawn by Render.
        /// </summary>
        public override void SetInput(int index, GraphicsEffectSurface src)
        {
            if (m_Properties.Type==GraphicsEffectType.Reflection)
            {
                src = CreateReflectionOutput((D2D1EffectSurface)src);
            }
            m_Input = (D2D1EffectSurface)src;
            m_Effect.SetInput(index, m_Input.Image, true);
            // Resize reads the new input's rectangle, so the flip and skew matrices follow the
            // input's size.
            Resize();
        }
        public override GraphicsEffectSurface GetOutput()
        {
            SharpDX.Direct2D1.Image img = null;
            img = m_Effect.Output;
            // The translate effect is created lazily and dropped when the offset returns to zero,
            // so the effect chain changes only as needed.
            if (m_Offset != GraphicsVector2.Zero)
            {
                if (m_Translate == null)
                {
                    m_Translate = m_Device.Create2DAffineTransformEffect();
                }
            }
            else
            {
                if (m_Translate != null)
                {
                    m_Translate.Dispose();
                    m_Translate = null;
                }
            }
            if (m_Translate != null)
            {
                m_Input.GetRectangle();
                m_Translate.SetInput(0, img, true);
                // Only the local reference is released; the image stays connected as the translate
                // effect's input.
                img.Dispose();
                img = null;
                SharpDX.Matrix3x2 mat = new SharpDX.Matrix3x2();
                // With an offset of (5, -3) the output is moved 5 right and 3 up.
                D2D1Helper.D2D1MakeTranslationMatrix(m_Offset.X, m_Offset.Y, ref mat);
                SetEffectMatrix(m_Translate, mat);
                img = m_Translate.Output;
            }
            // Each call disposes the surface from the previous call, so callers must not keep
            // using an earlier result.
            if (m_Output != null)
            {
                m_Output.Dispose();
                m_Output = null;
            }
            // The empty rectangle makes the new surface ask the context for its bounds on first
            // use, and the surface takes ownership of img.
            m_Output = new D2D1EffectSurface((D2D1Context)m_Device.GetContext(), img, new GraphicsRectangleF(), true);
            return m_Output;
        }

        private D2D1EffectSurface CreateReflectionOutput(D2D1EffectSurface input)
        {
            // Releases any earlier reflection resources, so calling SetInput again rebuilds them
            // at the new size.
            ClearReflection();
            GraphicsRectangleF rec = input.GetRectangle();
            GraphicsSurfaceProperties p = new GraphicsSurfaceProperties();
            // Sizes are rounded with Math.Round (banker's rounding: 50.5 gives 50, 99.6 gives
            // 100); checked makes an out-of-range size throw OverflowException.
            p.Size = checked(new GraphicsSize((int)Math.Round(rec.Width), (int)Math.Round(rec.Height)));
            p.Type = GraphicsSurfaceType.RenderTarget;
            p.PixelFormat = GraphicsPixelFormat.BGRA;
            // With an offset of (0, 10) and an input at (20, 30), the output is translated by (20,
            // 40), placing the mirror at the source's position.
            m_Offset.X = m_Properties.Offset.X + rec.X;
            m_Offset.Y = m_Properties.Offset.Y + rec.Y;
            m_ReflectionSource = input;
            m_ReflectionSurface = (D2D1Surface)m_Device.CreateSurface(p);
            m_ReflectionInput = (D2D1Surface)m_Device.CreateSurface(p);
            // The bitmap and the brush read m_ReflectionInput, so whatever RenderReflection draws
            // there is what the mask fill paints.
            m_ReflectionBitmap = (D2D1Bitmap)m_Device.CreateBitmap(m_ReflectionInput);
            GraphicsBrushProperties brProperties = new GraphicsBrushProperties();
            m_ReflectionBrush = m_Device.CreateBitmapBrushInternal(m_ReflectionBitmap, brProperties);
            // Positioned at the origin because the reflection surfaces are local to the input; its
            // placement comes from m_Offset.
            m_ReflectionRectangle = new GraphicsRectangleF(0, 0, rec.Width, rec.Height);
            m_ReflectionOutput = (D2D1EffectSurface)m_Device.CreateEffectsSurface(m_ReflectionSurface);
            return m_ReflectionOutput;
        }
        private void ClearReflection()
        {
            if (m_ReflectionSurface != null)
            {
                m_ReflectionSurface.Dispose();
                m_ReflectionSurface = null;
            }
            if (m_ReflectionOutput != null)
            {
                m_ReflectionOutput.Dispose();
            }
            if (m_ReflectionBitmap != null)
            {
                m_ReflectionBitmap.Dispose();
                m_ReflectionBitmap=null;
            }
            if (m_ReflectionBrush != null)
            {
                m_ReflectionBrush.Dispose();
                m_ReflectionBrush = null;
            }
            if (m_ReflectionInput != null)
            {
                m_ReflectionInput.Dispose();
                m_ReflectionInput = null;
            }
        }
        private void RenderReflection()
        {
            D2D1Context ctx = (D2D1Context)m_Device.GetContext();
            // Clearing to transparent keeps the previous frame's masked pixels out of the new
            // fill.
            ctx.Clear(m_ReflectionSurface, ColorF.Transparent);
            GraphicsDrawEffectProperties p = new GraphicsDrawEffectProperties();
            p.Surface = m_ReflectionSource;
            // First pass: draws the source into m_ReflectionInput, the image behind
            // m_ReflectionBrush.
            ctx.BeginRender(m_ReflectionInput);
            ctx.DrawEffect(p);
            ctx.EndRender();
            // Second pass: the mask for the configured depth fades the brushed copy as it is
            // filled into the surface the effect reads.
            D2D1Bitmap opacityMask = m_Device.GetOpacityMask(m_Properties.Depth);
            ctx.BeginRender(m_ReflectionSurface);
            ctx.FillOpacityMask(opacityMask, m_ReflectionBrush, m_ReflectionRectangle);
            ctx.EndRender();
        }
        public override void Render()
        {
            if (m_ReflectionSource != null)
            {
                RenderReflection();
            }
        }
        protected void Resize()
        {
            // Only the width and height are used; the matrices work in the input's local space.
            GraphicsRectangleF rec = m_Input.GetRectangle();
            switch (m_Properties.Type)
            {
                case GraphicsEffectType.Skew:
                    SharpDX.Mathematics.Interop.RawMatrix3x2 mat = new SharpDX.Mathematics.Interop.RawMatrix3x2();
                    SharpDX.Mathematics.Interop.RawVector2 ctr = new SharpDX.Mathematics.Interop.RawVector2();
                    // The skew pivots on the input's centre plus CenterOffset: width 200, height
                    // 100 and offset (10, 0) give (110, 50).
                    ctr.X = rec.Width / 2 + m_Properties.CenterOffset.X;
                    ctr.Y = rec.Height / 2 + m_Properties.CenterOffset.Y;
                    // The X angle is negated before being passed to MakeSkewMatrix.
                    SharpDX.Direct2D1.D2D1.MakeSkewMatrix(-m_Properties.Angle.X, m_Properties.Angle.Y, ctr, out mat);
                    SetEffectMatrix(m_Effect, (SharpDX.Matrix3x2)mat);
                    break;
                case GraphicsEffectType.FlipY:
                    {
                        SharpDX.Matrix rot = SharpDX.Matrix.RotationX(SharpDX.MathUtil.Pi);
                        var transl = SharpDX.Matrix.Translation(0, -rec.Height, 0);
                        SharpDX.Matrix tot = new SharpDX.Matrix();
                        // Translate, then rotate π about X: y becomes h − y, so with h = 100 row 0
                        // moves to 100 and row 100 to 0.
                        tot = transl * rot;
                        SetEffectMatrix(m_Effect, tot);
                        break;
                    }
                case GraphicsEffectType.FlipX:
                    SharpDX.Matrix roty = SharpDX.Matrix.RotationY(SharpDX.MathUtil.Pi);
                    // Translate, then rotate π about Y: x becomes w − x, so with w = 80 column 0
                    // moves to 80.
                    var translx = SharpDX.Matrix.Translation(-rec.Width, 0, 0);
                    SharpDX.Matrix tota = new SharpDX.Matrix();
                    tota = translx * roty;
                    SetEffectMatrix(m_Effect, tota);
                    break;
                case GraphicsEffectType.Reflection:
                    {
                        SharpDX.Matrix rot = SharpDX.Matrix.RotationX(SharpDX.MathUtil.Pi);
                        // y becomes 2h − y, so with h = 100 the image occupies 100 to 200,
                        // mirrored directly below the original.
                        var transl = SharpDX.Matrix.Translation(0, -rec.Height * 2, 0);
                        SharpDX.Matrix tot = new SharpDX.Matrix();
                        tot = transl * rot;
                        SetEffectMatrix(m_Effect, tot);
                        break;
                    }
            }
        }
        private void SetEffectMatrix(SharpDX.Direct2D1.Effect e, SharpDX.Matrix3x2 m)
        {
            // The matrix is copied into unmanaged memory, passed by pointer to SetValue and freed
            // immediately after; skew and translate use this 3x2 form.
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Runtime.InteropServices.Marshal.SizeOf(m));
            System.Runtime.InteropServices.Marshal.StructureToPtr(m, ptr, false);
            e.SetValue(2, Direct2D1.PropertyType.Matrix3x2, ptr, System.Runtime.InteropServices.Marshal.SizeOf(m));
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
        }
        private void SetEffectMatrix(SharpDX.Direct2D1.Effect e, SharpDX.Matrix m)
        {
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Runtime.InteropServices.Marshal.SizeOf(m));
            System.Runtime.InteropServices.Marshal.StructureToPtr(m, ptr, false);
            // Flips and reflection use this overload, which writes a 4x4 matrix to the same
            // property index.
            e.SetValue(2, Direct2D1.PropertyType.Matrix4x4, ptr, System.Runtime.InteropServices.Marshal.SizeOf(m));
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
        }
    }
}

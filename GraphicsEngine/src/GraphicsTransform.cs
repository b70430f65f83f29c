/*
 * Keeps pan, scale, rotation and rotation origin as named vector properties. Per-axis float
 * accessors read a whole vector, change one component and write the vector back through the
 * property setter. Rotation is stored as passed through DegreesToRadians and read back through
 * RadiansToDegrees. CreateResource copies the four vectors plus the owner scale and center offset
 * into a GraphicsTransformProperties for the device. SetOwnerScale and SetCenterOffset invalidate
 * only when their value changes.
 */
using System;
using System.ComponentModel;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
	[GraphicsXMLAttribute("Transform", true)]
	public class GraphicsTransform : GraphicsResourceProperties
	{
		public GraphicsObject Object { get; set; }
		public const string SCALE_PROPERTY = "Scale";
		public const string PAN_PROPERTY = "Pan";
		public const string ROTATE_PROPERTY = "Rotate";
		public const string ROTATE_ORIGIN_PROPERTY = "RotateOrigin";
		protected GraphicsVector m_OwnerScale;
		protected GraphicsVector m_CenterOffset;

		public float PanX
		{
			get
			{
				return Pan.X;
			}
			set
			{
				// Every per-axis setter rewrites the whole Pan vector through SetPropertyVector,
				// so single-axis edits take the same path as whole-vector assignments.
				GraphicsVector gv = Pan;
				gv.X = value;
				Pan = gv;
			}
		}
		public float PanY
		{
			get
			{
				return Pan.Y;
			}
			set
			{
				GraphicsVector gv = Pan;
				gv.Y = value;
				Pan = gv;
			}
		}
		public float PanZ
		{
			get
			{
				return Pan.Z;
			}
			set
			{
				GraphicsVector gv = Pan;
				gv.Z = value;
				Pan = gv;
			}
		}
		public float RotateX
		{
			get
			{
				return GraphicsHelper.RadiansToDegrees(Rotate.X);
			}
			set
			{
				GraphicsVector gv = Rotate;
				// The value is given in degrees and converted before storing; the matching getter
				// converts it back for display.
				gv.X = GraphicsHelper.DegreesToRadians(value);
				Rotate = gv;
			}
		}
		public float RotateY
		{
			get
			{
				return GraphicsHelper.RadiansToDegrees(Rotate.Y);
			}
			set
			{
				GraphicsVector gv = Rotate;
				gv.Y = GraphicsHelper.DegreesToRadians(value);
				Rotate = gv;
			}
		}
		public float RotateZ
		{
			get
			{
				return GraphicsHelper.RadiansToDegrees(Rotate.Z);
			}
			set
			{
				GraphicsVector gv = Rotate;
				gv.Z = GraphicsHelper.DegreesToRadians(value);
				Rotate = gv;
			}
		}
		public float ScaleX
		{
			get
			{
				return Scale.X;
			}
			set
			{
				GraphicsVector gv = Scale;
				gv.X = value;
				Scale = gv;
			}
		}
		public float ScaleY
		{
			get
			{
				return Scale.Y;
			}
			set
			{
				GraphicsVector gv = Scale;
				gv.Y = value;
				Scale = gv;
			}
		}
		public float ScaleZ
		{
			get
			{
				return Scale.Z;
			}
			set
			{
				GraphicsVector gv = Scale;
				gv.Z = value;
				Scale = gv;
			}
		}
		public float RotateOriginX
		{
			get
			{
				return RotateOrigin.X;
			}
			set
			{
				GraphicsVector gv = RotateOrigin;
				gv.X = value;
				RotateOrigin = gv;
			}
		}
		public float RotateOriginY
		{
			get
			{
				return RotateOrigin.Y;
			}
			set
			{
				GraphicsVector gv = RotateOrigin;
				gv.Y = value;
				RotateOrigin = gv;
			}
		}
		public float RotateOriginZ
		{
			get
			{
				return RotateOrigin.Z;
			}
			set
			{
				GraphicsVector gv = RotateOrigin;
				gv.Z = value;
				RotateOrigin = gv;
			}
		}
		
		/// <summary>
		/// Hidden from property grids, which show the per-axis float properties instead.
		/// </summary>
		[Browsable(false)]
		public GraphicsVector Pan
		{
			get
			{
				return GetPropertVector(PAN_PROPERTY);
			}
			set
			{
				SetPropertyVector(PAN_PROPERTY, value);
			}
		}
		
		[Browsable(false)]
		public GraphicsVector Rotate
		{
			get
			{
				return GetPropertVector(ROTATE_PROPERTY);
			}
			set
			{
				SetPropertyVector(ROTATE_PROPERTY, value);
			}
		}

		[Browsable(false)]
		public GraphicsVector RotateOrigin
		{
			get
			{
				return GetPropertVector(ROTATE_ORIGIN_PROPERTY);
			}
			set
			{
				SetPropertyVector(ROTATE_ORIGIN_PROPERTY, value);
			}
		}
		
		[Browsable(false)]
		public GraphicsVector Scale
		{
			get
			{
				return GetPropertVector(SCALE_PROPERTY);
			}
			set
			{
				SetPropertyVector(SCALE_PROPERTY, value);
			}
		}
		
		protected override GraphicsResource CreateResource()
		{
			// Captures the current values at creation time. Later changes reach the device only
			// when a new resource is created.
			GraphicsTransformProperties tp = new GraphicsTransformProperties();
			tp.Scale = Scale;
			tp.OwnerScale = m_OwnerScale;
			tp.Pan = Pan;
			tp.Rotate = Rotate;
			tp.RotateOrigin = RotateOrigin;
			tp.CenterOffset = m_CenterOffset;
			
			return m_Composition.Device.CreateTransform(tp);
		}

		public override object Clone()
		{
			// Only the four stored vectors are copied. The owner scale and center offset start at
			// their defaults, and Object is left null.
			GraphicsTransform trs = new GraphicsTransform(m_Composition);
			trs.Pan = Pan;
			trs.Scale = Scale;
			trs.RotateOrigin = RotateOrigin;
			trs.Rotate = Rotate;
			return trs;
		}

		public GraphicsTransform(GraphicsCompositionBase c) : base(c)
		{
			m_OwnerScale = new GraphicsVector(1F, 1F, 1F);
			m_CenterOffset = new GraphicsVector(0F, 0F, 0F);
			// Defaults are unit scale, zero pan and zero rotation.
			AddProperty(SCALE_PROPERTY, new GraphicsVector(1F, 1F, 1F));
			AddProperty(PAN_PROPERTY, GraphicsVector.Zero);
			AddProperty(ROTATE_PROPERTY, GraphicsVector.Zero);
			//	Default Center
			AddProperty(ROTATE_ORIGIN_PROPERTY, new GraphicsVector(0F, 0F, -1F));
		}

		protected override void DisposeInternal()
		{
			// Drops the object reference before base disposal.
			Object = null;
			base.DisposeInternal();
		}
		
		public void SetOwnerScale(GraphicsVector scale)
		{
			// Equal vectors skip Invalidate, so reapplying the same scale does nothing.
			if ((m_OwnerScale != scale))
			{
				m_OwnerScale = scale;
				Invalidate();
			}
		}

		public void SetCenterOffset(GraphicsVector offset)
		{
			if ((m_CenterOffset != offset))
			{
				m_CenterOffset = offset;
				Invalidate();
			}
		}

		public override string ToString()
		{
			GraphicsVector pan = this.Pan;
			GraphicsVector scale = this.Scale;
			GraphicsVector rotate = this.Rotate;
			GraphicsVector rotateOrigin = this.RotateOrigin;
			// Pan and scale appear as stored, and rotation appears in degrees through the per-axis
			// getters.
			return "{PanX=" + Conversions.ToString(pan.X) + ",PanY=" + Conversions.ToString(pan.Y) + ",PanZ=" + Conversions.ToString(pan.Z) + ",ScaleX=" + Conversions.ToString(scale.X) + ",ScaleY=" + Conversions.ToString(scale.Y) + ",ScaleZ=" + Conversions.ToString(scale.Z) + ",RotateX=" + Conversions.ToString(this.RotateX) + ",RotateY=" + Conversions.ToString(this.RotateY) + ",RotateZ=" + Conversions.ToString(this.RotateZ) + "}";
		}
		
	}
}

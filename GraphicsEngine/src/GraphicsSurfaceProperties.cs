/*
 * Value description of a surface. Each Create overload sets only some fields, and the rest keep
 * the default value of their type. The render-target overload sets Type to RenderTarget and copies
 * size, quality, pixel format and alpha type, leaving Flags at its default.
 */
using System;

namespace GraphicsEngine
{
	public struct GraphicsSurfaceProperties
	{
		public GraphicsSize Size;
		public GraphicsSurfaceType Type;
		public GraphicsAlphaType AlphaType;
		public GraphicsPixelFormat PixelFormat;
		public GraphicsQuality Quality;
		public GraphicsSurfaceFlags Flags;
		public static GraphicsSurfaceProperties Create(GraphicsSize sz, GraphicsSurfaceType t)
		{
			return new GraphicsSurfaceProperties {
				Size = sz,
				Type = t
			};
		}
		public static GraphicsSurfaceProperties Create(GraphicsSize sz, GraphicsSurfaceType t, GraphicsPixelFormat fmt)
		{
			return new GraphicsSurfaceProperties {
				Size = sz,
				Type = t,
				PixelFormat = fmt
			};
		}
		public static GraphicsSurfaceProperties Create(GraphicsRenderTargetProperties props)
		{
			return new GraphicsSurfaceProperties
			{
				Type = GraphicsSurfaceType.RenderTarget,
				Size = props.Size,
				Quality = props.Quality,
				PixelFormat = props.PixelFormat,
				AlphaType = props.AlphaType
			};
		}
	}
}

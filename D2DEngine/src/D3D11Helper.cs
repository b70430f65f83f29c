/*
 * Projects a flat rectangle of a given pixel size, transformed by a caller's matrix, into viewport
 * pixels using a fixed left-handed camera and a field of view of 0.7853982 (π/4) radians. The
 * camera sits at -1/tan(π/8) ≈ -2.414 on the z axis, which makes the view at z = 0 exactly two
 * units tall, so a height of 1 there spans half the viewport height.
 */
using System;
using System.Drawing;

namespace D2DEngine;

public class D3D11Helper
{
	public static SharpDX.Matrix CreateViewMatrix(float distance)
	{
		return SharpDX.Matrix.LookAtLH(new SharpDX.Vector3(0f, 0f, distance), new SharpDX.Vector3(0f, 0f, 0f), new SharpDX.Vector3(0f, 1f, 0f));
	}

	public static float CreateProjectionDistance(float degrees)
	{
		return (float)(0.0 - 1.0 / Math.Tan(degrees / 2f));
	}

	public static float CreateProjectionDegrees(float ar)
	{
		return 0.7853982f;
	}

	public static SharpDX.Matrix CreateProjectionMatrix(float ar, float degrees)
	{
		return SharpDX.Matrix.PerspectiveFovLH(degrees, ar, 0.01f, 800f);
	}

	public static PointF[] ProjectPolygonTopLeft(GraphicsEngine.GraphicsSize vp, GraphicsEngine.GraphicsSize sz, SharpDX.Matrix mtx)
	{
		float aspectRatio = (float)((double)vp.Width / (double)vp.Height);
		PointF[] corners = new PointF[4];
		// For example, with a 1920×1080 viewport, a 960×540 surface and an identity matrix, the
		// aspect is 1.778 and the half extents are 0.889 and 0.5; the corners project to (480,270)
		// through (1440,810), and subtracting the centring offset (480,270) gives (0,0), (960,0),
		// (960,540) and (0,540).
		float halfWidth = (float)((double)sz.Width / (double)vp.Width * (double)aspectRatio);
		float halfHeight = (float)((double)sz.Height / (double)vp.Height);
		corners[0] = new PointF(0f - halfWidth, halfHeight);
		corners[1] = new PointF(halfWidth, halfHeight);
		corners[2] = new PointF(halfWidth, 0f - halfHeight);
		corners[3] = new PointF(0f - halfWidth, 0f - halfHeight);
		PointF[] projected = new PointF[4];
		int i = 0;
		do
		{
			SharpDX.Vector3 point = new SharpDX.Vector3(corners[i].X, corners[i].Y, 0f);
			point = Project(vp, point, mtx);
			point.X = (float)((double)point.X - ((double)vp.Width / 2.0 - (double)sz.Width / 2.0));
			point.Y = (float)((double)point.Y - ((double)vp.Height / 2.0 - (double)sz.Height / 2.0));
			projected[i].X = point.X;
			projected[i].Y = point.Y;
			checked
			{
				i++;
			}
		}
		while (i <= 3);
		return projected;
	}

	public static SharpDX.Vector3 Project(GraphicsEngine.GraphicsSize vp, SharpDX.Vector3 v, SharpDX.Matrix mtx)
	{
		float ar = (float)((double)vp.Width / (double)vp.Height);
		float degrees = CreateProjectionDegrees(ar);
		float distance = CreateProjectionDistance(degrees);
		SharpDX.Matrix projection = CreateProjectionMatrix(ar, degrees);
		SharpDX.Matrix view = CreateViewMatrix(distance);
		// SharpDX uses row vectors, so the caller's matrix applies first, then the view, then the
		// projection; the same 0.01 and 800 near/far values are passed to Vector3.Project as the
		// depth range.
		mtx = SharpDX.Matrix.Multiply(SharpDX.Matrix.Multiply(mtx, view), projection);
		return SharpDX.Vector3.Project(v, 0f, 0f, vp.Width, vp.Height, 0.01f, 800f, mtx);
	}
}

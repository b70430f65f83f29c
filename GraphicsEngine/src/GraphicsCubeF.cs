/*
 * Describes a box as a Location vector and a Dimensions vector. The X/Y/Z and Width/Height/Depth
 * properties read and write their components. Contains tests a 2D point against X..Right and
 * Y..Bottom, inclusive and ignoring Z. PanZoom scales Width and Height by z.Z around the centre.
 */
namespace GraphicsEngine;

using Newtonsoft.Json;
using System.Xml.Serialization;

public struct GraphicsCubeF
{
    public GraphicsVector Location;
    public GraphicsVector Dimensions;

    public float X { get { return Location.X; } set { Location.X = value; } } 
    public float Y { get { return Location.Y; } set { Location.Y = value; } }
    public float Z { get { return Location.Z; } set { Location.Z = value; } }

    public float Width { get { return Dimensions.X; } set { Dimensions.X = value; } }
    public float Height { get { return Dimensions.Y; } set { Dimensions.Y = value; } }
    public float Depth { get { return Dimensions.Z; } set { Dimensions.Z = value; } }

    public float Right { get { return Location.X + Dimensions.X; } }
    public float Bottom { get { return Location.Y + Dimensions.Y; } }

	public GraphicsCubeF(GraphicsVector l, GraphicsVector d)
    {
        Location = l;
        Dimensions = d;
    }

    public bool Contains(GraphicsVector2 p)
    {
        // Both edges are inclusive, so a point exactly on Right or Bottom counts as inside.
        bool flag = ((bool)(p.X >= X && p.Y >= Y && p.X <= Right && p.Y <= Bottom));
        return flag;
    }

    public void PanZoom(GraphicsVector z)
    {
        // The struct copy keeps the old size for centring. Example: width 100 and z.Z 0.5 give
        // width 50, and X moves right by 25.
        var s = this;
        Width *= z.Z;
        Height *= z.Z;
        X += (s.Width - Width) / 2F;
        Y += (s.Height - Height) / 2F;
    }

    public void InversePanZoom(GraphicsVector z)
    {
        // z is a copy, so the caller's vector is untouched; a Z of 0 gives an infinite factor.
        z.Z = 1 / z.Z;
        PanZoom(z);
    }
}

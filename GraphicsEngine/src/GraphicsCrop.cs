/*
 * Holds a crop area and feather amounts as two GraphicsRange values in the property bag,
 * defaulting to (0, 0, 1, 1) and (8, 8, 8, 8). Clone copies both through the setters into a fresh
 * instance.
 */
namespace GraphicsEngine;

using System;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;

[GraphicsXML("Crop", true)]
public class GraphicsCrop :
    GraphicsProperties, ICloneable
{
    public const string RANGE_PROPERTY = "Range";
    public GraphicsRange Range
    {
        // A null stored value falls back to default(GraphicsRange) instead of failing the cast.
        get { return (GraphicsRange)(GetProperty(RANGE_PROPERTY).Value ?? default(GraphicsRange)); }
        set { GetProperty(RANGE_PROPERTY).Value = value; }
    }

    public const string FEATHER_PROPERTY = "Feather";
    public GraphicsRange Feather
    {
        get { return (GraphicsRange)(GetProperty(FEATHER_PROPERTY).Value ?? default(GraphicsRange)); }
        set { GetProperty(FEATHER_PROPERTY).Value = value; }
    }

    public GraphicsCrop()
    {
        AddProperty(RANGE_PROPERTY, new GraphicsRange(0f, 0f, 1f, 1f));
        AddProperty(FEATHER_PROPERTY, new GraphicsRange(8f, 8f, 8f, 8f));
    }

    public object Clone()
    {
        return new GraphicsCrop()
        {
            Range = Range,
            Feather = Feather,
        };
    }

    /// <summary>
    /// The explicit interface member forwards to the public Clone, so both calls return the same
    /// kind of copy.
    /// </summary>
    object ICloneable.Clone()
    {
        return Clone();
    }

}

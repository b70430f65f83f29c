/*
 * Video repeat counts. Forever is 0, Once through Quintic are 1 to 5 in declaration order, Septic
 * is set to 7 and NoPlay is -1, each with a display label.
 */
namespace GraphicsEngine
{
    using System.ComponentModel;

    public enum GraphicsVideoRepeatBehavior
    {
        [Description("无限")]
        Forever,
        [Description("1")]
        Once,
        [Description("2")]
        Twice,
        [Description("3")]
        Triple,
        [Description("4")]
        Quartic,
        [Description("5")]
        Quintic,
        [Description("7")]
        Septic = 7,
        [Description("禁用")]
        NoPlay = -1
    }
}

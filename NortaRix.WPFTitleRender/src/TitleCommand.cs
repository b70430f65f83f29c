/*
 * Pairs a GraphicsEventType identifier with a display string in settable properties.
 */
using GraphicsEngine;

namespace NortaRix.WPFTitleRender
{
    public class TitleCommand
    {
        public GraphicsEventType commandId { get; set; }
        public string friendlyName { get; set; }
    }
}

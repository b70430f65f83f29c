/*
 * Stacks every non-null child over the others, each arranged to fill the whole panel. The panel
 * asks for the largest desired width and the largest desired height among its children, so
 * children of 40×10 and 20×30 give 40×30.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GTDesigner.Lib.WPF
{
    public class SimplePanel : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            Size portSize = new Size();
            foreach (UIElement element in InternalChildren)
            {
                if (element != null)
                {
                    element.Measure(availableSize);
                    portSize.Width = Math.Max(portSize.Width, element.DesiredSize.Width);
                    portSize.Height = Math.Max(portSize.Height, element.DesiredSize.Height);
                }
            }
            return portSize;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            foreach (var child in InternalChildren)
            {
                (child as UIElement)?.Arrange(new Rect(arrangeSize));
            }
            return arrangeSize;
        }
    }
}

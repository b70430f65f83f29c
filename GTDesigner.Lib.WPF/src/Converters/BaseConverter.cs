/*
 * Lets derived converters appear inline as XAML markup extensions by returning the instance
 * itself.
 */
using System;
using System.Windows.Markup;

namespace GTDesigner.Lib.WPF.Converters
{
    public abstract class BaseConverter : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}

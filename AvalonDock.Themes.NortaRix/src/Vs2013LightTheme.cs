/*
 * Theme that points AvalonDock at this assembly's LightTheme.xaml resource dictionary through a
 * relative pack URI.
 */
using System;

namespace AvalonDock.Themes
{
    public class Vs2013LightTheme : Theme
    {
        public override Uri GetResourceUri()
        {
            return new Uri("/AvalonDock.Themes.NortaRix;component/LightTheme.xaml", UriKind.Relative);
        }
    }
}

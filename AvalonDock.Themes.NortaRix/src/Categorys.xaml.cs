/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock.Themes
{
    /// <summary>
    /// Categorys.xaml 的交互逻辑
    /// </summary>
    public partial class Categorys : UserControl
    {
        public Categorys()
        {
            InitializeComponent();
        }
    }
}

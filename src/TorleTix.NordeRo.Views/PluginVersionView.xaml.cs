using System.Windows.Controls;

namespace TorleTix.NordeRo.Views
{
    /// <summary>
    /// Interaction logic for PluginVersionView.xaml
    /// </summary>
    public partial class PluginVersionView : UserControl
    {
        /// <summary>
        /// No code-behind logic beyond loading the XAML.
        /// </summary>
        public PluginVersionView()
        {
            InitializeComponent();
        }
    }
}

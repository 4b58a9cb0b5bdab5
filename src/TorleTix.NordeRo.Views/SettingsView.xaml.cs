using System.Windows.Controls;

namespace TorleTix.NordeRo.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// No code-behind logic beyond loading the XAML.
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}

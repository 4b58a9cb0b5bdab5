using System.Windows.Controls;

namespace TorleTix.NordeRo.Views
{
    /// <summary>
    /// Interaction logic for TestView.xaml
    /// </summary>
    public partial class TestView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; no code-behind logic.
        /// </summary>
        public TestView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Hosts the shell's XAML layout; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorleTix.NordeRo.Views
{
    public partial class ShellView : UserControl
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}

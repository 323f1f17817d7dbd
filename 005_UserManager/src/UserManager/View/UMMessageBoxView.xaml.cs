/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace UserManager.View
{
    /// <summary>
    /// UMMessageBoxView
    /// </summary>
    public partial class UMMessageBoxView : UserControl
    {
        public UMMessageBoxView()
        {
            // Must run in the constructor so the markup exists before data binding.
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace UserManager.View
{
    /// <summary>
    /// SelectConnectionView
    /// </summary>
    public partial class SelectConnectionView : UserControl
    {
        public SelectConnectionView()
        {
            // Loads the XAML markup and connects any named elements to fields.
            InitializeComponent();
        }
    }
}

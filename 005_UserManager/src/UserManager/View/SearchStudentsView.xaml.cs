/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace UserManager.View
{
    /// <summary>
    /// SearchStudentsView
    /// </summary>
    public partial class SearchStudentsView : UserControl
    {
        public SearchStudentsView()
        {
            // Builds the visual tree declared in the XAML before the control is shown.
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace UserManager.View
{
    /// <summary>
    /// SearchVisitorsView
    /// </summary>
    public partial class SearchVisitorsView : UserControl
    {
        public SearchVisitorsView()
        {
            // Without this call the control renders empty and named elements stay unset.
            InitializeComponent();
        }
    }
}

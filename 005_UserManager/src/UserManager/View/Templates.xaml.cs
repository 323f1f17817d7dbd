/*
 * Handles two events from a resource dictionary of templates by way of the element's DataContext:
 * copies a PasswordBox's text into a ConnectionDetailsViewModel and asks a UserManagerViewModel
 * for its previous edit panel. Events from any other data context do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using UserManager.ViewModel;

namespace UserManager.View
{
    public partial class Templates : ResourceDictionary
    {
        public Templates()
        {
            InitializeComponent();
        }

        // A PasswordBox can't bind its password
        private void Password_Changed(object sender, RoutedEventArgs e)
        {
            if (sender is PasswordBox box && box.DataContext is ConnectionDetailsViewModel vm)
                vm.Password = box.Password;
        }

        // UserManagerViewModel has no command for PreviousEditPanel
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe && fe.DataContext is UserManagerViewModel vm)
                vm.PreviousEditPanel();
        }
    }
}

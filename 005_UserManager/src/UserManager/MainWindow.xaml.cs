/*
 * Refuses to close while its UserManagerViewModel reports CanExit false; with any other
 * DataContext the window closes normally.
 */
using System.ComponentModel;
using System.Windows;
using UserManager.ViewModel;

namespace UserManager
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (DataContext is UserManagerViewModel vm && !vm.CanExit)
                e.Cancel = true;
            base.OnClosing(e);
        }
    }
}

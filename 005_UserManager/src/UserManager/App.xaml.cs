/*
 * Opens the main window bound to a new UserManagerViewModel at startup, and shuts enrolment down
 * through EnrolmentViewModel before the application exits.
 */
using System.Windows;
using UserManager.ViewModel;

namespace UserManager
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow { DataContext = new UserManagerViewModel() }.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            EnrolmentViewModel.Shutdown();
            base.OnExit(e);
        }
    }
}

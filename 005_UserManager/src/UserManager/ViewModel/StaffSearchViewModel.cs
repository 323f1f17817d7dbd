/*
 * Staff search view model with nothing added to ViewModelBase.
 */
using UserManager.Model;
using UserManager.ViewModel;

namespace UserManager.ViewModel
{
    public class StaffSearchViewModel : ViewModelBase
    {
        public StaffSearchViewModel()
        {
        }
    }
}

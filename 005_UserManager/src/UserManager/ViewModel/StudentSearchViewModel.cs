/*
 * Student search view model with nothing added to ViewModelBase.
 */
namespace UserManager.ViewModel
{
    public class StudentSearchViewModel : ViewModelBase
    {
        public StudentSearchViewModel()
        {
        }
    }
}

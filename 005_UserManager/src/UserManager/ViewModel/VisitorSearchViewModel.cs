/*
 * Visitor search view model with nothing added to ViewModelBase.
 */
namespace UserManager.ViewModel
{
    public class VisitorSearchViewModel : ViewModelBase
    {
        public VisitorSearchViewModel()
        {
        }
    }
}

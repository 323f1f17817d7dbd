/*
 * Wraps a PersonPreview record for lists and search results. It exposes the record's fields and
 * derives the person kind from the PersonType code. A FilterString joins the non-empty fields with
 * underscores for text filtering. The edit view model for the person's kind is created on first
 * edit or select and then reused: the edit command adds it as a new panel, and SelectAsync sets it
 * as the current panel. ReloadAsync refreshes the preview on a worker thread and re-raises every
 * property.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using UserManager.Model;
using UserManager.ViewModel;

namespace UserManager.ViewModel
{
    public class PersonPreviewViewModel : UserManagerViewModelBase
    {
        PersonPreview _personPreview;

        public PersonPreview PreviewEntity => _personPreview;
        public EditPersonViewModel? EditViewModel { get; private set; }
        /// <summary>
        /// Built once in the constructor; ReloadAsync does not rebuild it.
        /// </summary>
        public string FilterString { get; private set; }

        public int Id => _personPreview.Id;
        public string PersonType => _personPreview.PersonType;
        public string LastName => _personPreview.LastName;
        public string FirstName => _personPreview.FirstName;
        public string Active => _personPreview.Active;
        public string Title => _personPreview.Title;
        public string Username => _personPreview.Username;

        public string Year => _personPreview.Year;
        public string Group => _personPreview.Group;
        public string VisitorType => _personPreview.VisitorType;
        public string Source => _personPreview.Source;
        public string MISId => _personPreview.MISId;

        #region UI

        /// <summary>
        /// The codes are compared ignoring case, so "s" also counts as a student. A code matching
        /// none of the three leaves all three flags false.
        /// </summary>
        public bool IsStudent => _personPreview.PersonType.Equals("S", StringComparison.CurrentCultureIgnoreCase);
        public bool IsStaff => _personPreview.PersonType.Equals("T", StringComparison.CurrentCultureIgnoreCase);
        public bool IsVisitor => _personPreview.PersonType.Equals("V", StringComparison.CurrentCultureIgnoreCase);

        /// <summary>
        /// The one-letter code is looked up among the server's person types to get a readable name.
        /// </summary>
        public string DisplayPersonType => LiveRegisterDb.Server.PersonTypes.ById(_personPreview.PersonType).ProperName;
        public string DisplayNameWithPersonType => DisplayPersonType + ": " + _personPreview.DisplayName;
        public string DisplayName => _personPreview.DisplayName;
        #endregion

        #region Commands

        private ICommand? _EditPersonCommand = null;
        public ICommand EditPersonCommand
        {
            get
            {
                if (_EditPersonCommand == null)
                    _EditPersonCommand = new RelayCommand(param => EditPersonAsync());

                return _EditPersonCommand;
            }
        }

        private async void EditPersonAsync()
        {
            // Nothing is shown when the person type matches none of the three kinds, because
            // EditViewModel stays null.
            CreateEditViewModel();

            if (EditViewModel != null)
                await _userManager.AddEditPanel(EditViewModel);
        }

        public async Task SelectAsync()
        {
            // Uses the same edit view model as the edit command, but replaces the current panel
            // instead of adding one.
            CreateEditViewModel();

            if (EditViewModel != null)
                await _userManager.SetEditPanel(EditViewModel);
        }

        private void CreateEditViewModel()
        {
            // Created only once, so edit and select share one edit view model and its state.
            if (EditViewModel == null)
            {
                if (IsStudent)
                    EditViewModel = new EditStudentViewModel(_userManager, _personPreview);
                else if (IsStaff)
                    EditViewModel = new EditStaffViewModel(_userManager, _personPreview);
                else if (IsVisitor)
                    EditViewModel = new EditVisitorViewModel(_userManager, _personPreview);
            }
        }
        #endregion

        public PersonPreviewViewModel(UserManagerViewModel userManager, PersonPreview personPreview) : base(userManager)
        {
            _personPreview = personPreview;
            // Fields are joined in a fixed order. For example, Id 42, LastName "Smith", an empty
            // FirstName and Active "Y", with the later fields empty, give "42_Smith_Y". PersonType
            // and Source are not included.
            FilterString = "";
            AddFilterString(Id.ToString());
            AddFilterString(LastName);
            AddFilterString(FirstName);
            AddFilterString(Active);
            AddFilterString(Title);
            AddFilterString(Username);
            AddFilterString(Year);
            AddFilterString(Group);
            AddFilterString(VisitorType);
            AddFilterString(MISId);
        }
        void AddFilterString(string filter)
        {
            // Empty values are skipped and the separator goes only between entries, so there is
            // never a leading or doubled underscore.
            if (filter.Length > 0)
            {
                if (FilterString.Length > 0)
                    FilterString += "_";

                FilterString += filter;
            }
        }
        public async Task<LRResult> ReloadAsync()
        {
            // The server reload runs on a thread-pool thread so the caller is not blocked.
            var result = await Task<LRResult>.Run(() => LiveRegisterDb.Server.ReloadPreview(_personPreview));

            if (result.Success)
                OnAllPropertiesChanged();
            else
                _userManager.ShowWarning(result.Error);

            return result;
        }
    }
}

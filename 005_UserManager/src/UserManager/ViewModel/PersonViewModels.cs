/*
 * View models for editing a person record (EditPersonViewModel) and a staff member
 * (EditStaffViewModel). The base class wraps a PersonDetails model and exposes its fields as
 * bindable properties that write straight back into the model and raise change notifications. It
 * also builds cached relay commands for biometric deletion, consent changes, reports, id searches
 * and PIN generation. Confirmed actions call the server asynchronously, then reload the bio and
 * ident details and refresh the derived flags through OnBioPropertiesChanged. The staff subclass
 * loads its StaffDetails through PopulateAsync, fills its lookup lists with permission choices
 * limited by the logged-in user's rights, and SaveAsync saves the record and then refreshes the
 * preview and bio details.
 */
using System.Windows;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using UserManager.Model;
using UserManager.View;
using SecuGen.FDxSDKPro.Windows;
using Fenlaza.IEngine;
using static UserManager.Model.LiveRegisterDb;
using System.Threading.Tasks;
using System.Diagnostics.Contracts;

namespace UserManager.ViewModel
{
    public class EditPersonViewModel : UserManagerViewModelBase
    {
        /// <summary>
        /// Assigned by the derived constructor (EditStaffViewModel stores a StaffDetails here), and
        /// every base member reads it without a null check; an Id of 0 marks a record not yet
        /// saved.
        /// </summary>
        protected PersonDetails _person;
        /// <summary>
        /// Static, so the chosen section is shared by every edit view model and carries over when
        /// another person is opened; PopulateCommon moves it from "Custom" back to "Access" when
        /// the person has no custom fields.
        /// </summary>
        private static string _SelectedSection = "Access";

        /// <summary>
        /// An Id of 0 gives "Create " and any other Id gives "Edit ", followed by the person type's
        /// ProperName; if ProperName were "Staff", a new record would read "Create Staff".
        /// </summary>
        public string ProcessTitle => (_person.Id.Equals(0) ? "Create " : "Edit ") + Server.PersonTypes.ById(_person.PersonType).ProperName;

        public string PersonDetailsSectionName => Server.PersonTypes.ById(_person.PersonType).ProperName + " Details";

        public bool BioConsent => _person.BioConsent;

        /// <summary>
        /// Builds a new image on every read from a pack URI keyed by the status value; a BioStatus
        /// of 2 would load Images/Idents/BioStatus2.gif.
        /// </summary>
        public BitmapImage? BioStatus => new BitmapImage(new Uri("pack://application:,,,/Images/Idents/BioStatus" + _person.BioStatus + ".gif"));

        public string PersonType => _person.PersonType;

        public int Id => _person.Id;

        public bool IsNewPerson => (_person.Id.Equals(0));

        public bool IsExistingPerson => !IsNewPerson;

        /// <summary>
        /// Virtual so the staff subclass can override it. The setter ignores null and unchanged
        /// ids, and it raises "DisplayName" by string because that property is declared only on the
        /// subclass.
        /// </summary>
        public virtual EntityBaseViewModel Active
        {
            get => ViewModelExtensions.Select(ActiveStatuses, _person.Active);
            set
            {
                if (value != null && ViewModelExtensions.PropertyChanged(_person.Active, value.Id))
                {
                    _person.Active = value.Id;
                    OnPropertyChanged(nameof(Active), true);
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        public FPrintTemplates FPrints => _person.FPrints;

        public BitmapImage? Photo => ViewModelExtensions.LoadBitmapImage(this, _person.Photo);

        /// <summary>
        /// Lookup lists for the bound combo boxes; AccessMethods and BooleanStatuses are filled in
        /// PopulateCommon and ActiveStatuses by the subclass's PopulateAsync.
        /// </summary>
        public ObservableCollectionEx<EntityBaseViewModel> ActiveStatuses { get; init; } = new ObservableCollectionEx<EntityBaseViewModel>();

        public ObservableCollectionEx<EntityBaseViewModel> BooleanStatuses { get; init; } = new ObservableCollectionEx<EntityBaseViewModel>();

        public ObservableCollectionEx<EntityBaseViewModel> AccessMethods { get; init; } = new ObservableCollectionEx<EntityBaseViewModel>();

        /// <summary>
        /// Rebuilt from _person.CustomFields on each PopulateCommon call.
        /// </summary>
        public ObservableCollectionEx<CustomFieldViewModel> CustomFields { get; init; } = new ObservableCollectionEx<CustomFieldViewModel>();

        /// <summary>
        /// Both server loads are queued on one LRResultAsync before anything is awaited, and their
        /// results come back combined. On success the bio-derived properties are refreshed. On
        /// failure a warning is shown here, and the result is returned either way.
        /// </summary>
        public async Task<LRResult> ReloadBioDetailsAsync()
        {
            LRResultAsync Result = new LRResultAsync();
            Result.AddTask(Server.LoadBiometricsAsync(_person));
            Result.AddTask(Server.LoadIdentDetailsAsync(_person));
            LRResult AwaitedResult = await Result.AwaitResults();
            if (AwaitedResult.Success)
            {
                OnBioPropertiesChanged();
            }
            else
            {
                _userManager.ShowWarning(AwaitedResult.Error);
            }
            return AwaitedResult;
        }
        /// <summary>
        /// Either consent action needs PFA enabled and the logged-in user to hold the sys-admin
        /// user module permission. Adding also needs no consent yet, and deleting needs consent
        /// already given. The setters of both flags ignore writes for a new person, so the flags
        /// stay false until the record has been saved.
        /// </summary>
        protected void OnBioPropertiesChanged()
        {
            CanAddConsent = Server.PFAEnabled && Server.LoggedInUser.UserModulePermissionAvailable(User.UserModuleSysAdmin)
               && !BioConsent;
            CanDeleteConsent = Server.PFAEnabled && Server.LoggedInUser.UserModulePermissionAvailable(User.UserModuleSysAdmin)
                && BioConsent;
            OnPropertyChanged(nameof(CanDeleteBio));
            OnPropertyChanged(nameof(BioDescription));
            OnPropertyChanged(nameof(BioConsent));
            OnPropertyChanged(nameof(BioStatus));
            OnPropertyChanged(nameof(CardStatus));
            OnPropertyChanged(nameof(PinStatus));
        }

        #region commands

        private ICommand? _DeleteBioCommand;
        /// <summary>
        /// Created on first read and then reused; CanExecute reads CanDeleteBio each time it is
        /// queried.
        /// </summary>
        public ICommand DeleteBioCommand
        { get { return _DeleteBioCommand ?? (_DeleteBioCommand = new RelayCommand(param => { DeleteBio(); }, param => CanDeleteBio)); } }
        public bool CanDeleteBio => IsExistingPerson && _person.FPrints.IsEnrolled;
        /// <summary>
        /// Enrolment is checked again here because the command can be executed directly. Deletion
        /// runs only from the dialog's confirm callback.
        /// </summary>
        private void DeleteBio()
        {
            if (_person.FPrints.IsEnrolled)
            {
                _userManager.ShowQuestion("Are you sure you want to delete the biometric data for " + _person.FirstName + " " + _person.LastName + "?\r\n\r\nThis action cannot be reversed.",
                    param => ConfirmedDeleteBio());
            }
        }
        /// <summary>
        /// Async void because it runs from the dialog callback, so failures surface only as the
        /// warning below. After a successful delete the bio details are reloaded, and only then is
        /// the enrolment view model's external database reloaded.
        /// </summary>
        private async void ConfirmedDeleteBio()
        {
            LRResult Result = await Server.DeleteBiometricsAsync(_person);
            if (Result.Success)
            {
                await ReloadBioDetailsAsync();
                EnrolmentViewModel.ReloadExternalDB();
            }
            else
            {
                _userManager.ShowWarning(Result.Error);
            }
        }

        private ICommand? _AddConsentCommand;
        public ICommand AddConsentCommand
        { get { return _AddConsentCommand ?? (_AddConsentCommand = new RelayCommand(param => { AddConsent(); }, param => CanAddConsent)); } }

        private bool _CanAddConsent;
        /// <summary>
        /// Raises a notification only on a real change, and ignores every write while the person is
        /// unsaved.
        /// </summary>
        public bool CanAddConsent
        {
            get =>_CanAddConsent;
            set{ if (IsExistingPerson && _CanAddConsent != value)
                { _CanAddConsent = value; OnPropertyChanged(nameof(CanAddConsent)); } } 
        }
        /// <summary>
        /// The flag is checked again before asking, so a stale command binding cannot open the
        /// question.
        /// </summary>
        private void AddConsent()
        {
            if (CanAddConsent)
            {
                _userManager.ShowQuestion("Are you sure you want to add biometric consent for this " + Server.PersonTypes.ById(_person.PersonType).Name + "?",
                    param => ConfirmedAddConsent());
            }
        }
        /// <summary>
        /// Sets consent to true. Unlike the two delete paths, it does not reload the enrolment
        /// external database afterwards.
        /// </summary>
        private async void ConfirmedAddConsent()
        {
            LRResult Result = await Server.ChangeBioConsentAsync(_person,true);
            if (Result.Success)
            {
                await ReloadBioDetailsAsync();
            }
            else
            {
                _userManager.ShowWarning(Result.Error);
            }
        }

        private ICommand? _DeleteConsentCommand;
        public ICommand DeleteConsentCommand
        { get { return _DeleteConsentCommand ?? (_DeleteConsentCommand = new RelayCommand(param => { DeleteConsent(); }, param => CanDeleteConsent)); } }

        private bool _CanDeleteConsent;
        public bool CanDeleteConsent
        {
            get =>_CanDeleteConsent;
            set{ if (IsExistingPerson && _CanDeleteConsent != value)
                { _CanDeleteConsent = value; OnPropertyChanged(nameof(CanDeleteConsent)); } } 
        }

        private void DeleteConsent()
        {
            if (CanDeleteConsent)
            {
                _userManager.ShowQuestion("Are you sure you want to remove biometric consent for this " + Server.PersonTypes.ById(_person.PersonType).Name + "?",
                    param => ConfirmedDeleteConsent());
            }
        }
        /// <summary>
        /// Sets consent to false. Like bio deletion, success is followed by a bio reload and then
        /// an external database reload.
        /// </summary>
        private async void ConfirmedDeleteConsent()
        {
            LRResult Result = await Server.ChangeBioConsentAsync(_person, false);
            if (Result.Success)
            {
                await ReloadBioDetailsAsync();
                EnrolmentViewModel.ReloadExternalDB();
            }
            else
            {
                _userManager.ShowWarning(Result.Error);
            }
        }

        private ICommand _ViewBioAuditReportCommand;
        public ICommand ViewBioAuditReportCommand
        { get { return _ViewBioAuditReportCommand ?? (_ViewBioAuditReportCommand = new RelayCommand(param => { ViewBioAuditReport(); })); } }

        /// <summary>
        /// Opens the audit report as an extra edit panel for this person's preview.
        /// </summary>
        private async void ViewBioAuditReport()
        {
            await _userManager.AddEditPanel(new BioAuditReportViewModel(_userManager, _person.Preview));
        }

        private ICommand? _ViewCardHistoryReportCommand;
        public ICommand ViewCardHistoryReportCommand
        { get { return _ViewCardHistoryReportCommand ?? (_ViewCardHistoryReportCommand = new RelayCommand(param => { ViewCardHistoryReport(); })); } }

        private async void ViewCardHistoryReport()
        {
            await _userManager.AddEditPanel(new CardHistoryByPersonReportViewModel(_userManager, _person.Preview));
        }

        /// <summary>
        /// Staff records (type "S") may view the bio audit even without the audit schema, while
        /// other types need Server.BioAuditSchemaExists. Both cases require a saved record.
        /// </summary>
        public bool CanViewBioAudit => (_person.PersonType.Equals("S") || Server.BioAuditSchemaExists) && IsExistingPerson;
        public bool CanViewCardHistory => Server.CardHistorySchemaExists && IsExistingPerson;

        /// <summary>
        /// An empty id opens nothing. Otherwise a FindIdsViewModel panel is opened to search for
        /// that id value of the given id type within this person type.
        /// </summary>
        private async Task FindId(string personType, string idType, string id)
        {
            if (id.Length > 0)
            {
                await _userManager.AddEditPanel(new FindIdsViewModel(_userManager, personType, idType, id));
            }
        }

        private ICommand? _FindPinCommand;
        public ICommand FindPinCommand
        { get { return _FindPinCommand ?? (_FindPinCommand = new RelayCommand(param => { FindPin(); })); } }

        private ICommand? _FindCard1Command;
        public ICommand FindCard1Command
        { get { return _FindCard1Command ?? (_FindCard1Command = new RelayCommand(param => { FindCard1(); })); } }

        private ICommand? _FindCard2Command;
        public ICommand FindCard2Command
        { get { return _FindCard2Command ?? (_FindCard2Command = new RelayCommand(param => { FindCard2(); })); } }

        private ICommand? _FindUsernameCommand;
        public ICommand FindUsernameCommand
        { get { return _FindUsernameCommand ?? (_FindUsernameCommand = new RelayCommand(param => { FindUsername(); })); } }

        private ICommand? _FindMISIdCommand;
        public ICommand FindMISIdCommand
        { get { return _FindMISIdCommand ?? (_FindMISIdCommand = new RelayCommand(param => { FindMISId(); })); } }

        private async void FindPin()
        {
            await FindId(_person.PersonType, FindIdsViewModel.Pin, _person.Pin);
        }
        private async void FindCard1()
        {
            await FindId(_person.PersonType, FindIdsViewModel.Card, _person.Card1);
        }
        private async void FindCard2()
        {
            await FindId(_person.PersonType, FindIdsViewModel.Card, _person.Card2);
        }
        /// <summary>
        /// Reads Username through a cast to StudentDetails or StaffDetails, and for any other
        /// PersonDetails subtype the command does nothing; FindMISId below follows the same
        /// pattern.
        /// </summary>
        private async void FindUsername()
        {
            if (_person is StudentDetails)
            {
                await FindId(_person.PersonType, FindIdsViewModel.Username, ((StudentDetails)_person).Username);
            }else if (_person is StaffDetails)       { 
                await FindId(_person.PersonType, FindIdsViewModel.Username, ((StaffDetails)_person).Username);
            }
        }
        private async void FindMISId()
        {
            if (_person is StudentDetails)
            {
                await FindId(_person.PersonType, FindIdsViewModel.MISId, ((StudentDetails)_person).MISId);
            }
            else if (_person is StaffDetails)
            {
                await FindId(_person.PersonType, FindIdsViewModel.MISId, ((StaffDetails)_person).MISId);
            }
        }

        private ICommand? _SelectSectionCommand;
        public ICommand SelectSectionCommand
        { get { return _SelectSectionCommand ?? (_SelectSectionCommand = new RelayCommand(param => { SelectSection(param); })); } }

        /// <summary>
        /// A null parameter leaves the section unchanged, and a parameter whose ToString returns
        /// null selects the empty section name.
        /// </summary>
        private void SelectSection(object? param)
        {
            if (param != null)
            {
                SelectedSection = param.ToString() ?? "";
            }
        }
        /// <summary>
        /// Gives one of three texts. With no consent it is "No Consent Provided", with consent but
        /// no enrolment it is "Not Enrolled", and otherwise it is the enrolment date as dd/MM/yyyy
        /// followed by " at " and the 24-hour time as HH:mm.
        /// </summary>
        public string BioDescription
        {
            get
            {
                if (_person.BioConsent)
                {
                    if (_person.FPrints.IsEnrolled)
                    {
                        return _person.FPrints.EnrolledOn.ToString("dd/MM/yyyy") + " at " + _person.FPrints.EnrolledOn.ToString("HH:mm");
                    }
                    else
                    {
                        return "Not Enrolled";
                    }
                }
                else
                {
                    return "No Consent Provided";
                }
            }
        }
        public string PersonIdDescription
        {
            get
            {
                return Server.PersonTypes.ById(_person.PersonType).ProperName + " Id";
            }
        }
        public bool HasCustomFields => CustomFields.Count > 0;

        /// <summary>
        /// Because the backing field is static, a set here changes the section for every instance,
        /// but only this instance raises the notification.
        /// </summary>
        public string SelectedSection
        {
            get => _SelectedSection;
            set
            {
                if (_SelectedSection != value)
                {
                    _SelectedSection = value;
                    OnPropertyChanged(nameof(SelectedSection));
                }
            }
        }

        private ICommand? _NewPinCommand;
        public ICommand NewPinCommand
        { get { return _NewPinCommand ?? (_NewPinCommand = new RelayCommand(param => { NewPin(); })); } }

        /// <summary>
        /// The server's return string is used as the new PIN only if it parses as an int, and it is
        /// then assigned through the Pin setter so the usual notification is raised. Any other
        /// text, such as a message, is shown as information; a null return value fails the parse
        /// and shows an empty message.
        /// </summary>
        private async void NewPin()
        {
            LRResult<string> Result = await Server.NewPinAsync(_person);
            if (Result.Success)
            {
                int ignoreResult;
                if (int.TryParse(Result.ReturnValue, out ignoreResult))
                {
                    Pin = Result.ReturnValue;
                }
                else
                {
                    _userManager.ShowInfo(Result.ReturnValue ?? "");
                }
            }
            else
            {
                _userManager.ShowWarning(Result.Error);
            }
        }

        #endregion commands

        #region Access Details

        public string Pin
        {
            get => _person.Pin;
            set
            {
                if (ViewModelExtensions.PropertyChanged(_person.Pin, value))
                {
                    _person.Pin = value;
                    OnPropertyChanged(nameof(Pin), true);
                }
            }
        }

        public BitmapImage? PinStatus => new BitmapImage(new Uri("pack://application:,,,/Images/Idents/PinStatus" + _person.PinStatus + ".gif"));

        public int PinLength => _person.PinLength;

        public string Card1
        {
            get => _person.Card1;
            set
            {
                if (ViewModelExtensions.PropertyChanged(_person.Card1, value))
                {
                    _person.Card1 = value;
                    OnPropertyChanged(nameof(Card1), true);
                }
            }
        }

        /// <summary>
        /// The second card field is shown only when the model already holds a second card value.
        /// </summary>
        public bool DisplayCard2 => _person.Card2.Length > 0;

        public string Card2
        {
            get => _person.Card2;
            set
            {
                if (ViewModelExtensions.PropertyChanged(_person.Card2, value))
                {
                    _person.Card2 = value;
                    OnPropertyChanged(nameof(Card2), true);
                }
            }
        }

        public BitmapImage? CardStatus => new BitmapImage(new Uri("pack://application:,,,/Images/Idents/CardStatus" + _person.CardStatus + ".gif"));

        public int CardLength => _person.CardLength;

        public string Username
        {
            get => _person.Username;
            set
            {
                if (ViewModelExtensions.PropertyChanged(_person.Username, value))
                {
                    _person.Username = value;
                    OnPropertyChanged(nameof(Username), true);
                }
            }
        }

        /// <summary>
        /// The prepended "Use Default" entry built in PopulateCommon has an empty Id, so choosing
        /// it stores an empty access method on the model.
        /// </summary>
        public EntityBaseViewModel AccessMethod
        {
            get => ViewModelExtensions.Select(AccessMethods, _person.AccessMethod);
            set
            {
                if (value != null && ViewModelExtensions.PropertyChanged(_person.AccessMethod, value.Id))
                {
                    _person.AccessMethod = value.Id;
                    OnPropertyChanged(nameof(AccessMethod), true);
                }
            }
        }

        public string? DefaultAccessMethod => _person.DefaultAccessMethod;
        #endregion Access Details

        /// <summary>
        /// Must run after _person has been loaded. The default access method's name is taken from
        /// the static cache, with the last matching entry winning. When one is found, an extra
        /// entry with an empty Id and the label "Use Default (name)" is put before the server list.
        /// </summary>
        protected void PopulateCommon()
        {
            string? Default = null;
            foreach (EntityBase dr in Server.StaticCache[EntityBase.AccessMethods])
            {
                if (dr.Id.Equals(_person.DefaultAccessMethod))
                {
                    Default = dr.Name;
                }
            }
            EntityBaseViewModel? Prepend = null;
            if (Default != null)
            {
                Prepend = new EntityBaseViewModel(new EntityBase("", "Use Default (" + Default + ")", -10000));
            }
            _userManager.Populate(AccessMethods, EntityBase.AccessMethods, Prepend);
            _userManager.Populate(BooleanStatuses, EntityBase.Boolean);
            // The custom field list is cleared and refilled in one AddRange while
            // SupressNotification is set, and the flag is set back to false afterwards.
            CustomFields.SupressNotification = true;
            CustomFields.Clear();
            List<CustomFieldViewModel> vmCustomFields = new List<CustomFieldViewModel>();
            foreach (CustomField dr in _person.CustomFields)
            {
                vmCustomFields.Add(new CustomFieldViewModel(dr));
            }
            CustomFields.AddRange(vmCustomFields);
            CustomFields.SupressNotification = false;
            // Leaves the "Custom" section for "Access" when this person has no custom fields to
            // show there.
            if (SelectedSection.Equals("Custom", StringComparison.CurrentCultureIgnoreCase))
            {
                if (_person.CustomFields.Count.Equals(0))
                {
                   SelectedSection = "Access";
                }
            }
            // Runs last because the consent flags and bio images depend on the freshly loaded
            // person.
            OnBioPropertiesChanged();
        }

        public EditPersonViewModel(UserManagerViewModel userManager) : base (userManager)
        {
            GoModalOnDirty = true;
        }
    }

    public class EditStaffViewModel : EditPersonViewModel
    {
        /// <summary>
        /// The title and a space are included only when a title is set. The status is added in
        /// brackets only when Status is not null and Active is "N", so Title "Dr", names "X" and
        /// "Y", Active "N" and Status "Left" give "Dr X Y (Left)".
        /// </summary>
        public string DisplayName => (_staff.Title.Length.Equals(0) ? "" : _staff.Title + " ")
                + _staff.FirstName + " " + _staff.LastName
                + (_staff.Status == null || !_staff.Active.Equals("N") ? "" : " (" + _staff.Status + ")");
        /// <summary>
        /// Cast again on each access; it holds because the constructor always assigns a
        /// StaffDetails.
        /// </summary>
        private StaffDetails _staff => (StaffDetails)_person;

        /// <summary>
        /// The name setters also raise DisplayName, since it is built from LastName, FirstName and
        /// Title.
        /// </summary>
        public string LastName
        {
            get => _staff.LastName;
            set
            {
                if (ViewModelExtensions.PropertyChanged(_staff.LastName, value))
                {
                    _staff.LastName = value;
                    OnPropertyChanged(nameof(LastName), true);
                    OnPropertyChanged(nameof(DisplayName));
                }
            }
        }
        public string FirstName
        {
            get => _staff.FirstName;
            set
            {
                if (ViewModelExtensions.PropertyChanged(_staff.FirstName, value))
                {
                    _staff.FirstName = value;
                    OnPropertyChanged(nameof(FirstName), true);
                    OnPropertyChanged(nameof(DisplayName));
                }
            }
        }

        public string Title
        {
            get => _staff.Title;
            set
            {
                if (ViewModelExtensions.PropertyChanged(_staff.Title, value))
                {
                    _staff.Title = value;
                    OnPropertyChanged(nameof(Title), true);
                    OnPropertyChanged(nameof(DisplayName));
                }
            }
        }
        public string Initials
        {
            get => _staff.Initials;
            set
            {
                if (ViewModelExtensions.PropertyChanged(_staff.Initials, value))
                {
                    _staff.Initials = value;
                    OnPropertyChanged(nameof(Initials), true);
                }
            }
        }

        /// <summary>
        /// The Display flags for StaffCode, EmailAddress, MISId2 and OnlinePaymentId are true only
        /// when the field already holds text.
        /// </summary>
        public bool DisplayStaffCode => _staff.StaffCode.Length > 0;
        public string StaffCode
        {
            get => _staff.StaffCode;
            set
            {
                if (ViewModelExtensions.PropertyChanged(_staff.StaffCode, value))
                {
                    _staff.StaffCode = value;
                    OnPropertyChanged(nameof(StaffCode), true);
                }
            }
        }

        public bool DisplayEmailAddress => _staff.EmailAddress.Length > 0;
        public string EmailAddress
        {
            get => _staff.EmailAddress;
            set
            {
                if (ViewModelExtensions.PropertyChanged(_staff.EmailAddress, value))
                {
                    _staff.EmailAddress = value;
                    OnPropertyChanged(nameof(EmailAddress), true);
                }
            }
        }

        public string MISId
        {
            get => _staff.MISId;
            set
            {
                if (ViewModelExtensions.PropertyChanged(_staff.MISId, value))
                {
                    _staff.MISId = value;
                    OnPropertyChanged(nameof(MISId), true);
                }
            }
        }
        public string Source => _staff.Source;

        public bool DisplayMISId2 => _staff.MISId2.Length > 0;
        public string MISId2
        {
            get => _staff.MISId2;
            set
            {
                if (ViewModelExtensions.PropertyChanged(_staff.MISId2, value))
                {
                    _staff.MISId2 = value;
                    OnPropertyChanged(nameof(MISId2), true);
                }
            }
        }

        public bool DisplayOnlinePaymentId => _staff.OnlinePaymentId.Length > 0;
        public string OnlinePaymentId
        {
            get => _staff.OnlinePaymentId;
            set
            {
                if (ViewModelExtensions.PropertyChanged(_staff.OnlinePaymentId, value))
                {
                    _staff.OnlinePaymentId = value;
                    OnPropertyChanged(nameof(OnlinePaymentId), true);
                }
            }
        }

        public EntityBaseViewModel StaffType
        {
            get => ViewModelExtensions.Select(StaffTypes, _staff.StaffType);
            set
            {
                if (value != null && ViewModelExtensions.PropertyChanged(_staff.StaffType, value.Id))
                {
                    _staff.StaffType = value.Id;
                    OnPropertyChanged(nameof(StaffType), true);
                }
            }
        }
        /// <summary>
        /// An empty Id stores null (no default group), and any other Id is parsed with int.Parse,
        /// which throws on a non-numeric Id.
        /// </summary>
        public EntityBaseViewModel DefaultGroup
        {
            get => ViewModelExtensions.Select(Groups, _staff.DefaultGroupId);
            set
            {
                if (value != null && ViewModelExtensions.PropertyChanged(_staff.DefaultGroupId, value.Id))
                {
                    if (value.Id.Equals(string.Empty))
                    {
                        _staff.DefaultGroupId = null;
                    }
                    else
                    {
                        _staff.DefaultGroupId = int.Parse(value.Id);
                    }
                    OnPropertyChanged(nameof(DefaultGroup), true);
                }
            }
        }

        /// <summary>
        /// True when the logged-in user may grant the permission level this staff member currently
        /// holds.
        /// </summary>
        public bool EnableUserModulePermission => Server.LoggedInUser.UserModulePermissionAvailable(_staff.UserModulePermission);
        public EntityBaseViewModel UserModulePermission
        {
            get => ViewModelExtensions.Select(UserModulePermissions, _staff.UserModulePermission);
            set
            {
                if (value != null && ViewModelExtensions.PropertyChanged(_staff.UserModulePermission, value.Id))
                {
                    // The Id is parsed to an int here and for StaffModulePermission, while the
                    // meal and task scheduler permissions keep the Id string as is.
                    _staff.UserModulePermission = int.Parse(value.Id);
                    OnPropertyChanged(nameof(UserModulePermission), true);
                }
            }
        }
        public bool DisplayStaffModulePermission => Server.StaffEnabled;
        public bool EnableStaffModulePermission => DisplayStaffModulePermission && Server.LoggedInUser.StaffModulePermissionAvailable(_staff.StaffModulePermission);
        public EntityBaseViewModel StaffModulePermission
        {
            get => ViewModelExtensions.Select(StaffModulePermissions, _staff.StaffModulePermission);
            set
            {
                if (value != null && ViewModelExtensions.PropertyChanged(_staff.StaffModulePermission, value.Id))
                {
                    _staff.StaffModulePermission = int.Parse(value.Id);
                    OnPropertyChanged(nameof(StaffModulePermission), true);
                }
            }
        }
        public bool DisplayMealModulePermission => Server.MealsEnabled;
        public EntityBaseViewModel MealModulePermission
        {
            get => ViewModelExtensions.Select(MealsModulesPermissions, _staff.MealModulePermission);
            set
            {
                if (value != null && ViewModelExtensions.PropertyChanged(_staff.MealModulePermission, value.Id))
                {
                    _staff.MealModulePermission = value.Id;
                    OnPropertyChanged(nameof(MealModulePermission), true);
                }
            }
        }
        public EntityBaseViewModel TaskSchedulerPermission
        {
            get => ViewModelExtensions.Select(GenericModulePermissions,_staff.TaskSchedulerPermission);
            set
            {
                if (value != null && ViewModelExtensions.PropertyChanged(_staff.TaskSchedulerPermission, value.Id))
                {
                    _staff.TaskSchedulerPermission = value.Id;
                    OnPropertyChanged(nameof(TaskSchedulerPermission), true);
                }
            }
        }

        /// <summary>
        /// Forwards to the base getter and setter, so a change still raises the DisplayName defined
        /// in this class.
        /// </summary>
        public override EntityBaseViewModel Active
        {
            get => base.Active;
            set => base.Active = value;
        }

        public ObservableCollectionEx<EntityBaseViewModel> StaffTypes { get; init; } = new ObservableCollectionEx<EntityBaseViewModel>();

        public ObservableCollectionEx<EntityBaseViewModel> Groups { get; init; } = new ObservableCollectionEx<EntityBaseViewModel>();

        public ObservableCollectionEx<EntityBaseViewModel> UserModulePermissions { get; init; } = new ObservableCollectionEx<EntityBaseViewModel>();

        public ObservableCollectionEx<EntityBaseViewModel> StaffModulePermissions { get; init; } = new ObservableCollectionEx<EntityBaseViewModel>();

        public ObservableCollectionEx<EntityBaseViewModel> MealsModulesPermissions { get; init; } = new ObservableCollectionEx<EntityBaseViewModel>();

        public ObservableCollectionEx<EntityBaseViewModel> GenericModulePermissions { get; init; } = new ObservableCollectionEx<EntityBaseViewModel>();

        /// <summary>
        /// Builds the model from the preview. CloseOnSaveOrCancel is decided once, from whether the
        /// preview's Id is 0.
        /// </summary>
        public EditStaffViewModel(UserManagerViewModel userManager, PersonPreview personPreview) : base (userManager)
        {
            _person = new StaffDetails(personPreview);
            CloseOnSaveOrCancel = IsNewPerson;
        }

        /// <summary>
        /// True when this record's Id equals the StaffId of the logged-in user.
        /// </summary>
        private bool EditingSelf => _staff.Id.Equals(Server.LoggedInUser.StaffId);

        /// <summary>
        /// Async routine to load data for this form
        /// </summary>
        /// <returns></returns>
        public async override Task<LRResult> PopulateAsync()
        {
            // Lookup lists are filled only after the server load succeeds. The permission lists
            // are filled only while empty, so a second populate keeps them.
            // OnAllPropertiesChanged, IsDirty and LoadRequired are set whether the load succeeded
            // or not, and a new person starts dirty.
            LRResult Result = new LRResult();

            Result = await Server.PopulateAsync(_staff);
            if (Result.Success)
            {
                PopulateCommon();

                _userManager.Populate(ActiveStatuses, EntityBase.Boolean);
                _userManager.Populate(StaffTypes,EntityBase.StaffTypes);
                _userManager.Populate(Groups, EntityBase.DefaultGroups);
                var ValidModulePermissions = new List<EntityBaseViewModel>();
                if (UserModulePermissions.Count.Equals(0))
                {
                    // Exceptionally we need repopulation when editing the logged in user;
                    if (EnableUserModulePermission || EditingSelf)
                    {
                        // Only levels the logged-in user may grant are kept. When editing self,
                        // any level whose parsed Id is above User.UserModuleStudAdmin is also
                        // dropped.
                        ValidModulePermissions.Clear();
                        // the list of valid Module Permissions, which is less than the complete list
                        foreach (EntityBase dr in Server.StaticCache[EntityBase.UserModulePermissions])
                        {
                            if (Server.LoggedInUser.UserModulePermissionAvailable(int.Parse(dr.Id)))
                            {
                                 if (!EditingSelf || int.Parse(dr.Id)<=User.UserModuleStudAdmin)
                                {
                                    ValidModulePermissions.Add(new EntityBaseViewModel(dr));
                                }
                            }
                        }
                        UserModulePermissions.AddRange(ValidModulePermissions);
                    }
                    else
                    {
                        // Users who cannot change this permission get the full list, so the
                        // current value can still be shown.
                        _userManager.Populate(UserModulePermissions, EntityBase.UserModulePermissions);
                    }
                }
                if (StaffModulePermissions.Count.Equals(0)) 
                {
                    if (EnableStaffModulePermission)
                    {
                        // The list is shared with the user permission step above and must be
                        // cleared first, or those entries would also be added to the staff
                        // permissions.
                        ValidModulePermissions.Clear();
                        foreach (EntityBase dr in Server.StaticCache[EntityBase.StaffModulePermissions])
                        {
                            if (Server.LoggedInUser.StaffModulePermissionAvailable(int.Parse(dr.Id)))
                            {
                                ValidModulePermissions.Add(new EntityBaseViewModel(dr));
                            }
                        }
                        StaffModulePermissions.AddRange(ValidModulePermissions);
                    }
                    else
                    {
                        _userManager.Populate(StaffModulePermissions, EntityBase.StaffModulePermissions);
                    }
                }
                _userManager.Populate(MealsModulesPermissions, EntityBase.MealsModulePermissions);
                _userManager.Populate(GenericModulePermissions, EntityBase.GenericModulePermissions);
            }
            OnAllPropertiesChanged();
            IsDirty = IsNewPerson;
            LoadRequired = (!Result.Success);
            return Result;
        }
        /// <summary>
        /// Returns the save result only. After a successful save the preview and bio details are
        /// refreshed, and a failed bio reload shows its own warning without changing that result.
        /// </summary>
        protected override async Task<LRResult> SaveAsync()
        {
            LRResult Result = await Server.SavePersonAsync(_staff);
            if (Result.Success)
            {
                await _userManager.RefreshPersonPreviewAsync(_person);
                await ReloadBioDetailsAsync();
                if (EditingSelf)
                {
                    // When editing self, the newly saved permission levels are passed on so the
                    // running session can re-check the logged-in user's permissions.
                    _userManager.ReCheckUserPermissions(_staff.UserModulePermission, _staff.StaffModulePermission);
                }
                OnBioPropertiesChanged();
            }
            return Result;
        }

    }

}

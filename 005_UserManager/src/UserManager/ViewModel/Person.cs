/*
 * Edit panels for students and visitors, a dialog for creating a visitor type, a biometric
 * enrolment panel and a small wrapper that exposes an entity's Id and Name to picklists. The
 * student and visitor editors wrap a details model held in the base class's _person. Their
 * properties write straight into that model and raise change notifications for every displayed
 * value that depends on the change. Each editor fills its model and picklists in PopulateAsync,
 * then writes through LiveRegisterDb.Server in SaveAsync and refreshes the preview and biometric
 * details. EnrolmentViewModel runs enrol, verify or identify on a worker thread against one
 * EnrolmentManager shared by all its instances, and reports progress through the Instructions
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Interop;

namespace UserManager.ViewModel
{
    public class EditStudentViewModel : EditPersonViewModel
    {
        /// <summary>
        /// Typed view of the base class's _person; the constructor always stores a StudentDetails
        /// there, so the cast holds.
        /// </summary>
        private Model.StudentDetails _student { get { return (Model.StudentDetails)_person; } }

        #region Details

        /// <summary>
        /// When Status is null or the student is not marked "N", the name is followed by the
        /// registration group name from the dynamic cache, or by nothing if no group is set;
        /// otherwise it is followed by the status. For example, an active Jane Smith in group 7B
        /// shows "Jane Smith (7B)", and an inactive one with status "Left" shows "Jane Smith
        /// (Left)".
        /// </summary>
        public string DisplayName { get { return $"{_student.FirstName} {_student.LastName}{(_student.Status == null || !_student.Active.Equals("N") ? (_student.RegGroupId == null ? "" : $" ({Model.LiveRegisterDb.Server.DynamicCache[Model.EntityBase.RegistrationGroups].ById(_student.RegGroupId.Value.ToString()).Name})") : $" ({_student.Status})")}";  } }
        /// <summary>
        /// Each setter writes only when PropertyChanged reports a different value, and also raises
        /// DisplayName because the name is part of it.
        /// </summary>
        public string LastName { get { return _student.LastName; } set { if (_student.LastName.PropertyChanged(value)) { _student.LastName = value; OnPropertyChanged("LastName"); OnPropertyChanged("DisplayName"); } } }
        public string FirstName { get { return _student.FirstName; } set { if (_student.FirstName.PropertyChanged(value)) { _student.FirstName = value; OnPropertyChanged("FirstName"); OnPropertyChanged("DisplayName"); } } }
        /// <summary>
        /// EnrolmentStatus is worked out from the student's Active flag, so setting Active also
        /// announces a change to it.
        /// </summary>
        public override EntityBaseViewModel Active { get => base.Active; set { base.Active = value; OnPropertyChanged("EnrolmentStatus"); } }
        /// <summary>
        /// The picklist's not-set entry has an empty Id, and choosing it clears Year to null; any
        /// other Id is parsed as the year number. A null selection is ignored.
        /// </summary>
        public EntityBaseViewModel Year { get { return YearGroups.Select(_student.Year); } set { if (value != null && _student.Year.PropertyChanged(value.Id)) { if (value.Id == string.Empty) { _student.Year = null; } else { _student.Year = Int32.Parse(value.Id); } OnPropertyChanged("Year"); } } }
        /// <summary>
        /// Same empty-Id rule as Year; DisplayName is raised too because it shows the group name.
        /// </summary>
        public EntityBaseViewModel RegGroup { get { return RegGroups.Select(_student.RegGroupId); } set { if (value != null && _student.RegGroupId.PropertyChanged(value.Id)) { if (value.Id == string.Empty) { _student.RegGroupId = null; } else { _student.RegGroupId = Int32.Parse(value.Id); } OnPropertyChanged("RegGroup"); OnPropertyChanged("DisplayName"); } } }
        public EntityBaseViewModel Gender { get { return Genders.Select(_student.Gender); } set { if (value != null && _student.Gender.PropertyChanged(value.Id)) { _student.Gender = value.Id; OnPropertyChanged("Gender"); } } }
        public string MISId { get { return _student.MISId; } set { if (_student.MISId.PropertyChanged(value)) { _student.MISId = value; OnPropertyChanged("MISId"); } } }
        public bool DisplayCashlessItems { get { return Model.LiveRegisterDb.Server.CashlessEnabled; } }
        /// <summary>
        /// FSB options only appear when cashless is enabled and the FSB schema is present.
        /// </summary>
        public bool FSBExists { get { return Model.LiveRegisterDb.Server.FSBSchemaExists && DisplayCashlessItems; } }
        public bool DisplayOnlinePaymentId { get { return (DisplayCashlessItems && (_student.OnlinePaymentId.Length > 0)); } }
        public string OnlinePaymentId { get { return _student.OnlinePaymentId; } }
        /// <summary>
        /// Shows the enrolment mode name from the static cache only for students whose Active flag
        /// is "Y"; all others get an empty string.
        /// </summary>
        public string EnrolmentStatus { get { return (_student.Active.Equals("Y") ? Model.LiveRegisterDb.Server.StaticCache[Model.EntityBase.EnrolmentModes].ById(_student.EnrolmentStatus).Name : ""); } }
        public string Source { get { return _student.Source; } }
        public bool DisplayUPN { get { return _student.UPN.Length > 0; } }
        public string UPN { get { return _student.UPN.ToNotSetString(); } }
        public bool DisplayAdmissionNo { get { return _student.AdmissionNo.Length > 0; } }
        public string AdmissionNo { get { return _student.AdmissionNo.ToNotSetString(); } }
        /// <summary>
        /// Picklist sources filled by PopulateAsync. The Select calls in the property getters above
        /// look up the current model value in these lists.
        /// </summary>
        public ObservableCollectionEx<EntityBaseViewModel> RegGroups { get; init; } = new ObservableCollectionEx<EntityBaseViewModel>();
        public ObservableCollectionEx<EntityBaseViewModel> YearGroups { get; init; } = new ObservableCollectionEx<EntityBaseViewModel>();
        public ObservableCollectionEx<EntityBaseViewModel> Genders { get; init; } = new ObservableCollectionEx<EntityBaseViewModel>();
        public bool DisplayDateOfBirth { get { return _student.DateOfBirth.HasValue; } }
        /// <summary>
        /// Formats as day/month/year, so 3 March 2010 becomes "03/03/2010". A missing date shows
        /// the not-set text instead.
        /// </summary>
        public string DateOfBirth { get { return (_student.DateOfBirth.HasValue ? _student.DateOfBirth.Value.ToString("dd/MM/yyyy") : "".ToNotSetString()); } }
        public bool DisplayAge { get { return (DisplayDateOfBirth && _student.Age.Length > 0); } }
        public string Age { get { return _student.Age; } }
        /// <summary>
        /// FSM and FSB share the BooleanStatuses list and store the chosen entry's Id unchanged.
        /// </summary>
        public EntityBaseViewModel FSM { get { return BooleanStatuses.Select(_student.FSM); } set { if (value != null && _student.FSM.PropertyChanged(value.Id)) { _student.FSM = value.Id; OnPropertyChanged("FSM"); } } }
        public EntityBaseViewModel FSB { get { return BooleanStatuses.Select(_student.FSB); } set { if (value != null && _student.FSB.PropertyChanged(value.Id)) { _student.FSB = value.Id; OnPropertyChanged("FSB"); } } }

        #endregion

        #region Construction Methods

        public EditStudentViewModel(UserManagerViewModel userManager, Model.PersonPreview personPreview) : base(userManager)
        {
            // _person is assigned before IsNewPerson is read on the next line.
            _person = new Model.StudentDetails(personPreview);
            // A new student's panel closes after save or cancel; an existing student's panel stays
            // open.
            CloseOnSaveOrCancel = IsNewPerson;
        }

        #endregion

        #region Overrides of EditPersonViewModel

        /// <summary>
        /// Loads the student, then fills the shared lists and this class's picklists.
        /// ActiveStatuses comes from the OnRoll set. Registration groups and years get a not-set
        /// entry, and genders get one with Id "U".
        /// </summary>
        public override async Task<Model.LRResult> PopulateAsync()
        {
            Model.LRResult Result = new Model.LRResult();
            Result = await Model.LiveRegisterDb.Server.PopulateAsync(_student);
            if (Result.Success)
            {
                PopulateCommon();

                _userManager.Populate(ActiveStatuses, Model.EntityBase.OnRoll);
                _userManager.Populate(RegGroups, Model.EntityBase.RegistrationGroups, new EntityBaseViewModel(Model.EntityBase.NotSetEntity()));
                _userManager.Populate(YearGroups, Model.EntityBase.Years, new EntityBaseViewModel(Model.EntityBase.NotSetEntity()));
                _userManager.Populate(Genders, Model.EntityBase.Genders, new EntityBaseViewModel(Model.EntityBase.NotSetEntity("U")));
            }
            // Raised whether or not the load succeeded, so bindings re-read whatever the model now
            // holds.
            this.OnAllPropertiesChanged();
            // A new person starts dirty so it can be saved straight away. LoadRequired stays true
            // after a failed load.
            IsDirty = IsNewPerson;
            LoadRequired = !Result.Success;
            return Result;
        }

        /// <summary>
        /// StartTask and EndTask bracket the save. On success the list preview is refreshed,
        /// biometric details are reloaded, and the bio properties are announced so the panel
        /// matches the stored record.
        /// </summary>
        protected override async Task<Model.LRResult> SaveAsync()
        {
            StartTask();
            Model.LRResult Result = await Model.LiveRegisterDb.Server.SavePersonAsync(_student);
            if (Result.Success)
            {
                await _userManager.RefreshPersonPreviewAsync(_person);
                await ReloadBioDetailsAsync();
                OnBioPropertiesChanged();
            }
            EndTask();
            return Result;
        }

        #endregion
    }

    /// <summary>
    /// Small dialog that creates or edits a visitor type and hands a saved type back to the visitor
    /// editor that opened it.
    /// </summary>
    public class EditVisitorTypeViewModel : UserManagerViewModelBase
    {
        #region Details

        private Model.VisitorTypeDetails _details;
        private EditVisitorViewModel _editVisitor;
        /// <summary>
        /// A TypeId of 0 marks a type not yet saved, so the title reads "Create Visitor Type";
        /// otherwise it reads "Edit Visitor Type".
        /// </summary>
        public string ProcessTitle { get { return $"{(_details.TypeId == 0 ? "Create " : "Edit ")}Visitor Type"; } }
        public string Description { get { return _details.Description; } set { if (_details.Description.PropertyChanged(value)) { _details.Description = value; OnPropertyChanged("Description"); } } }

        #endregion

        #region Construction Methods

        public EditVisitorTypeViewModel(UserManagerViewModel userManager, EditVisitorViewModel editVisitor, Model.VisitorTypeDetails details) : base(userManager)
        {
            _details = details;
            _editVisitor = editVisitor;
            CloseOnSaveOrCancel = true;
            // Both flags are set here so the dialog closes after save or cancel and turns modal
            // once edited.
            GoModalOnDirty = true;
        }

        #endregion

        #region Overrides

        public override async Task<Model.LRResult> PopulateAsync()
        {
            Model.LRResult Result = await Model.LiveRegisterDb.Server.PopulateAsync(_details);
            // A new type (TypeId 0) is dirty from the start so it can be saved without edits.
            IsDirty = _details.TypeId == 0;
            return Result;
        }

        /// <summary>
        /// Validates before saving; an invalid type returns its LastError without touching the
        /// database. After a successful save, the owning visitor editor reloads its type list and
        /// selects this type.
        /// </summary>
        protected override async Task<Model.LRResult> SaveAsync()
        {
            Model.LRResult Result = new Model.LRResult();
            if (_details.IsValid())
            {
                Result = await Model.LiveRegisterDb.Server.SaveAsync(_details);
                if (Result.Success)
                {
                    _editVisitor.SelectNewVisitorType(_details);
                }
            }
            else
            {
                Result.SetError(_details.LastError);
            }
            return Result;
        }

        #endregion
    }

    public class EditVisitorViewModel : EditPersonViewModel
    {
        #region Details

        private Model.VisitorDetails _visitor { get { return (Model.VisitorDetails)_person; } }
        /// <summary>
        /// A non-empty Title is put before the name. Status is added in parentheses only when it is
        /// set and ResolvedIsActive is false, so "Mr John Brown (Expired)" appears only for a
        /// visitor who is not currently valid.
        /// </summary>
        public string DisplayName { get { return $"{(_visitor.Title.Length == 0 ? "" : $"{_visitor.Title} ")}{_visitor.FirstName} {_visitor.LastName}{(_visitor.Status == null || ResolvedIsActive ? "" : $" ({_visitor.Status})")}"; } }
        public string LastName { get { return _visitor.LastName; } set { if (_visitor.LastName.PropertyChanged(value)) { _visitor.LastName = value; OnPropertyChanged("LastName"); OnPropertyChanged("DisplayName"); } } }
        public string FirstName { get { return _visitor.FirstName; } set { if (_visitor.FirstName.PropertyChanged(value)) { _visitor.FirstName = value; OnPropertyChanged("FirstName"); OnPropertyChanged("DisplayName"); } } }

        public string Title { get { return _visitor.Title; } set { if (_visitor.Title.PropertyChanged(value)) { _visitor.Title = value; OnPropertyChanged("Title"); OnPropertyChanged("DisplayName"); } } }
        /// <summary>
        /// False whenever the Active flag is "N". Otherwise today must fall inside the valid range,
        /// and a bound that is not set is replaced by today so it always passes. For example, a
        /// ValidFrom set to tomorrow gives false until that day arrives.
        /// </summary>
        public bool ResolvedIsActive
        {
            get
            {
                if (_visitor.Active.Equals("N")) return false;
                DateTime ReferenceFrom = (ValidFromSet ? ValidFrom.Date : DateTime.Today.Date);
                DateTime ReferenceTo = (ValidToSet ? ValidTo.Date : DateTime.Today.Date);
                return (ReferenceFrom <= DateTime.Today.Date && ReferenceTo >= DateTime.Today.Date);
            }
        }
        /// <summary>
        /// The validity setters raise DisplayName because ResolvedIsActive, and so the status
        /// suffix, depends on them.
        /// </summary>
        public bool ValidFromSet { get { return _visitor.ValidFromSet; } set { if (_visitor.ValidFromSet.PropertyChanged(value)) { _visitor.ValidFromSet = value; OnPropertyChanged("ValidFromSet"); OnPropertyChanged("DisplayName"); } } }
        public DateTime ValidFrom { get { return _visitor.ValidFrom; } set { if (_visitor.ValidFrom.PropertyChanged(value)) { _visitor.ValidFrom = value; OnPropertyChanged("ValidFrom"); OnPropertyChanged("DisplayName"); } } }
        public bool ValidToSet { get { return _visitor.ValidToSet; } set { if (_visitor.ValidToSet.PropertyChanged(value)) { _visitor.ValidToSet = value; OnPropertyChanged("ValidToSet"); OnPropertyChanged("DisplayName"); } } }
        public DateTime ValidTo { get { return _visitor.ValidTo; } set { if (_visitor.ValidTo.PropertyChanged(value)) { _visitor.ValidTo = value; OnPropertyChanged("ValidTo"); OnPropertyChanged("DisplayName"); } } }
        /// <summary>
        /// The chosen entry's Id is parsed as the integer type id.
        /// </summary>
        public EntityBaseViewModel VisitorType { get { return VisitorTypes.Select(_visitor.VisitorTypeId); } set { if (value != null && _visitor.VisitorTypeId.PropertyChanged(value.Id)) { _visitor.VisitorTypeId = Int32.Parse(value.Id); OnPropertyChanged("VisitorType"); } } }
        public EntityBaseViewModel Gender { get { return Genders.Select(_visitor.Gender); } set { if (value != null && _visitor.Gender.PropertyChanged(value.Id)) { _visitor.Gender = value.Id; OnPropertyChanged("Gender"); } } }

        public EntityBaseViewModel DBSChecked { get { return BooleanStatuses.Select(_visitor.DBSChecked); } set { if (value != null && _visitor.DBSChecked.PropertyChanged(value.Id)) { _visitor.DBSChecked = value.Id; OnPropertyChanged("DBSChecked"); } } }
        public string Organisation { get { return _visitor.Organisation; } set { if (_visitor.Organisation.PropertyChanged(value)) { _visitor.Organisation = value; OnPropertyChanged("Organisation"); } } }

        public override EntityBaseViewModel Active { get => base.Active; set => base.Active = value; }
        public ObservableCollectionEx<EntityBaseViewModel> VisitorTypes { get; init; } = new ObservableCollectionEx<EntityBaseViewModel>();
        public ObservableCollectionEx<EntityBaseViewModel> Genders { get; init; } = new ObservableCollectionEx<EntityBaseViewModel>();

        #endregion

        #region Construction Methods

        /// <summary>
        /// _person is assigned before IsNewPerson is read, and only new visitors close on save or
        /// cancel.
        /// </summary>
        public EditVisitorViewModel(UserManagerViewModel userManager, Model.PersonPreview personPreview) : base(userManager)
        {
            _person = new Model.VisitorDetails(personPreview);
            CloseOnSaveOrCancel = IsNewPerson;
        }

        #endregion

        #region Overrides of EditPersonViewModel

        /// <summary>
        /// Like the student load, except ActiveStatuses comes from the Boolean set and VisitorTypes
        /// has no not-set entry. Afterwards all properties are raised, IsDirty follows IsNewPerson,
        /// and LoadRequired is set after a failed load.
        /// </summary>
        public override async Task<Model.LRResult> PopulateAsync()
        {
            Model.LRResult Result = new Model.LRResult();
            Result = await Model.LiveRegisterDb.Server.PopulateAsync(_visitor);
            if (Result.Success)
            {
                PopulateCommon();

                _userManager.Populate(ActiveStatuses, Model.EntityBase.Boolean);
                _userManager.Populate(VisitorTypes, Model.EntityBase.VisitorTypes);
                _userManager.Populate(Genders, Model.EntityBase.Genders, new EntityBaseViewModel(Model.EntityBase.NotSetEntity("U")));
            }
            this.OnAllPropertiesChanged();
            IsDirty = IsNewPerson;
            LoadRequired = !Result.Success; 
            return Result;
        }

        /// <summary>
        /// On success, refreshes the list preview and the biometric details, as the student save
        /// does.
        /// </summary>
        protected override async Task<Model.LRResult> SaveAsync()
        {
            Model.LRResult Result = await Model.LiveRegisterDb.Server.SavePersonAsync(_visitor);
            if (Result.Success)
            {
                await _userManager.RefreshPersonPreviewAsync(_person);
                await ReloadBioDetailsAsync();
                OnBioPropertiesChanged();
            }
            return Result;
        }

        #endregion

        #region Visitor Type Methods

        private ICommand _AddVisitorTypeCommand;
        /// <summary>
        /// The command is created on first use and then reused.
        /// </summary>
        public ICommand AddVisitorTypeCommand { get { return _AddVisitorTypeCommand ?? (_AddVisitorTypeCommand = new RelayCommand(param => AddVisitorType())); } }
        private async void AddVisitorType()
        {
            // Passes this editor so the new type's dialog can call SelectNewVisitorType once the
            // type is saved.
            await _userManager.AddEditPanel(new EditVisitorTypeViewModel(_userManager, this, new Model.VisitorTypeDetails()));
        }
        /// <summary>
        /// Called by EditVisitorTypeViewModel after a save. Notifications are held back while the
        /// list is cleared and refilled from the source. The new id is then written into the model,
        /// and the editor is marked dirty because the visitor now differs from what is stored.
        /// </summary>
        public void SelectNewVisitorType(Model.VisitorTypeDetails details)
        {
            VisitorTypes.SupressNotification = true;
            VisitorTypes.Clear();
            _userManager.Populate(VisitorTypes, Model.EntityBase.VisitorTypes);
            VisitorTypes.SupressNotification = false;
            _visitor.VisitorTypeId = details.TypeId;
            OnPropertyChanged("VisitorType");
            IsDirty = true;
        }
        #endregion
    }

    /// <summary>
    /// Drives one biometric enrol, verify or identify run and shows its progress or errors in
    /// Instructions. CanClose tells the view when the user may dismiss it.
    /// </summary>
    public class EnrolmentViewModel : ViewModelBase
    {
        #region Details
        /// <summary>
        /// Static, so every panel uses the same manager. It is created on the first
        /// InitEnrolmentManager call and kept for later runs.
        /// </summary>
        private static Model.EnrolmentManager? _enrolManager = null;
        public static readonly string EnrolAction = "Enrol";
        public static readonly string VerifyAction = "Verify";
        public static readonly string IdentifyAction = "Identify";
        /// <summary>
        /// Action is matched case-insensitively against the three names, so "enrol" is treated as
        /// an enrol run.
        /// </summary>
        private bool IsEnrol { get { return Action.Equals(EnrolAction, StringComparison.CurrentCultureIgnoreCase); } }
        private bool IsVerify { get { return Action.Equals(VerifyAction, StringComparison.CurrentCultureIgnoreCase); } }
        private bool IsIdentify { get { return Action.Equals(IdentifyAction, StringComparison.CurrentCultureIgnoreCase); } }
        private string Action { get; init; }
        private EditPersonViewModel? Person { get; init; } 

        public string ProcessTitle { get; private set; }

        private bool _CanClose;
        public bool CanClose { get { return _CanClose; } set { if (_CanClose.PropertyChanged(value)) { _CanClose = value; OnPropertyChanged("CanClose"); } } }

        #endregion

        #region Overrides of ViewModelBase

        private UserManagerViewModel _userManager;
        private ICommand _CloseCommand;
        public ICommand CloseCommand { get { return _CloseCommand ?? (_CloseCommand = new RelayCommand(param => Close())); } }
        /// <summary>
        /// Clears the user manager's EnrolmentPanel. It is also called from a worker thread by
        /// AutoCloseAsync.
        /// </summary>
        private void Close()
        {
            _userManager.EnrolmentPanel = null;
        }

        #endregion

        #region Construction

        public ObservableCollectionEx<Model.EntityBase> Instructions { get; init; } = new ObservableCollectionEx<Model.EntityBase>();

        /// <summary>
        /// Asks the shared manager to reload its external database; does nothing if no manager has
        /// been created.
        /// </summary>
        public static void ReloadExternalDB()
        {
            if (_enrolManager != null) _enrolManager.ReloadExternalDB = true;
        }
        public static void Shutdown()
        {
            if (_enrolManager != null) _enrolManager.Shutdown(); 
        }

        /// <summary>
        /// Enrol and verify titles name the person, for example "Enrol Student: Jane Smith (7B)",
        /// built from the person type's ProperName and the editor's DisplayName. Identify keeps the
        /// bare action as its title.
        /// </summary>
        public EnrolmentViewModel(UserManagerViewModel userManager, EditPersonViewModel? person, string action)
        {
            _userManager = userManager;
            Action = action;
            Person = person;
            ProcessTitle = Action;
            if ((IsEnrol || IsVerify) && Person != null) 
            { 
                ProcessTitle = ProcessTitle + " " + Model.LiveRegisterDb.Server.PersonTypes.ById(Person.PersonType).ProperName + ": ";
                if (Person is EditStudentViewModel) ProcessTitle += ((EditStudentViewModel)Person).DisplayName;
                else if (Person is EditStaffViewModel) ProcessTitle += ((EditStaffViewModel)Person).DisplayName;
                else if (Person is EditVisitorViewModel) ProcessTitle += ((EditVisitorViewModel)Person).DisplayName;
            }
            SetInstruction("Initialising...");
        }

        /// <summary>
        /// The list is changed inside SyncContext because these helpers are called from Enrol,
        /// Verify and Identify, which run under Task.Run. The error helpers set CanClose to true so
        /// the user can dismiss the panel; the instruction helpers set it to false while work is in
        /// progress.
        /// </summary>
        private void SetError(string msg) { SyncContext(param => { Instructions.Clear(); Instructions.Add(new Model.EntityBase("", msg)); }, null); CanClose = true; }
        private void SetError(string[] args) { SetError(new List<string>(args)); }
        private void SetError(List<string> msgs) { SyncContext(param => { Instructions.SupressNotification = true; Instructions.Clear(); foreach (var msg in msgs) Instructions.Add(new Model.EntityBase("", msg)); Instructions.SupressNotification = false; }, null); CanClose = true; }
        private void SetInstruction(string msg) { SyncContext(param => { Instructions.Clear(); Instructions.Add(new Model.EntityBase("", msg)); }, null);  CanClose = false; }
        private void SetInstruction(List<string> msgs) { SyncContext(param => { Instructions.SupressNotification = true; Instructions.Clear(); foreach (var msg in msgs) Instructions.Add(new Model.EntityBase("", msg)); Instructions.SupressNotification = false; }, null); CanClose = false; }

        /// <summary>
        /// Runs the chosen action on a pool thread and awaits it. An unrecognised action only shows
        /// an error. EnrolmentComplete is then called on the shared manager whenever one exists,
        /// including after errors.
        /// </summary>
        public async Task ProcessAsync()
        {
            if (IsEnrol)
            {
                await Task.Run(() =>
                {
                    Enrol();
                });
                
            }
            else if (IsVerify)
            {
                await Task.Run(() =>
                {
                    Verify();
                });
                
            }
            else if (IsIdentify)
            {
                await Task.Run(() =>
                {
                    Identify();
                });
                
            }
            else
            {
                SetError("Unknown Action");
            }
            if (_enrolManager != null) _enrolManager.EnrolmentComplete();
        }

        /// <summary>
        /// Steps run in order: validate matching modes, find a device, load the licences for the
        /// device's HWID, then apply each licence. It returns true only when every licence is
        /// applied without error. Every failure path shows its own error before returning false, so
        /// callers show nothing more.
        /// </summary>
        private bool InitEnrolmentManager()
        {
            try
            {
                if (_enrolManager == null) _enrolManager = new Model.EnrolmentManager();
                _enrolManager.InstructionEventHandler += _enrolManager_InstructionEventHandler;
                if (_enrolManager.ValidateMatchingModes())
                {
                    SetInstruction("Finding Biometric Devices...");
                    if (_enrolManager.DeviceConnected())
                    {
                        SetInstruction("Loading Licence Details...");
                        Model.LRResult<List<Model.EntityBase>> lResult = Model.LiveRegisterDb.Server.LoadEnrolmentLicences(_enrolManager.HWID);
                        if (lResult.Success)
                        {
                            if (lResult.ReturnValue != null)
                            {
                                List<string> Errors = new List<string>();
                                // Errors from every licence are collected before reporting, so one
                                // failure does not hide another.
                                lResult.ReturnValue.ForEach(licence =>
                                {
                                    if (!_enrolManager.SetLicenceDetails(licence.Id, licence.Name))
                                    {
                                        Errors.AddRange(_enrolManager.Errors);
                                    }
                                });
                                if (Errors.Count == 0) return true;
                                SetError(Errors);
                                return false;
                            }
                            else
                            {
                                SetError(new string[] { "Failed to obtain licence", "No licences loaded" });
                                return false;
                            }
                        }
                        else
                        {
                            SetError(new string[] { "Failed to obtain licence", lResult.Error });
                            return false;
                        }
                    }
                    else
                    {
                        SetError(_enrolManager.Errors);
                        return false;
                    }
                }
                else
                {
                    SetError(_enrolManager.Errors);
                    return false;
                }
            }
            catch (FileNotFoundException exc)
            {
                AddDllException("Missing Enrolment Dll", exc);
                return false;
            }
            catch (BadImageFormatException exc)
            {
                AddDllException("Invalid Enrolment Dll", exc);
                return false;
            }
            catch (Exception exc)
            {
                AddDllException("Biometric Device Error", exc);
                return false;
            }
        }

        /// <summary>
        /// Replaces the instruction list with the manager's messages as they arrive. CanClose is
        /// left as it is.
        /// </summary>
        private void _enrolManager_InstructionEventHandler(object? sender, Model.InstructionEventArgs e)
        {
            SyncContext(param => { Instructions.SupressNotification = true; Instructions.Clear(); foreach (string str in e.Messages) Instructions.Add(new Model.EntityBase("", str)); Instructions.SupressNotification = false; }, null);
        }

        private void AddDllException(string ErrorDesc, Exception exc)
        {
            string msg = exc.Message;
            string matchStr = "Could not load file or assembly '";
            if (msg.IndexOf(matchStr, StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                msg = msg.Substring(msg.IndexOf(matchStr) + matchStr.Length);
                if (msg.IndexOf(", Version", StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    msg = msg.Substring(0, msg.IndexOf(", Version", StringComparison.CurrentCultureIgnoreCase));
                    SetError(new string[] { ErrorDesc, msg });
                }
                else
                {
                    SetError(new string[] { "Biometric Device Error", exc.Message });
                }

            }
            else
            {
                SetError(new string[] { "Biometric Device Error", exc.Message });
            }
        }

        /// <summary>
        /// Needs a person with biometric consent. A clean success shows the messages, marks the
        /// external database for reload, closes automatically and reloads bio details. Success with
        /// warnings shows the messages as an error so the user must close the panel, but still
        /// reloads. Any other status only shows the error.
        /// </summary>
        private void Enrol()
        {
            if (Person != null)
            {
                if (Person.BioConsent)
                {
                    if (InitEnrolmentManager() && _enrolManager != null)
                    {
                        Model.EnrolmentResults results = _enrolManager.Enrol(Person.Id, Person.PersonType);
                        switch (results.Status)
                        {
                            case Model.EnrolmentResultStatus.Succeeded:
                                SetInstruction(results.Messages);
                                _enrolManager.ReloadExternalDB = true;
                                Complete(true, true);
                                break;
                            case Model.EnrolmentResultStatus.SucceededWithWarnings:
                                SetError(results.Messages);
                                _enrolManager.ReloadExternalDB = true;
                                Complete(false, true);
                                break;
                            default:
                                //Error
                                SetError(results.Messages);
                                break;
                        }
                    }
                }
                else
                {
                    SetError("No Consent Has Been Provided");
                }
            }
            else
            {
                SetError("No Person Selected");
            }
        }

        /// <summary>
        /// Checks against the person's stored prints in FPrints. Only a clean success closes
        /// automatically, and bio details are not reloaded because nothing was stored.
        /// </summary>
        private void Verify()
        {
            if (Person != null)
            {
                if (Person.BioConsent)
                {
                    if (InitEnrolmentManager() && _enrolManager != null)
                    {
                        Model.EnrolmentResults results = _enrolManager.Verify(Person.Id, Person.PersonType, Person.FPrints);
                        switch (results.Status)
                        {
                            case Model.EnrolmentResultStatus.Succeeded:
                                SetInstruction(results.Messages);
                                Complete(true, false);
                                break;
                            default:
                                //Error
                                SetError(results.Messages);
                                break;
                        }
                    }
                }
                else
                {
                    SetError("No Consent Has Been Provided");
                }
            }
            else
            {
                SetError("No Person Selected");
            }
        }

        /// <summary>
        /// No person or consent is needed. A match opens the identified person in the edit panel.
        /// Warnings still open that person but leave the panel open with the messages shown as an
        /// error.
        /// </summary>
        private void Identify()
        {
            if (InitEnrolmentManager() && _enrolManager != null)
            {
                Model.EnrolmentResults results = _enrolManager.Identify();
                switch (results.Status)
                {
                    case Model.EnrolmentResultStatus.Succeeded:
                        SetInstruction(results.Messages);
                        Complete(true, false, results.IdentifiedPerson);
                        break;
                    case Model.EnrolmentResultStatus.SucceededWithWarnings:
                        SetError(results.Messages);
                        Complete(false, false, results.IdentifiedPerson);
                        break;
                    default:
                        //Error
                        SetError(results.Messages);
                        break;
                }
            }
        }

        /// <summary>
        /// Starts the chosen follow-up tasks together and awaits them all through LRResultAsync. It
        /// is async void and is called from the worker thread running the action.
        /// </summary>
        private async void Complete(bool AutoClose, bool ReloadBioDetails, Model.PersonPreview? IdentifiedPerson = null)
        {
            Model.LRResultAsync CompleteTasks = new Model.LRResultAsync();
            if (AutoClose) CompleteTasks.AddTask(AutoCloseAsync());
            if (ReloadBioDetails && Person != null) CompleteTasks.AddTask(Person.ReloadBioDetailsAsync());
            if (IdentifiedPerson != null) CompleteTasks.AddTask(_userManager.ShowPersonInEditPanel(IdentifiedPerson));
            await CompleteTasks.AwaitResults();
        }
        /// <summary>
        /// Waits two seconds on a pool thread so the final message can be read, then closes the
        /// panel.
        /// </summary>
        private async Task<Model.LRResult> AutoCloseAsync()
        {
            await Task.Run(() => { Thread.Sleep(2000); Close(); });
            return new Model.LRResult();
        }
        #endregion
    }
    /// <summary>
    /// Read-only picklist item; Id and Name come straight from the wrapped entity.
    /// </summary>
    public class EntityBaseViewModel : ViewModelBase
    {
        private Model.EntityBase _entity;
        public string Id { get { return _entity.Id; } }
        public string Name { get { return _entity.Name; } }

        public EntityBaseViewModel(Model.EntityBase entity)
        {
            _entity = entity;
        }
    }
}

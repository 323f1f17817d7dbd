/*
 * Backs the user manager's main screen. It loads the person types the logged-in user may manage
 * and narrows people by person type, filter entity type, filter entity and active filter. Searches
 * run on a background task, and typed text then filters the results. Selecting a person type
 * cascades through the setters: it fills and picks a filter entity type, which fills and picks a
 * filter entity, which raises the search event. Opened people sit on a stack of edit panels,
 * alongside a lock-guarded modal counter, a single message box slot and login state.
 * AvailablePersonTypes stays empty until ReloadSettingsAsync has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Fenlaza.IEngine;
using SecuGen.FDxSDKPro.Windows;
using UserManager.Model;

namespace UserManager.ViewModel
{
    /// <summary>
    /// Passes itself to the person type, preview, edit, message box, login, enrolment and find card
    /// view models it builds, which makes this instance the owner of the selection, search and
    /// panel state those objects share.
    /// </summary>
    public class UserManagerViewModel : ViewModelBase
    {
        // Objects
        private object _ModalCountLockObject { get; init; } = new object();
        /// <summary>
        /// Filled once by ReloadSettingsAsync with only the person types whose CanManage is true,
        /// and pruned by ReCheckUserPermissions when the user's permissions change.
        /// </summary>
        public ObservableCollectionEx<PersonTypeViewModel> AvailablePersonTypes { get; init; } = new ObservableCollectionEx<PersonTypeViewModel>();
        /// <summary>
        /// Rebuilt by the SelectedPersonType setter from the chosen type's FilterEntityTypes,
        /// keeping only those with at least one filter entity.
        /// </summary>
        public ObservableCollectionEx<FilterEntityTypeViewModel> AvailableFilterEntityTypes { get; init; } = new ObservableCollectionEx<FilterEntityTypeViewModel>();

        /// <summary>
        /// Defines if the filter entity control should by displayed. 
        /// </summary>
        private bool _DisplayFilterEntities = true;

        /// <summary>
        /// Rebuilt by the SelectedFilterEntityType setter from the chosen filter entity type's
        /// FilterEntities.
        /// </summary>
        public ObservableCollectionEx<FilterEntityViewModel> AvailableFilterEntities { get; init; } = new ObservableCollectionEx<FilterEntityViewModel>();
        /// <summary>
        /// Filled from the static cache's Active entries the first time ReloadSettingsAsync finds
        /// it empty; later reloads leave it as it is.
        /// </summary>
        public ObservableCollectionEx<ActiveFilterViewModel> ActiveFilters { get; init; } = new ObservableCollectionEx<ActiveFilterViewModel>();
        /// <summary>
        /// Raw results of the last search, rebuilt from LiveRegisterDb.Server.FilteredPeople each
        /// time a search succeeds.
        /// </summary>
        public ObservableCollectionEx<PersonPreviewViewModel> SearchResults { get; init; } = new ObservableCollectionEx<PersonPreviewViewModel>();
        /// <summary>
        /// The subset of SearchResults that passes the current text filter; FilterSearchResults is
        /// the only method here that writes it.
        /// </summary>
        public ObservableCollectionEx<PersonPreviewViewModel> FilteredSearchResults { get; init; } = new ObservableCollectionEx<PersonPreviewViewModel>();

        /// <summary>
        /// Raised by OnPerformSearch when the filter entity or active filter selection changes. The
        /// constructor hooks it to a handler that runs PerformSearchAsync, so the setters
        /// themselves stay synchronous.
        /// </summary>
        private event EventHandler PerformSearchEventHandler;

        protected void OnPerformSearch()
        {
            if (PerformSearchEventHandler != null)
            {
                PerformSearchEventHandler(this, new EventArgs());
            }
        }

        // Variables
        private string _FilterString { get; set; } = "";

        /// <summary>
        /// Guards SearchInProgress so that only one caller can switch it from false to true.
        /// </summary>
        private object SearchInProgressLockObject = new object();

        /// <summary>
        /// Text bound to the filter box; every change to it reruns FilterSearchResults.
        /// </summary>
        private string _EnteredFilterString = "";

        /// <summary>
        /// Search screen for the selected person type; it is replaced with a new instance whenever
        /// the person type changes to a student, staff or visitor type.
        /// </summary>
        private ViewModelBase? _CurrentSearchViewModel = null;


        /// <summary>
        /// Hooks both internal events before anything can raise them and wires busy-state handling
        /// from the base class. It then creates the connection selection view model, which leaves
        /// IsLoggedIn false until LoginViewModel is set to null.
        /// </summary>
        public UserManagerViewModel()
        {
            // Add all the event handlers
            PerformSearchEventHandler += UserManagerViewModel_PerformSearchEventHandler;
            SelectedPersonChangedEventHandler += UserManagerViewModel_SelectedPersonChangedEventHandler;

            // Wire up Busy Change Event Handling
            WireBusyEventHandler();

            // Load the Settings from the File
            LoginViewModel = new SelectConnectionViewModel(this);
        }

        /// <summary>
        /// Builds the window title from server state on each read: an optional version and site
        /// name, then the username in brackets, followed by the user module permission name when a
        /// staff member is logged in. With no version, no site and a StaffId of 0, the result is
        /// "Live Register User Manager (" plus the username plus ")".
        /// </summary>
        public string AppTitle
        {
            get
            {
                string ReturnValue = "Live Register User Manager";

                if (LiveRegisterDb.Server.AppVersion.Length > 0)
                {
                    ReturnValue = ReturnValue + " v" + LiveRegisterDb.Server.AppVersion;
                }

                if (LiveRegisterDb.Server.SiteName.Length > 0)
                {
                    ReturnValue = ReturnValue + " - " + LiveRegisterDb.Server.SiteName;
                }

                ReturnValue = ReturnValue + " (" + LiveRegisterDb.Server.Username;

                // A StaffId above zero marks a logged-in staff member; the permission name is
                // looked up only in that case.
                if (LiveRegisterDb.Server.LoggedInUser.StaffId > 0)
                {
                    // Get the user module permission
                    LREntityList<EntityBase> UserModulePermissions = LiveRegisterDb.Server.StaticCache[EntityBase.UserModulePermissions];
                    if (UserModulePermissions != null)
                    {
                        EntityBase UserModulePermission = null;

                        foreach (EntityBase UMP in UserModulePermissions)
                        {
                            // Entity ids are compared as strings, so the numeric
                            // UserModulePermission is matched through its ToString form, and the
                            // first matching entry wins.
                            if (UMP.Id.Equals(LiveRegisterDb.Server.LoggedInUser.UserModulePermission.ToString()))
                            {
                                UserModulePermission = UMP;
                                break;
                            }
                        }

                        // If no cached entry has that id, the title simply leaves out the
                        // permission name.
                        if (UserModulePermission != null)
                        {
                            ReturnValue = ReturnValue + " - " + UserModulePermission.Name;

                        }
                    }
                }

                ReturnValue = ReturnValue + ")";

                return ReturnValue;
            }
        }

        /// <summary>
        /// Reacts to SelectedPerson changes. Clearing the selection closes the edit panels through
        /// CloseEditPanel, while a new selection asks the preview to select itself asynchronously.
        /// </summary>
        async private void UserManagerViewModel_SelectedPersonChangedEventHandler(object? sender, EventArgs e)
        {
            if (_SelectedPerson == null)
            {
                CloseEditPanel();
            }
            else
            {
                await _SelectedPerson.SelectAsync();
            }
        }

        /// <summary>
        /// Async void bridge from the event to PerformSearchAsync. The returned LRResult is
        /// discarded; failures surface only through the warning PerformSearchAsync shows.
        /// </summary>
        async private void UserManagerViewModel_PerformSearchEventHandler(object? sender, EventArgs e) => await PerformSearchAsync();

        /// <summary>
        /// Reloads the first preview in SearchResults whose Id and PersonType both match the given
        /// person, then stops; if none matches, nothing happens. FilteredSearchResults holds the
        /// same preview instances, so matching entries there show the reload too.
        /// </summary>
        async public Task RefreshPersonPreviewAsync(PersonDetails? person)
        {
            foreach(PersonPreviewViewModel ppv in SearchResults)
            {
                if(person.Id.Equals(ppv.Id) && person.PersonType.Equals(ppv.PersonType))
                {
                    await ppv.ReloadAsync();
                    return;
                }
            }
        }

        private RelayCommand? _RefreshCommand = null;

        public ICommand? RefreshCommand
        {
            get
            {
                // Created on first read and reused afterwards, so bindings always get the same
                // command instance.
                return _RefreshCommand ??= new RelayCommand(param => RefreshDB());
            }
        }

        /// <summary>
        /// Keeps the user's place across a refresh. It records the three selections, reloads, then
        /// restores them, falling back to the first entry when an old filter entity type or filter
        /// entity no longer exists. Notifications on both filter lists are held off for the whole
        /// method and lifted at the end, even when the reload fails.
        /// </summary>
        private async void RefreshDB()
        {
            // Store the current values
            PersonTypeViewModel? currentPersonType = SelectedPersonType;
            FilterEntityTypeViewModel? currentFilterEntityType = SelectedFilterEntityType;
            FilterEntityViewModel? currentFilterEntity = SelectedFilterEntity;

            AvailableFilterEntityTypes.SupressNotification = true;
            AvailableFilterEntities.SupressNotification = true;

            // Restoring runs only after a successful reload. Setting SelectedPersonType to null
            // and then back forces its setter to run again, because the setter ignores an
            // unchanged value; that rebuilds the filter entity types. On failure the warning is
            // already shown and the filter lists stay as the reload cleared them.
            if (await ReloadSettingsAsync())
            {
                // Clear the editing panel
                SelectedPersonType = null;

                // Reselect the required person type which will refresh the filter entity types
                SelectedPersonType = currentPersonType;

                // Check if the existing filter entity type is in the list
                if (currentFilterEntityType != null)
                {
                    // Select is given the old Id, and its result, possibly null, is checked below.
                    // Setting the property cascades into refilling AvailableFilterEntities and
                    // picking a filter entity.
                    SelectedFilterEntityType = AvailableFilterEntityTypes.Select(currentFilterEntityType.Id);

                    // Otherwise select the first in the list
                    if (SelectedFilterEntityType == null && AvailableFilterEntityTypes.Count > 0)
                    {
                        SelectedFilterEntityType = AvailableFilterEntityTypes[0];
                    }
                }

                // Check if the existing filter entity is in the list
                if (currentFilterEntity != null)
                {
                    // Same restore for the filter entity. A SelectedFilterEntity value that
                    // differs from the current one raises the search event.
                    SelectedFilterEntity = AvailableFilterEntities.Select(currentFilterEntity.Id);

                    // Otherwise select the first in the list
                    if (SelectedFilterEntity == null && AvailableFilterEntities.Count > 0)
                    {
                        SelectedFilterEntity = AvailableFilterEntities[0];
                    }
                }
            }

            // Both lists resume notifications on every path, since the reload outcome only decides
            // whether the selections are restored.
            AvailableFilterEntityTypes.SupressNotification = false;
            AvailableFilterEntities.SupressNotification = false;
        }

        /// <summary>
        /// Reloads the person types and the database and returns whether all of it succeeded.
        /// ActiveFilters and AvailablePersonTypes are filled only while empty, so repeated calls
        /// refresh the existing person type view models rather than recreate them. All reload tasks
        /// are started together and awaited as one combined result.
        /// </summary>
        public async Task<bool> ReloadSettingsAsync()
        {
            LRResult Result = new LRResult();

            // Both filter lists are emptied before anything reloads, so a failed reload leaves
            // them empty.
            SyncContext(delegate (object? param) { AvailableFilterEntityTypes.Clear(); }, null);
            SyncContext(delegate (object? param) { AvailableFilterEntities.Clear(); }, null);

            // Start the task
            StartTask();

            // Now fill the available active filters
            if (ActiveFilters.Count == 0)
            {
                // Static cache entries under EntityBase.Active become the active filter choices,
                // in cache order.
                foreach (EntityBase ab in LiveRegisterDb.Server.StaticCache[EntityBase.Active])
                {
                    SyncContext(delegate (object? param) { ActiveFilters.Add(new ActiveFilterViewModel(ab)); }, null);
                }
            }

            // Get the available Person Types
            if (AvailablePersonTypes.Count == 0)
            {
                foreach (PersonTypeEntity pte in LiveRegisterDb.Server.PersonTypes)
                {
                    // A view model is built for every person type, but only those whose CanManage
                    // is true are added to the list.
                    PersonTypeViewModel? ptvm = new PersonTypeViewModel(this, pte);

                    // Can the user manage this person type?
                    if (ptvm.CanManage)
                    {
                        SyncContext(delegate (object? param) { AvailablePersonTypes.Add(ptvm); }, null);
                    }
                }
            }

            // Now we need to reload all the available person types
            LRResultAsync LRRA = new LRResultAsync();
            // Each person type reloads alongside the others; the tasks start when the calls are
            // made here, and LRRA only awaits them later.
            foreach(PersonTypeViewModel ptvm in AvailablePersonTypes)
            {
                LRRA.AddTask(ptvm.ReloadSettingsAsync());
            }

            // Add the static update
            LRRA.AddTask(LiveRegisterDb.Server.ReloadDatabaseAsync());

            // Result absorbs the combined outcome of all the reload tasks; Success below is read
            // from that combined result.
            Result.AddResult(await LRRA.AwaitResults());

            if (Result.Success)
            {
                // Set the default Person Type
                if (SelectedPersonType == null && AvailablePersonTypes.Count > 0)
                {
                    // The first managed person type is picked only when none is selected yet.
                    // Setting it runs the whole selection cascade, and with it the first search.
                    SelectedPersonType = AvailablePersonTypes[0];
                }
            }
            else
            {
                // On failure the person type selection is left untouched and the error text is
                // shown as a warning.
                ShowWarning(Result.Error);
            }

            // Stop the task
            EndTask();

            // RefreshDB uses this flag to decide whether to restore its saved selections.
            return Result.Success;
        }

        /// <summary>
        /// Applies the new module permissions to the logged-in user and drops person types the user
        /// can no longer manage. CanManage is re-read only on view models already in the list, so
        /// this method never adds types; ReloadSettingsAsync adds them only when the list is empty.
        /// </summary>
        public void ReCheckUserPermissions(int newUserModulePermission, int newStaffModulePermission)
        {
            // Store the new permissions on the logged in user
            LiveRegisterDb.Server.LoggedInUser.UserModulePermission = newUserModulePermission;
            LiveRegisterDb.Server.LoggedInUser.StaffModulePermission = newStaffModulePermission;

            // Find the person types the user can no longer manage
            List<PersonTypeViewModel> RemovedPersonTypes = new List<PersonTypeViewModel>();
            // Candidates are gathered first and removed in a second loop, so AvailablePersonTypes
            // is not changed while it is being enumerated.
            foreach (PersonTypeViewModel ptvm in AvailablePersonTypes)
            {
                if (!ptvm.CanManage)
                {
                    RemovedPersonTypes.Add(ptvm);
                }
            }

            foreach (PersonTypeViewModel ptvm in RemovedPersonTypes)
            {
                AvailablePersonTypes.Remove(ptvm);
            }

            // Make sure a valid person type is selected
            if (SelectedPersonType == null || !AvailablePersonTypes.Contains(SelectedPersonType))
            {
                // If the selection was removed, the first remaining type is selected; when none
                // remain, the old selection stays in place.
                if (AvailablePersonTypes.Count > 0)
                {
                    SelectedPersonType = AvailablePersonTypes[0];
                }
            }

            // The title includes the permission name and the add and delete flags depend on the
            // selected type, so all four are re-announced.
            OnPropertyChanged("AppTitle", true);
            OnPropertyChanged("CanAddUser", true);
            OnPropertyChanged("CanDeleteUser", true);
            OnPropertyChanged("CanAddOrDeleteUser", true);
        }


        /// <summary>
        /// Runs one search at a time. The flag is claimed under the lock before the first await, so
        /// a request that arrives mid-search finds SearchInProgress true and returns null without
        /// searching or queuing. For example, picking a person type can raise the search event
        /// twice, once from the filter entity and once from the active filter; the second is
        /// dropped while the first is still running.
        /// </summary>
        private async Task<LRResult> PerformSearchAsync()
        {
            LRResult? Result = null;

            bool DoSearch = false;

            // Only allow one search at a time
            // Lock the search flag
            lock (SearchInProgressLockObject)
            {
                if (!SearchInProgress)
                {
                    DoSearch = true;
                    SearchInProgress = true;
                }
            }


            if (DoSearch)
            {
                // Start the task
                StartTask();

                // Start the search in the background
                Result = await Task.Run(() => PerformSearch());

                // Result is null when PerformSearch found a selection missing. In that case
                // nothing is added and SearchResults stays cleared.
                if (Result != null)
                {
                    if (Result.Success)
                    {
                        // Copy the filtered people to the search results
                        SearchResults.SupressNotification = true;
                        // After the await, the server's FilteredPeople are wrapped in new preview
                        // view models, with notifications held until the whole batch is in. The
                        // last text filter is then reapplied to the fresh results.
                        foreach (PersonPreview pp in LiveRegisterDb.Server.FilteredPeople)
                        {
                            SearchResults.Add(new PersonPreviewViewModel(this, pp));
                        }
                        SearchResults.SupressNotification = false;

                        // Run the filter on the results
                        FilterSearchResults(_FilterString);
                    }
                    else
                    {
                        ShowWarning(Result.Error);
                    }
                }

                // Stop the task
                EndTask();

                // Clear the Search in Progress flag
                lock (SearchInProgressLockObject)
                {
                    // The flag is released only after copying and filtering are done, so a new
                    // search cannot clear SearchResults while this one is still filling it.
                    SearchInProgress = false;
                }
            }

            // Null when the search was skipped or the selections were incomplete.
            return Result;
        }


        // This needs to be done off the UI Thread to not block the progress bar
        private LRResult PerformSearch()
        {
            // Runs on a thread-pool thread through Task.Run. The clear is routed through
            // SyncContext, while the selections are read directly. The search needs all four of
            // person type, filter entity type, filter entity and active filter; otherwise null is
            // returned.
            LRResult? Result = null;

            // Clear the search results
            SyncContext(delegate (object? param) { SearchResults.Clear(); }, null);

            // This StartTask and EndTask pair nests inside the pair in PerformSearchAsync, and is
            // kept balanced here as well.
            StartTask();

            // Do the filter search
            if (SelectedPersonType != null && SelectedFilterEntityType != null && SelectedFilterEntity != null && SelectedActiveFilter != null)
            {
                Result = SelectedFilterEntity.PerformSearch(SelectedPersonType, SelectedFilterEntityType, SelectedActiveFilter);
            }

            EndTask();

            return Result;
        }

        /// <summary>
        /// This section defines the event handlers
        /// Can be modal or not, so we need to be able to launch and track them
        /// </summary>

        protected void OnIsModalChanged()
        {
            // Call the notification
            OnPropertyChanged("IsModal", true);
            // CanExit reads IsModal, so it is re-announced whenever the modal count changes.
            OnPropertyChanged("CanExit", true);
        }
        /// <summary>
        /// Both methods change the count and announce it while holding _ModalCountLockObject, which
        /// IsModal also takes. An EndModal without a matching BeginModal takes the count below
        /// zero, and IsModal then stays false until enough BeginModal calls bring it back above
        /// zero.
        /// </summary>
        public void BeginModal() { lock(_ModalCountLockObject) { _ModalCount++; OnIsModalChanged(); } }
        public void EndModal() { lock (_ModalCountLockObject) { _ModalCount--; OnIsModalChanged();} }

        /// <summary>
        /// Number of open modal operations. For example, two BeginModal calls and one EndModal
        /// leave 1, so IsModal is true; CloseEditPanel drains it back to zero.
        /// </summary>
        private int _ModalCount { get; set; } = 0;

        public bool IsModal
        {
            get
            {
                lock (_ModalCountLockObject) { return _ModalCount > 0; }
            }
        }

        /// <summary>
        /// Exit is allowed only when the server is idle, no modal is open and no enrolment panel is
        /// showing. The EnrolmentPanel setter and OnIsModalChanged both re-announce it.
        /// </summary>
        public bool CanExit { get { return !IsServerBusy && !IsModal && EnrolmentPanel == null; } }

        /// <summary>
        /// Same as the overload below, without a Not Set entry.
        /// </summary>
        public void Populate(ObservableCollectionEx<EntityBaseViewModel> options, string entityType)
        {
            Populate(options, entityType, null);
        }

        /// <summary>
        /// Fills an empty options list with notSetOption first, when given, followed by the static
        /// cache entries for entityType, or the dynamic cache entries if the static cache lacks the
        /// key. A list that already has items is left alone, so repeated calls add nothing. If
        /// neither cache has the key, the list gets only the Not Set entry or stays empty.
        /// </summary>
        public void Populate(ObservableCollectionEx<EntityBaseViewModel> options, string entityType, EntityBaseViewModel notSetOption)
        {
            // Only populate the options if there are none existing
            if (options.Count == 0)
            {
                List<EntityBaseViewModel> NewOptions = new List<EntityBaseViewModel>();

                // Add the Not Set options if it was defined
                if (notSetOption != null)
                {
                    NewOptions.Add(notSetOption);
                }

                // The static cache wins when both caches hold the key.
                if (LiveRegisterDb.Server.StaticCache.ContainsKey(entityType))
                {
                    foreach (EntityBase eb in LiveRegisterDb.Server.StaticCache[entityType])
                    {
                        NewOptions.Add(new EntityBaseViewModel(eb));
                    }
                }
                else if (LiveRegisterDb.Server.DynamicCache.ContainsKey(entityType))
                {
                    foreach (EntityBase eb in LiveRegisterDb.Server.DynamicCache[entityType])
                    {
                        NewOptions.Add(new EntityBaseViewModel(eb) );
                    }
                }

                // Add the options to the existing list
                options.AddRange(NewOptions);
            }
        }

        public ViewModelBase? CurrentSearchViewModel
        {
            get
            {
                return _CurrentSearchViewModel;
            }

            set
            {
                if (_CurrentSearchViewModel != value)
                {
                    _CurrentSearchViewModel = value;
                    OnPropertyChanged("CurrentSearchViewModel", true);
                }
            }
        }

        /// <summary>
        /// This section defines the search parameters
        /// Active Filter
        /// </summary>
        /// 

        private PersonTypeViewModel? _SelectedPersonType = null;

        /// <summary>
        /// Setting a different person type rebuilds the filter entity types and restores the
        /// selections remembered on that type. The filter entity type is chosen in this order: the
        /// type's LastSelectedEntityType if it is still listed, then the "ALL" entry, then the
        /// first entry, else null. The active filter uses LastSelectedActiveFilter, then the first
        /// active filter, else null. The setter then swaps in the matching search screen and
        /// re-announces the add and delete flags.
        /// </summary>
        public PersonTypeViewModel? SelectedPersonType
        {
            get
            {
                return _SelectedPersonType;
            }

            set
            {
                if (_SelectedPersonType != value)
                {
                    // Set the core value
                    _SelectedPersonType = value;

                    // Go through all of the Person Types and make it IsSelected false
                    foreach (PersonTypeViewModel ptvm in AvailablePersonTypes)
                    {
                        // IsSelected is cleared on every listed type and then set on the new value
                        // only, so at most the new type stays marked.
                        ptvm.IsSelected = false;
                    }

                    // Setup the available filter entity types
                    AvailableFilterEntityTypes.SupressNotification = true;
                    // Notifications stay suppressed until the end of the setter, which covers the
                    // cascaded setters below.
                    AvailableFilterEntityTypes.Clear();

                    if (_SelectedPersonType != null)
                    {
                        // Make the selected person type selected
                        _SelectedPersonType.IsSelected = true;

                        // Iterate through each entity type
                        foreach (FilterEntityTypeViewModel fetvm in _SelectedPersonType.FilterEntityTypes)
                        {
                            // Types with no filter entities are left out, so the selection below
                            // never lands on an empty filter entity type.
                            if (fetvm.FilterEntities.Count > 0)
                            {
                                AvailableFilterEntityTypes.Add(fetvm);
                            }
                        }

                        // Check to see if the last entity type is available
                        if (_SelectedPersonType.LastSelectedEntityType != null && AvailableFilterEntityTypes.Contains(_SelectedPersonType.LastSelectedEntityType))
                        {
                            // Setting this runs the SelectedFilterEntityType setter, which fills
                            // AvailableFilterEntities and may raise the search event.
                            SelectedFilterEntityType = _SelectedPersonType.LastSelectedEntityType;
                        }
                        else if (AvailableFilterEntityTypes.Count > 0)
                        {
                            // Prefers the "ALL" entry, which also hides the filter entity control,
                            // and otherwise takes the first type.
                            FilterEntityTypeViewModel fetvm = AvailableFilterEntityTypes.Select("ALL");
                            SelectedFilterEntityType = fetvm ?? AvailableFilterEntityTypes[0];
                        }
                        else
                        {
                            // There is nothing to select
                            SelectedFilterEntityType = null;
                        }

                        // Check to see if the last selected active filter is available
                        if (_SelectedPersonType.LastSelectedActiveFilter != null && ActiveFilters.Contains(_SelectedPersonType.LastSelectedActiveFilter))
                        {
                            // The remembered active filter goes through its setter, which stores
                            // it back on the person type and raises the search event if the value
                            // changed.
                            SelectedActiveFilter = _SelectedPersonType.LastSelectedActiveFilter;
                        }
                        else if (ActiveFilters.Count > 0)
                        {
                            SelectedActiveFilter = ActiveFilters[0];
                        }
                        else
                        {
                            SelectedActiveFilter = null;
                        }

                        // Set the appropriate search screen
                        if (_SelectedPersonType.IsStudent)
                        {
                            // Load the student search screen
                            CurrentSearchViewModel = new StudentSearchViewModel();
                        }
                        else if (_SelectedPersonType.IsStaff)
                        {
                            // Load the staff search screen
                            CurrentSearchViewModel = new StaffSearchViewModel();
                        }
                        else if (_SelectedPersonType.IsVisitor)
                        {
                            // Load the visitor search screen
                            CurrentSearchViewModel = new VisitorSearchViewModel();
                        }

                    }

                    // Turn off the supress notification
                    AvailableFilterEntityTypes.SupressNotification = false;

                    // Setup the search variables
                    OnPropertyChanged("SelectedPersonType", true);
                    // Add and delete availability depend on the selected type's CanAdd and
                    // CanDelete.
                    OnPropertyChanged("CanAddUser", true);
                    OnPropertyChanged("CanDeleteUser", true);
                    OnPropertyChanged("CanAddOrDeleteUser", true);
                }
            }
        }

        private FilterEntityTypeViewModel? _SelectedFilterEntityType = null;

        /// <summary>
        /// Setting a different filter entity type rebuilds AvailableFilterEntities from it and
        /// records it as the person type's LastSelectedEntityType. It then picks the remembered
        /// LastSelectedEntity if still listed, else the first entity, else null. When this value or
        /// the person type is null, the list is only cleared and SelectedFilterEntity keeps its old
        /// value.
        /// </summary>
        public FilterEntityTypeViewModel? SelectedFilterEntityType
        {
            get
            {
                return _SelectedFilterEntityType;
            }

            set
            {
                if (_SelectedFilterEntityType != value)
                {
                    // Set the core value
                    _SelectedFilterEntityType = value;

                    // Suppress the notification when the filter entities are changed
                    AvailableFilterEntities.SupressNotification = true;
                    AvailableFilterEntities.Clear();

                    if (_SelectedFilterEntityType != null && _SelectedPersonType != null)
                    {
                        // Check if the filter should be displayed
                        DisplayFilterEntities = !_SelectedFilterEntityType.Id.Equals("ALL", StringComparison.CurrentCultureIgnoreCase);

                        // Copy across the last selected entity type
                        _SelectedPersonType.LastSelectedEntityType = _SelectedFilterEntityType;

                        // Iterate through each filter entity
                        foreach (FilterEntityViewModel fevm in _SelectedFilterEntityType.FilterEntities)
                        {
                            AvailableFilterEntities.Add(fevm);
                        }

                        // Check to see if the last entity is available
                        if (_SelectedFilterEntityType.LastSelectedEntity != null && AvailableFilterEntities.Contains(_SelectedFilterEntityType.LastSelectedEntity))
                        {
                            // Each path goes through the SelectedFilterEntity setter, which raises
                            // the search event only when the value actually changes; re-selecting
                            // the same entity does not search again.
                            SelectedFilterEntity = _SelectedFilterEntityType.LastSelectedEntity;
                        }
                        else if (AvailableFilterEntities.Count > 0)
                        {
                            SelectedFilterEntity = AvailableFilterEntities[0];
                        }
                        else
                        {
                            SelectedFilterEntity = null;
                        }
                    }

                    // Reset the suppress notification
                    AvailableFilterEntities.SupressNotification = false;

                    // Setup the search variables
                    OnPropertyChanged("SelectedFilterEntityType", true);
                }
            }
        }

        /// <summary>
        /// Starts true, and the SelectedFilterEntityType setter makes it false only while an "ALL"
        /// filter entity type is chosen with a person type selected.
        /// </summary>
        public bool DisplayFilterEntities
        {
            get
            {
                return _DisplayFilterEntities;
            }

            set
            {
                if(_DisplayFilterEntities != value)
                {
                    _DisplayFilterEntities = value;
                    OnPropertyChanged("DisplayFilterEntities", true);
                }
            }
        }

        private FilterEntityViewModel? _SelectedFilterEntity = null;

        /// <summary>
        /// A new filter entity is remembered on the current filter entity type and raises the
        /// search event before its property change is announced. PerformSearchAsync claims its flag
        /// synchronously, so the search is already under way by the time listeners see
        /// SelectedFilterEntity change.
        /// </summary>
        public FilterEntityViewModel? SelectedFilterEntity
        {
            get
            {
                return _SelectedFilterEntity;
            }

            set
            {
                if (_SelectedFilterEntity != value)
                {
                    // Set the core Value
                    _SelectedFilterEntity = value;

                    // A null selection is not recorded, so the filter entity type keeps its
                    // previous LastSelectedEntity.
                    if (_SelectedFilterEntity != null && _SelectedFilterEntityType != null)
                    {
                        // Copy the selection to the last selected on the person type
                        _SelectedFilterEntityType.LastSelectedEntity = _SelectedFilterEntity;
                    }

                    OnPerformSearch();

                    // Setup the search variables
                    OnPropertyChanged("SelectedFilterEntity", true);
                }
            }
        }

        private ActiveFilterViewModel? _SelectedActiveFilter = null;

        /// <summary>
        /// Unlike the filter entity, a null active filter is also stored on the person type as its
        /// LastSelectedActiveFilter.
        /// </summary>
        public ActiveFilterViewModel? SelectedActiveFilter
        {
            get
            {
                return _SelectedActiveFilter;
            }

            set
            {
                if (_SelectedActiveFilter != value)
                {
                    // Set the core Value
                    _SelectedActiveFilter = value;

                    if (_SelectedPersonType != null)
                    {
                        _SelectedPersonType.LastSelectedActiveFilter = _SelectedActiveFilter;
                    }

                    OnPerformSearch();

                    // Setup the search variables
                    OnPropertyChanged("SelectedActiveFilter", true);
                }
            }
        }

        /// <summary>
        /// Raised from the SelectedPerson setter. The constructor attaches the handler that either
        /// closes the edit panels or selects the preview.
        /// </summary>
        private event EventHandler SelectedPersonChangedEventHandler;

        protected void OnSelectedPersonChanged()
        {
            if (SelectedPersonChangedEventHandler != null)
            {
                SelectedPersonChangedEventHandler(this, new EventArgs());
            }
        }

        private PersonPreviewViewModel? _SelectedPerson = null;

        /// <summary>
        /// The selection change event fires before the property change is announced, so the
        /// preview's SelectAsync has already started by then.
        /// </summary>
        public PersonPreviewViewModel? SelectedPerson
        {
            get
            {
                return _SelectedPerson;
            }

            set
            {
                if (_SelectedPerson != value)
                {
                    // Core Variable
                    _SelectedPerson = value;
                    OnSelectedPersonChanged();

                    // Setup the search variables
                    OnPropertyChanged("SelectedPerson", true);
                }
            }
        }

        private Model.PersonPreview? _IdentifiedPerson = null;
        /// <summary>
        /// Stored without any property change notification; bindings see a new value only when they
        /// read the property again.
        /// </summary>
        public Model.PersonPreview? IdentifiedPerson
        {
            get
            {
                return _IdentifiedPerson;
            }

            set
            {
                if (IdentifiedPerson != value)
                {
                    // Core Variable
                    _IdentifiedPerson = value;
                }
            }
        }

        /// <summary>
        /// Set and cleared only under SearchInProgressLockObject, inside PerformSearchAsync.
        /// </summary>
        private bool SearchInProgress { get; set; } = false;

        private ICommand? _FilterSearchResultsCommand;

        public ICommand FilterSearchResultsCommand
        {
            get
            {
                // The command parameter is passed straight through; FilterSearchResults treats
                // anything other than a string as no filter.
                return _FilterSearchResultsCommand ??= new RelayCommand(param => FilterSearchResults(param));
            }
        }

        /// <summary>
        /// Rebuilds FilteredSearchResults from SearchResults, keeping the items whose FilterString
        /// contains the text, ignoring case under the current culture. For example, "smi" keeps an
        /// item whose FilterString contains "Smith". Null, a non-string or an empty string shows
        /// every result. The text is saved in _FilterString so that PerformSearchAsync can apply it
        /// again to fresh results.
        /// </summary>
        private void FilterSearchResults(Object? filterObject)
        {
            // Copy the filter string
            string filterString = "";
            if(filterObject != null && filterObject is string)
            {
                filterString = filterObject.ToString() ?? "";
            }

            FilteredSearchResults.SupressNotification = true;
            FilteredSearchResults.Clear();
            
            // Run the filter
            if(filterString.Length > 0)
            { 
                FilteredSearchResults.AddRange(SearchResults.Where(item => item.FilterString.IndexOf(filterString,StringComparison.CurrentCultureIgnoreCase) >= 0));
            }
            else
            {
                FilteredSearchResults.AddRange(SearchResults);
            }

            // Copy the filter string back
            _FilterString = filterString;

            // Refilter the list
            FilteredSearchResults.SupressNotification = false;
        }

        public string EnteredFilterString
        {
            get
            {
                return _EnteredFilterString;
            }

            set
            {
                // ViewModelExtensions.PropertyChanged decides whether the new text counts as a
                // change. Only then is it stored, the results refiltered at once and the change
                // announced.
                if(ViewModelExtensions.PropertyChanged(_EnteredFilterString,value))
                {
                    _EnteredFilterString = value;

                    FilterSearchResults(_EnteredFilterString);

                    OnPropertyChanged("EnteredFilterString", true);
                }
            }
        }

        /// <summary>
        /// This section defines the edit panel visibility
        /// </summary>

        private List<ViewModelBase?> _editPanels { get; init; } = new List<ViewModelBase?>();

        /// <summary>
        /// True exactly when an edit panel is showing; the EditPanelViewModel setter raises its
        /// notification.
        /// </summary>
        public bool ShowEditPanel
        {
            get
            {
                return EditPanelViewModel != null;
            }
        }

        private ViewModelBase? _editPanelViewModel = null;

        public ViewModelBase? EditPanelViewModel
        {
            get
            {
                return _editPanelViewModel;
            }

            set
            {
                if (_editPanelViewModel != value)
                {
                    _editPanelViewModel = value;
                    OnPropertyChanged("ShowEditPanel",true);
                    OnPropertyChanged("EditPanelViewModel", true);
                }
            }
        }

        /// <summary>
        /// True when going back would still leave a panel showing, that is, when two or more panels
        /// are stacked.
        /// </summary>
        public bool PreviousEditPanelsExist
        {
            get
            {
                return _editPanels.Count > 1;
            }
        }

        /// <summary>
        /// Looks among the stacked EditPersonViewModel entries for one for the same person, matched
        /// on both Id and PersonType. Any other kind of view model always gets null and is never
        /// treated as already open.
        /// </summary>
        private ViewModelBase? ExistingViewModelEditPanel(ViewModelBase? viewModel)
        {
            ViewModelBase exisiting = null;

            // Only handle people viewmodels at the moment
            if (viewModel is EditPersonViewModel)
            {
                EditPersonViewModel epvm = (EditPersonViewModel)viewModel;

                // Get the existing panels
                foreach (ViewModelBase existing in _editPanels)
                {
                    // Only people view models
                    if (existing is EditPersonViewModel)
                    {
                        EditPersonViewModel existingEPVM = (EditPersonViewModel)existing;

                        // Check if this view model is for the same person
                        if (epvm.Id.Equals(existingEPVM.Id) && epvm.PersonType.Equals(existingEPVM.PersonType))
                        {
                            exisiting = existing;
                            break;
                        }
                    }
                }
            }
            return exisiting;
        }

        /// <summary>
        /// Pushes a view model onto the edit panel stack and shows it. If a panel for the same
        /// person is already stacked, that existing instance is pushed again and shown instead of
        /// the new one, so it can appear more than once in the stack. A new panel that needs
        /// loading is pushed only after PopulateAsync succeeds; on failure a warning is shown and
        /// the stack is unchanged.
        /// </summary>
        public async Task AddEditPanel(UserManagerViewModelBase viewModel)
        {
            // Check if the viewmodel is already opened
            ViewModelBase? alreadyExists = ExistingViewModelEditPanel(viewModel);
            if (alreadyExists == null)
            {
                if (viewModel.LoadRequired)
                {
                    // Call the viewModel validation
                    LRResult LRR = await viewModel.PopulateAsync();

                    // Load the Edit Panel if successful
                    if (LRR.Success)
                    {
                        _editPanels.Add(viewModel);
                        EditPanelViewModel = viewModel;
                        OnPropertyChanged("PreviousEditPanelsExist", true);
                    }
                    else
                    {
                        ShowWarning(LRR.Error);
                    }
                }
                else
                {
                    _editPanels.Add(viewModel);
                    EditPanelViewModel = viewModel;
                    OnPropertyChanged("PreviousEditPanelsExist", true);
                }
            }
            else
            {
                _editPanels.Add(alreadyExists);
                EditPanelViewModel = alreadyExists;
                OnPropertyChanged("PreviousEditPanelsExist", true);
            }
        }

        /// <summary>
        /// Opens an edit panel according to the preview's person type code: "S" for student, "T"
        /// for staff and "V" for visitor. Any other code opens nothing.
        /// </summary>
        public async Task<LRResult> ShowPersonInEditPanel(PersonPreview Person)
        {
            if (Person.PersonType.Equals("S"))
            {
                await AddEditPanel(new EditStudentViewModel(this, Person));
            }
            else if (Person.PersonType.Equals("T"))
            {
                await AddEditPanel(new EditStaffViewModel(this, Person));
            }
            else if (Person.PersonType.Equals("V"))
            {
                await AddEditPanel(new EditVisitorViewModel(this, Person));
            }

            return new LRResult();
        }

        /// <summary>
        /// Replaces the whole stack with the given panel. CloseEditPanel runs first, draining the
        /// modal count when panels were open, and the panel is then added through the usual
        /// duplicate and loading checks.
        /// </summary>
        public async Task SetEditPanel(UserManagerViewModelBase viewModel)
        {
            // Clear all the existing edit panels
            CloseEditPanel();
            await AddEditPanel(viewModel);
        }

        /// <summary>
        /// Does nothing when no panel is open. Otherwise it empties the stack, drains the modal
        /// count with EndModal and hides the panel.
        /// </summary>
        public void CloseEditPanel()
        {
            if(_editPanels.Count > 0)
            {
                while (_editPanels.Count > 0)
                {
                    _editPanels.RemoveAt(_editPanels.Count - 1);
                }

                // Reset the modal flag
                while (IsModal)
                {
                    // EndModal is repeated until IsModal reports false, however many BeginModal
                    // calls are outstanding.
                    EndModal();
                }

                EditPanelViewModel = null;
            }
        }

        /// <summary>
        /// Pops the top panel and shows the one beneath it, or nothing once the stack is empty. On
        /// an already empty stack it just sets EditPanelViewModel to null.
        /// </summary>
        public void PreviousEditPanel()
        {
            if(_editPanels.Count > 0)
            {
                _editPanels.RemoveAt(_editPanels.Count - 1);
            }

            EditPanelViewModel = _editPanels.Count > 0 ? _editPanels.Last() : null;
            OnPropertyChanged("PreviousEditPanelsExist", true);
        }

        /// <summary>
        /// This section defines the message box properties and functions
        /// </summary>
        /// 
        private UMMessageBoxViewModel? _MessageBoxViewModel = null;

        /// <summary>
        /// Only one message box is held; each Show call replaces any box still set, including an
        /// unanswered question.
        /// </summary>
        public UMMessageBoxViewModel? MessageBoxViewModel
        {
            get
            {
                return _MessageBoxViewModel;
            }

            set
            {
                if (_MessageBoxViewModel != value)
                {
                    _MessageBoxViewModel = value;
                    OnPropertyChanged("MessageBoxViewModel",true);
                }
            }
        }
        public void ShowInfo(string info)
        {
            MessageBoxViewModel = new UMMessageBoxViewModel(this, new UMMessageBoxDetails(info, UMMessageBoxIcon.Info, UMMessageBoxButtons.OK));
        }

        public void ShowWarning(string warning)
        {
            MessageBoxViewModel = new UMMessageBoxViewModel(this, new UMMessageBoxDetails(warning, UMMessageBoxIcon.Warning, UMMessageBoxButtons.OK));
        }

        public void ShowError(string error)
        {
            MessageBoxViewModel = new UMMessageBoxViewModel(this, new UMMessageBoxDetails(error, UMMessageBoxIcon.Error, UMMessageBoxButtons.OK));
        }

        /// <summary>
        /// Only the question box uses YesNo buttons; onYes, onNo and param travel with its details.
        /// </summary>
        public void ShowQuestion(string question, Action<object>? onYes = null, Action<object>? onNo = null, object? param = null)
        {
            MessageBoxViewModel = new UMMessageBoxViewModel(this, new UMMessageBoxDetails(question, UMMessageBoxIcon.Question, UMMessageBoxButtons.YesNo,onYes,onNo,param));
        }

        private bool _IsLoggedIn = false;

        public bool IsLoggedIn
        {
            get
            {
                return _IsLoggedIn;
            }

            set
            {
                if(ViewModelExtensions.PropertyChanged(_IsLoggedIn,value))
                { 
                    _IsLoggedIn = value;
                    OnPropertyChanged("IsLoggedIn", true);
                }
            }
        }

        private SelectConnectionViewModel? _LoginViewModel = null;

        /// <summary>
        /// Setting this to null marks the login as complete: IsLoggedIn becomes true, and the title
        /// and the find card availability are re-announced. The constructor sets the first,
        /// non-null value.
        /// </summary>
        public SelectConnectionViewModel? LoginViewModel
        {
            get
            {
                return _LoginViewModel;
            }

            set
            {
                if (_LoginViewModel != value)
                {
                    _LoginViewModel = value;

                    // Check if the login view model is null
                    if (_LoginViewModel == null)
                    {
                        // We are logged in
                        IsLoggedIn = true;

                        // Name the title bar
                        OnPropertyChanged("AppTitle",true);

                        // Leave the login window let people find cards
                        OnPropertyChanged("CanFindCard", true);
                    }

                    OnPropertyChanged("LoginViewModel", true);
                }
            }
        }

        private ConnectionDetailsViewModel? _NewLoginViewModel = null;

        public ConnectionDetailsViewModel? NewLoginViewModel
        {
            get
            {
                return _NewLoginViewModel;
            }

            set
            {
                if (_NewLoginViewModel != value)
                {
                    _NewLoginViewModel = value;
                    OnPropertyChanged("NewLoginViewModel", true);
                }
            }
        }

        // Enrolment Properties
        private EnrolmentViewModel? _EnrolmentPanel = null;

        public EnrolmentViewModel? EnrolmentPanel
        {
            get
            {
                return _EnrolmentPanel;
            }

            set
            {
                if (_EnrolmentPanel != value)
                {
                    _EnrolmentPanel = value;
                    OnPropertyChanged("EnrolmentPanel",true);
                    OnPropertyChanged("CanExit", true);
                }
            }
        }

        // Enrol
        private ICommand? _EnrolCommand;
        public ICommand EnrolCommand
        {
            get
            {
                return _EnrolCommand ??= new RelayCommand(param => Enrol(), param => CanEnrol);
            }
        }

        /// <summary>
        /// The command's can-execute check is repeated here before SelectedPerson.EditViewModel is
        /// used.
        /// </summary>
        private async void Enrol()
        {
            if (CanEnrol)
            {
                // The panel is assigned before processing starts, so CanExit is false for the
                // whole enrolment.
                EnrolmentPanel = new EnrolmentViewModel(this, SelectedPerson.EditViewModel, EnrolmentViewModel.EnrolAction);
                await EnrolmentPanel.ProcessAsync();
            }
        }

        /// <summary>
        /// Enrolment needs a selected person with an edit view model, for an existing person who
        /// has given BioConsent.
        /// </summary>
        private bool CanEnrol
        {
            get
            {
                bool ReturnValue = false;

                if(SelectedPerson != null && SelectedPerson.EditViewModel != null)
                {
                    if(SelectedPerson.EditViewModel.IsExistingPerson && SelectedPerson.EditViewModel.BioConsent )
                    {
                        ReturnValue = true;
                    }
                }

                return ReturnValue;
            }
        }


        // Verify
        private ICommand? _VerifyCommand;
        public ICommand VerifyCommand
        {
            get
            {
                return _VerifyCommand ??= new RelayCommand(param => Verify(), param => CanVerify);
            }
        }

        private async void Verify()
        {
            if (CanVerify)
            {
                EnrolmentPanel = new EnrolmentViewModel(this, SelectedPerson.EditViewModel, EnrolmentViewModel.VerifyAction);
                await EnrolmentPanel.ProcessAsync();
            }
        }

        /// <summary>
        /// Verification needs the enrolment conditions plus fingerprints that are already enrolled.
        /// </summary>
        private bool CanVerify
        {
            get
            {
                bool ReturnValue = false;

                if (SelectedPerson != null && SelectedPerson.EditViewModel != null)
                {
                    if (SelectedPerson.EditViewModel.IsExistingPerson && SelectedPerson.EditViewModel.BioConsent && SelectedPerson.EditViewModel.FPrints.IsEnrolled)
                    {
                        ReturnValue = true;
                    }
                }

                return ReturnValue;
            }
        }


        // Identify
        private ICommand? _IdentifyCommand;
        public ICommand IdentifyCommand
        {
            get
            {
                return _IdentifyCommand ??= new RelayCommand(param => Identify(), param => CanIdentify);
            }
        }

        private async void Identify()
        {
            if (CanIdentify)
            {
                // Identification runs without a selected person, so null is passed in place of an
                // edit view model.
                EnrolmentPanel = new EnrolmentViewModel(this, null, EnrolmentViewModel.IdentifyAction);
                await EnrolmentPanel.ProcessAsync();
            }
        }

        private bool CanIdentify
        {
            get
            {
                return true;
            }
        }

        // Find Card
        private ICommand? _FindCardCommand;
        public ICommand FindCardCommand
        {
            get
            {
                return _FindCardCommand ??= new RelayCommand(param => FindCard(), param => CanFindCard);
            }
        }

        private void FindCard()
        {
            FindCardView = new FindCardViewModel(this);
        }

        /// <summary>
        /// Depends on the server having the card history schema; it is re-announced when login
        /// completes.
        /// </summary>
        public bool CanFindCard
        {
            get
            {
                return LiveRegisterDb.Server.CardHistorySchemaExists;
            }
        }

        // Take Photo
        private ICommand? _TakePhotoCommand;
        public ICommand TakePhotoCommand
        {
            get
            {
                return _TakePhotoCommand ??= new RelayCommand(param => TakePhoto(), param => CanTakePhoto);
            }
        }

        private void TakePhoto()
        {
            ShowInfo("Coming soon...!");
        }

        private bool CanTakePhoto
        {
            get
            {
                return true;
            }
        }

        // Add User
        private ICommand? _AddUserCommand;
        public ICommand AddUserCommand
        {
            get
            {
                return _AddUserCommand ??= new RelayCommand(param => AddUser(), param => CanAddUser);
            }
        }

        /// <summary>
        /// Opens a blank edit panel for the selected person type when that type allows adding. The
        /// preview is built from 0 and the type's Id, and a type that is none of student, staff or
        /// visitor opens nothing.
        /// </summary>
        async private void AddUser()
        {
            if(SelectedPersonType != null && SelectedPersonType.CanAdd)
            {
                // Load the Edit Student
                if(SelectedPersonType.IsStudent)
                {
                    await AddEditPanel(new EditStudentViewModel(this, new PersonPreview(0, SelectedPersonType.Id)));
                }
                else if(SelectedPersonType.IsStaff)
                {
                    await AddEditPanel(new EditStaffViewModel(this, new PersonPreview(0, SelectedPersonType.Id)));
                }
                else if(SelectedPersonType.IsVisitor)
                {
                    await AddEditPanel(new EditVisitorViewModel(this, new PersonPreview(0, SelectedPersonType.Id)));
                }
            }
        }

        public bool CanAddUser
        {
            get
            {
                return (SelectedPersonType != null && SelectedPersonType.CanAdd);
            }
        }


        // Delete User
        private ICommand? _DeleteUserCommand;
        public ICommand DeleteUserCommand
        {
            get
            {
                // Can-execute needs both the type-level delete permission and a selected person
                // with an edit view model.
                return _DeleteUserCommand ??= new RelayCommand(param => DeleteUser(), param => CanDeleteUserNow);
            }
        }

        /// <summary>
        /// Only students and staff can be deleted from here; visitors fall through without a
        /// question. The edit view model is cast to the student or staff type to get the name for
        /// the confirmation, and the delete itself waits for the Yes answer.
        /// </summary>
        private void DeleteUser()
        {
            if(SelectedPerson != null && SelectedPerson.EditViewModel != null)
            {
                if(SelectedPerson.IsStudent || SelectedPerson.IsStaff)
                {
                    // Get the name displayed
                    string DisplayedName = SelectedPerson.IsStudent ? ((EditStudentViewModel)SelectedPerson.EditViewModel).DisplayName : ((EditStaffViewModel)SelectedPerson.EditViewModel).DisplayName;

                    // Check with the user
                    ShowQuestion("Are you sure you want to delete the " + LiveRegisterDb.Server.PersonTypes.ById(SelectedPerson.PersonType).Name + " " + DisplayedName + "?" + "\r\n\r\n" + "This action cannot be reversed", delegate (Object? param) { ConfirmedDeleteUser(); });
                }
            }
        }

        /// <summary>
        /// Deletes whichever person is selected when Yes is pressed, then reruns the search so the
        /// list reflects the deletion. That rerun is skipped if another search is still in
        /// progress.
        /// </summary>
        async private void ConfirmedDeleteUser()
        {
            if (SelectedPerson != null)
            {
                LRResult Result = await LiveRegisterDb.Server.DeletePersonAsync(SelectedPerson.PreviewEntity);
                if(Result.Success == true)
                {
                    // Do the search
                    await PerformSearchAsync();
                }
                else
                {
                    ShowWarning(Result.Error);
                }
            }
        }

        /// <summary>
        /// Differs from CanDeleteUser by also needing a loaded selected person. CanDeleteUser alone
        /// reflects the type's permission and feeds CanAddOrDeleteUser.
        /// </summary>
        public bool CanDeleteUserNow
        {
            get
            {
                return (CanDeleteUser && SelectedPerson != null && SelectedPerson.EditViewModel != null);
            }
        }

        public bool CanDeleteUser
        {
            get
            {
                return (SelectedPersonType != null && SelectedPersonType.CanDelete);
            }
        }

        public bool CanAddOrDeleteUser
        {
            get
            {
                return (CanAddUser || CanDeleteUser);
            }
        }

        private FindCardViewModel? _FindCardView = null;

        /// <summary>
        /// Each FindCard call replaces this with a fresh FindCardViewModel; the change is announced
        /// only when the instance differs.
        /// </summary>
        public FindCardViewModel? FindCardView
        {
            get
            {
                return _FindCardView;
            }

            set
            {
                if(FindCardView != value)
                {
                    // Core Variable
                    _FindCardView = value;
                    OnPropertyChanged("FindCardView", true);
                }
            }
        }


    }

}

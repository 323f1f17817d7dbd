/*
 * Presents one person type: its names and kind flags, permission checks against the logged-in
 * user, and its selection state. ReloadSettingsAsync loads from the server in two stages, first
 * the entity types linked to the person type and then the filter entities of each. Only when both
 * stages succeed does it build one FilterEntityTypeViewModel per linked entity. The select command
 * makes this the owner's SelectedPersonType.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using UserManager.Model;

namespace UserManager.ViewModel
{
    public class PersonTypeViewModel : UserManagerViewModelBase
    {
        PersonTypeEntity _personType;

        public string Id => _personType.Id;
        public string Name => _personType.Name;
        public string Names => _personType.Names;
        public string ProperName => _personType.ProperName;
        public string ProperNames => _personType.ProperNames;
        public List<FilterEntityTypeViewModel> FilterEntityTypes { get; init; } = new List<FilterEntityTypeViewModel>();

        /// <summary>
        /// Deleting needs sysadmin permission and is never offered for visitors. Adding is allowed
        /// for sysadmins, or for anyone when the type is visitor.
        /// </summary>
        public bool CanDelete => LiveRegisterDb.Server.LoggedInUser.UserModulePermissionAvailable(User.UserModuleSysAdmin) && !IsVisitor;
        public bool CanAdd => LiveRegisterDb.Server.LoggedInUser.UserModulePermissionAvailable(User.UserModuleSysAdmin) || IsVisitor;
        /// <summary>
        /// Managing depends on the minimum security level set on this person type.
        /// </summary>
        public bool CanManage => LiveRegisterDb.Server.LoggedInUser.UserModulePermissionAvailable(_personType.MinSecurityLevelRequired);
        public bool IsStudent => _personType.IsStudent;
        public bool IsStaff => _personType.IsStaff;
        public bool IsVisitor => _personType.IsVisitor;

        #region UI
        bool _IsSelected = false;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                // Notification is raised on every set, even when the value is unchanged.
                _IsSelected = value;
                OnPropertyChanged(nameof(IsSelected), true);
            }
        }

        public FilterEntityTypeViewModel? LastSelectedEntityType { get; set; }
        public ActiveFilterViewModel? LastSelectedActiveFilter { get; set; }
        #endregion
        #region Commands

        private ICommand? _SelectCommand = null;
        public ICommand SelectCommand
        {
            get
            {
                if (_SelectCommand == null)
                    _SelectCommand = new RelayCommand(param => Select());

                return _SelectCommand;
            }
        }

        private void Select()
        {
            _userManager.SelectedPersonType = this;
        }
        #endregion

        public PersonTypeViewModel(UserManagerViewModel userManager, PersonTypeEntity personType) : base(userManager)
        {
            _personType = personType;
        }

        public async Task<LRResult> ReloadSettingsAsync()
        {
            // The list is cleared first, so it stays empty if either stage fails. Errors from both
            // stages are collected into the returned result.
            FilterEntityTypes.Clear();
            var Result = new LRResult();

            #region Filter Entity Types
            var FilterEntityAsyncResult = new LRResultAsync();
            FilterEntityAsyncResult.AddTask(LiveRegisterDb.Server.LoadFilterEntityTypesAsync(_personType));
            Result.AddResult(await FilterEntityAsyncResult.AwaitResults());
            // The second stage iterates LinkedEntities, so it runs only after the first stage
            // succeeds.
            if (Result.Success)
            {
                foreach (var entity in _personType.LinkedEntities)
                {
                    // One load task per linked entity is queued, and the tasks are awaited
                    // together.
                    FilterEntityAsyncResult.AddTask(LiveRegisterDb.Server.LoadFilterEntitiesAsync(_personType, entity));
                }
                Result.AddResult(await FilterEntityAsyncResult.AwaitResults());
                if (Result.Success)
                {
                    foreach (var entity in _personType.LinkedEntities)
                    {
                        var filterEntityType = new FilterEntityTypeViewModel(_personType, entity);
                        // Each child list is filled from the filter entities loaded in the second
                        // stage.
                        filterEntityType.ReloadFilterEntities();
                        FilterEntityTypes.Add(filterEntityType);
                    }
                }
            }
            #endregion

            return Result;
        }

        public bool Equals(PersonTypeEntity? obj)
        {
            // Null gives false; otherwise PersonTypeEntity.Equals decides.
            return obj != null && obj.Equals(_personType);
        }
    }
}

/*
 * Base for edit panels that share one UserManagerViewModel. A property change flagged as a data
 * change sets IsDirty, which begins or ends the manager's modal state when GoModalOnDirty is on.
 * The two commands run the overridable SaveAsync or PopulateAsync, show any failure as a warning,
 * clear IsDirty and, with CloseOnSaveOrCancel, return to the previous edit panel.
 */
using System.Windows.Input;
using UserManager.Model;

namespace UserManager.ViewModel
{
    public class UserManagerViewModelBase : ViewModelBase
    {
        protected UserManagerViewModel _userManager;

        public UserManagerViewModelBase(UserManagerViewModel userManager)
        {
            _userManager = userManager;
        }

        public virtual string ProcessSubTitle => "";

        public bool LoadRequired { get; set; } = true;

        public bool GoModalOnDirty { get; set; }

        public bool CloseOnSaveOrCancel { get; set; }

        private bool _IsDirty = false;
        public bool IsDirty
        {
            get => _IsDirty;
            set
            {
                if (_IsDirty != value)
                {
                    _IsDirty = value;
                    // Only real transitions act, and EndModal is called only while the manager
                    // reports IsModal.
                    if (GoModalOnDirty)
                    {
                        if (value) _userManager.BeginModal();
                        else if (_userManager.IsModal) _userManager.EndModal();
                    }
                    OnPropertyChanged(nameof(IsDirty));
                }
            }
        }

        protected override void OnPropertyChanged(string name, bool dataChanged)
        {
            base.OnPropertyChanged(name, dataChanged);
            // IsDirty raises its own change through the one-argument overload, which skips this
            // override, so setting it here does not recurse.
            if (dataChanged) IsDirty = true;
        }

        public virtual Task<LRResult> PopulateAsync()
        {
            return Task.FromResult(new LRResult());
        }

        protected virtual Task<LRResult> SaveAsync()
        {
            return Task.FromResult(new LRResult());
        }

        private ICommand? _SaveCommand;
        public ICommand SaveCommand => _SaveCommand ??= new RelayCommand(param => Save());

        private ICommand? _CancelCommand;
        public ICommand CancelCommand => _CancelCommand ??= new RelayCommand(param => Cancel());

        private async void Save()
        {
            // A failed save shows the error and leaves IsDirty and the panel unchanged.
            LRResult Result = await SaveAsync();
            if (!Result.Success)
            {
                _userManager.ShowWarning(Result.Error);
                return;
            }
            IsDirty = false;
            if (CloseOnSaveOrCancel) _userManager.PreviousEditPanel();
        }

        private async void Cancel()
        {
            // Clearing IsDirty first ends modal mode, when GoModalOnDirty is set, before the panel
            // closes or reloads; a failed reload still leaves IsDirty false.
            IsDirty = false;
            if (CloseOnSaveOrCancel)
            {
                _userManager.PreviousEditPanel();
                return;
            }
            // Reload to drop the unsaved changes
            LoadRequired = true;
            LRResult Result = await PopulateAsync();
            if (!Result.Success) _userManager.ShowWarning(Result.Error);
        }
    }
}

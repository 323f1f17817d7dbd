/*
 * Drives the connection picker shown before login. AvailableConnections is built on first read
 * from the server's stored connections, and the default one is preselected. The add command gives
 * a blank ConnectionDetailsViewModel to the owner's NewLoginViewModel. The delete command asks for
 * confirmation and then removes the connection from the in-memory list. Login uses the selected
 * connection, then saves the whole list with the selected index, reloads settings, and closes the
 * picker by clearing the owner's LoginViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using UserManager.Model;
using UserManager.ViewModel;

namespace UserManager.ViewModel
{
    public class SelectConnectionViewModel : UserManagerViewModelBase
    {
        public SelectConnectionViewModel(UserManagerViewModel userManager) : base(userManager)
        {

        }

        List<ConnectionDetails> LoadConnections()
        {
            return new List<ConnectionDetails>();
        }

        #region Properties
        ObservableCollection<ConnectionDetailsViewModel>? _AvailableConnections;
        public ObservableCollection<ConnectionDetailsViewModel>? AvailableConnections
        {
            get
            {
                // Built only on first read; later reads return the same collection. If several
                // connections are marked default, the last one stays selected.
                if (_AvailableConnections == null)
                {
                    _AvailableConnections = new ObservableCollection<ConnectionDetailsViewModel>();
                    foreach (var c in LiveRegisterDb.Server.AvailableConnections)
                    {
                        var connectionDetailsVM = new ConnectionDetailsViewModel(_userManager, c, this);
                        _AvailableConnections.Add(connectionDetailsVM);
                        if (connectionDetailsVM.IsDefault)
                            SelectedConnection = connectionDetailsVM;
                    }
                }

                return _AvailableConnections;
            }
        }

        ConnectionDetailsViewModel? _SelectedConnection = null;
        public ConnectionDetailsViewModel? SelectedConnection
        {
            get => _SelectedConnection;
            set
            {
                // Notification is raised on every set, even when the value is unchanged.
                _SelectedConnection = value;
                OnPropertyChanged("SelectedConnection", true);
            }
        }
        #endregion

        #region Commands

        private ICommand? _AddConnectionCommand = null;
        public ICommand AddConnectionCommand
        {
            get
            {
                if (_AddConnectionCommand == null)
                    _AddConnectionCommand = new RelayCommand(param => AddConnection());

                return _AddConnectionCommand;
            }
        }
        private void AddConnection()
        {
            // The new view model wraps a ConnectionDetails with default values and keeps a
            // reference to this picker.
            _userManager.NewLoginViewModel = new ConnectionDetailsViewModel(_userManager, new ConnectionDetails(), this);
        }

        private ICommand? _DeleteConnectionCommand = null;
        public ICommand DeleteConnectionCommand
        {
            get
            {
                if (_DeleteConnectionCommand == null)
                    _DeleteConnectionCommand = new RelayCommand(param => DeleteConnection(), param => CanDeleteConnection);

                return _DeleteConnectionCommand;
            }
        }
        private void DeleteConnection()
        {
            // ConfirmedDeleteConnection runs only if the user answers the question box with yes.
            _userManager.ShowQuestion("Are you sure you want to delete the selected connection?", param => ConfirmedDeleteConnection());
        }

        private void ConfirmedDeleteConnection()
        {
            if (SelectedConnection != null)
            {
                // Only the in-memory list changes here. The stored connections are rewritten only
                // by a later successful login.
                AvailableConnections.Remove(SelectedConnection);
                SelectedConnection = null;
            }
        }

        private bool CanDeleteConnection => SelectedConnection != null;

        private ICommand? _LoginCommand = null;
        public ICommand LoginCommand
        {
            get
            {
                if (_LoginCommand == null)
                    _LoginCommand = new RelayCommand(param => LoginAsync(), param => CanLogin);

                return _LoginCommand;
            }
        }
        private async void LoginAsync()
        {
            // Errors from either login or saving are shown as warnings, and the picker stays open.
            if (SelectedConnection != null)
            {
                var result = await SelectedConnection.LoginAsync();
                if (result.Success)
                {
                    // Each view model's current values are copied into a fresh ConnectionDetails,
                    // so the saved list includes edits, additions and deletions.
                    var newConnections = new List<ConnectionDetails>();
                    foreach (var c in this.AvailableConnections)
                    {
                        newConnections.Add(new ConnectionDetails()
                        {
                            Server = c.Server,
                            Database = c.Database,
                            User = c.User,
                            Password = c.Password,
                            SiteName = c.SiteName,
                        });
                    }

                    // The selected connection's position is passed along with the list; for
                    // example, the third entry passes 2.
                    result = LiveRegisterDb.Server.SaveConnections(newConnections, AvailableConnections.IndexOf(SelectedConnection));
                    if (result.Success)
                    {
                        // The picker closes only when the owner's settings reload reports success.
                        if (await _userManager.ReloadSettingsAsync())
                            _userManager.LoginViewModel = null;
                    }
                    else
                        _userManager.ShowWarning(result.Error);
                }
                else
                    _userManager.ShowWarning(result.Error);
            }
        }

        private bool CanLogin => SelectedConnection != null;
        #endregion
    }
}

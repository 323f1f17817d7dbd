/*
 * Wraps a connection-details model so a view can edit its server, database, authentication mode
 * and credentials. Most setters write straight into the wrapped model and raise a change
 * notification only when the value actually differs. The selected security entry decides whether
 * user and password take part. Save validates and tests a fresh copy of the details, and on
 * success adds it to the shared selection list. LoginAsync logs in with the wrapped details and
 * loads the database only if the logged-in user is valid.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace UserManager.ViewModel
{
    public class ConnectionDetailsViewModel : UserManagerViewModelBase
    {
        private Model.ConnectionDetails _ConnectionDetails;
        private SelectConnectionViewModel _SelectConnections;

        public bool IsDefault
        {
            get { return _ConnectionDetails.IsDefault; }
        }

        public string Server
        {
            get { return _ConnectionDetails.Server; }
            set
            {
                // The comparison ignores case under the current culture, so retyping the same
                // server name in different case neither updates the model nor notifies.
                if (value.Equals(_ConnectionDetails.Server,StringComparison.CurrentCultureIgnoreCase) == false)
                {
                    _ConnectionDetails.Server = value;
                    OnPropertyChanged("Server", true);
                }
            }
        }

        public string Database
        {
            get { return _ConnectionDetails.Database; }
            set
            {
                if (value.Equals(_ConnectionDetails.Database, StringComparison.CurrentCultureIgnoreCase) == false)
                {
                    _ConnectionDetails.Database = value;
                    OnPropertyChanged("Database", true);
                }
            }
        }

        private Model.EntityBase _SelectedSecurity;
        public Model.EntityBase SelectedSecurity
        {
            get { return _SelectedSecurity; }
            set
            {
                if (_SelectedSecurity != value)
                {
                    _SelectedSecurity = value;
                    if (_SelectedSecurity != null)
                    {
                        // Only the id "Y" means Windows authentication. A null selection leaves
                        // the previous mode in place but still raises both notifications below.
                        _IntegratedSecurity = _SelectedSecurity.Id.Equals("Y");
                    }
                    // SQLSecurity is just the negation of IntegratedSecurity, so both must be
                    // announced together for bound controls to switch.
                    OnPropertyChanged("IntegratedSecurity", true);
                    OnPropertyChanged("SQLSecurity", true);
                }
            }
        }

        /// <summary>
        /// Starts as true, so a view model counts as integrated until a selection is applied.
        /// </summary>
        private bool _IntegratedSecurity = true;
        public bool IntegratedSecurity
        {
            get { return _IntegratedSecurity; }
        }

        public bool SQLSecurity
        {
            get { return !IntegratedSecurity; }
        }

        public string User
        {
            get { return _ConnectionDetails.User; }
            set
            {
                if (value.Equals(_ConnectionDetails.User, StringComparison.CurrentCultureIgnoreCase) == false)
                {
                    _ConnectionDetails.User = value;
                    OnPropertyChanged("User", true);
                }
            }
        }

        public string Password
        {
            get { return _ConnectionDetails.Password; }
            set
            {
                // Ordinal comparison, unlike the other fields, so a password that differs only in
                // case is still stored and announced.
                if (value.Equals(_ConnectionDetails.Password, StringComparison.Ordinal) == false)
                {
                    _ConnectionDetails.Password = value;
                    OnPropertyChanged("Password", true);
                }
            }
        }

        public string SiteName
        {
            get { return _ConnectionDetails.SiteName; }
        }

        /// <summary>
        /// Holds the two authentication choices; their ids are what SelectedSecurity translates
        /// into the IntegratedSecurity flag.
        /// </summary>
        public ObservableCollectionEx<Model.EntityBase> SecuritySettings { get; private init; } = new ObservableCollectionEx<Model.EntityBase>();

        public ConnectionDetailsViewModel(UserManagerViewModel userManager, Model.ConnectionDetails connection, SelectConnectionViewModel selection) : base(userManager)
        {
            _ConnectionDetails = connection;
            _SelectConnections = selection;

            SecuritySettings.Add(new Model.EntityBase("Y", "Windows Authentication", 1));
            SecuritySettings.Add(new Model.EntityBase("N", "SQL Server Authentication", 2));
            // An empty user name picks Windows authentication. For example, User "" has length 0,
            // so index 0 is chosen, whose id is "Y", and IntegratedSecurity becomes true. Any
            // non-empty user picks SQL Server authentication.
            SelectedSecurity = SecuritySettings[(connection.User.Length == 0) ? 0 : 1];
        }

        private ICommand _SaveDBCommand;
        public ICommand SaveDBCommand
        {
            get
            {
                // Created on first access and reused afterwards, so bindings always get the same
                // command instance.
                if (_SaveDBCommand == null)
                    _SaveDBCommand = new RelayCommand((param) => { this.Save(); });
                return _SaveDBCommand;
            }
        }

        private ICommand _CloseDBCommand;
        public ICommand CloseDBCommand
        {
            get
            {
                if (_CloseDBCommand == null)
                    _CloseDBCommand = new RelayCommand((param) => { this.Close(); });
                return _CloseDBCommand;
            }
        }

        /// <summary>
        /// Because this is async void, a caller cannot await it, and exceptions thrown after the
        /// await do not reach the command.
        /// </summary>
        public async void Save()
        {
            Model.ConnectionDetails saveConnection = new Model.ConnectionDetails();
            saveConnection.Server = _ConnectionDetails.Server;
            saveConnection.Database = _ConnectionDetails.Database;
            // With integrated security the copy carries empty credentials, whatever was typed into
            // User and Password.
            saveConnection.User = (IntegratedSecurity) ? "" : _ConnectionDetails.User;
            saveConnection.Password = (IntegratedSecurity) ? "" : _ConnectionDetails.Password;
            // A new entry is never saved as the default and gets a fixed site name, since no login
            // has happened yet.
            saveConnection.SiteName = "Not Connected";
            saveConnection.IsDefault = false;

            // The connection is tested only after local validation passes. Otherwise the model's
            // LastError is shown and nothing is contacted.
            if (saveConnection.IsValid())
            {
                Model.LRResult result = await Model.LiveRegisterDb.Server.TestConnectionAsync(saveConnection);

                if (result.Success)
                {
                    // The entry added to the list wraps the tested copy, not this view model's
                    // model, and it shares the same selection list.
                    ConnectionDetailsViewModel vm = new ConnectionDetailsViewModel(_userManager, saveConnection, _SelectConnections);
                    _SelectConnections.AvailableConnections.Add(vm);
                    _SelectConnections.SelectedConnection = vm;
                    _userManager.NewLoginViewModel = null;
                }
                else
                {
                    _userManager.ShowInfo(result.Error);
                }
            }
            else
            {
                _userManager.ShowInfo(saveConnection.LastError);
            }
        }

        private void Close()
        {
            _userManager.NewLoginViewModel = null;
        }

        /// <summary>
        /// Returns the login result unchanged on failure. On success it returns the database load
        /// result, or an error built from the logged-in user's LastError if that user fails
        /// validation.
        /// </summary>
        public async Task<Model.LRResult> LoginAsync()
        {
            Model.LRResult result = await Model.LiveRegisterDb.Server.LoginAsync(_ConnectionDetails);

            if (result.Success)
            {
                if (Model.LiveRegisterDb.Server.LoggedInUser.IsValid())
                {
                    result = await Model.LiveRegisterDb.Server.LoadDatabaseAsync();
                }
                else
                {
                    result.SetError(Model.LiveRegisterDb.Server.LoggedInUser.LastError);
                }
            }
            return result;
        }


    }
}

/*
 * Backs a dialog for entering a card serial number. Typing updates FindCard. The find command is
 * enabled only for non-blank text, and it opens a card history report panel through the owning
 * UserManagerViewModel. It then closes the dialog by clearing FindCardView, which is also what the
 * close command does.
 */
using System;
using System.Windows.Input;
using UserManager.Model;
using UserManager.ViewModel;

namespace UserManager.ViewModel
{
    public class FindCardViewModel : ViewModelBase
    {
        private UserManagerViewModel _userManager;

        public FindCardViewModel(UserManagerViewModel userManager)
        {
            _userManager = userManager;
        }

        string _FindCard = "";

        public string FindCard
        {
            get { return _FindCard; }
            set 
            { 
                // The comparison ignores case, so changing only the letter case neither stores the
                // value nor raises notification.
                if (_FindCard.PropertyChanged(value))
                {
                    _FindCard = value;
                    OnPropertyChanged(nameof(FindCard), true);
                }
            }
        }

        private ICommand? _CloseCommand = null;
        public ICommand CloseCommand
        {
            get
            {
                if (_CloseCommand == null)
                    _CloseCommand = new RelayCommand(param => Close());

                return _CloseCommand;
            }
        }
        private void Close()
        {
            // Clearing the owner's FindCardView closes this dialog.
            _userManager.FindCardView = null;
        }

        private ICommand? _FindCardCommand = null;
        public ICommand FindCardCommand
        {
            get
            {
                if (_FindCardCommand == null)
                    _FindCardCommand = new RelayCommand(param => FindCardSerialNb(), param => this.CanFindCard);

                return _FindCardCommand;
            }
        }
        private async void FindCardSerialNb()
        {
            // CanFindCard is checked again because the method can run without going through the
            // command's CanExecute. Close waits until the report panel has been added.
            if (CanFindCard)
            {
                await _userManager.AddEditPanel(new CardHistoryByCardReportViewModel(_userManager, FindCard));
                Close();
            }
        }
        /// <summary>
        /// Text made only of whitespace counts as empty.
        /// </summary>
        private bool CanFindCard => _FindCard.Trim().Length > 0;
    }
}

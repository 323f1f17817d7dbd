/*
 * Turns one card history record into display strings: the card number, the holder's name with
 * person type, and the issue and revoke times. Its command opens a follow-up report panel through
 * the shared user manager. It picks a by-card report when the record has a card and a by-person
 * report when it has only a person.
 */
using System;
using System.Windows.Input;

namespace UserManager.ViewModel
{
    public class CardHistoryEntryViewModel : UserManagerViewModelBase
    {
        private Model.CardHistoryEntry _entry;
        private PersonPreviewViewModel _person;

        public string Card
        {
            // A null card number shows as an empty string rather than null.
            get { return (_entry.Card == null ? "" : _entry.Card); }
        }

        public string Person
        {
            get { return (_person == null) ? "" : _person.DisplayNameWithPersonType; }
        }

        public string IssuedOn
        {
            get
            {
                // A missing date shows as "-"; otherwise the format is day-first with a 24-hour
                // clock and seconds.
                if (_entry.StartDate.HasValue)
                    return _entry.StartDate.Value.ToString("dd/MM/yyyy HH:mm:ss");
                return "-";
            }
        }
        public string RevokedOn
        {
            get
            {
                if (_entry.EndDate.HasValue)
                    return _entry.EndDate.Value.ToString("dd/MM/yyyy HH:mm:ss");
                return "-";
            }
        }

        public CardHistoryEntryViewModel(UserManagerViewModel userManager, Model.CardHistoryEntry entry) : base(userManager)
        {
            _entry = entry;
            // The person wrapper is built only when the record has a person, so Person reads as an
            // empty string otherwise.
            if (_entry.Person != null )
            {
                _person = new PersonPreviewViewModel(userManager, _entry.Person);
            }
        }

        private ICommand _ViewCardHistoryReportCommand;
        /// <summary>
        /// Selects the card history for the selected card or person
        /// </summary>
        public ICommand ViewCardHistoryReportCommand
        {
            get
            {
                // Created on first access and then reused, so every binding gets the same command
                // instance.
                if (_ViewCardHistoryReportCommand == null)
                    _ViewCardHistoryReportCommand = new RelayCommand((param) => { this.ViewCardHistoryReport(); });
                return _ViewCardHistoryReportCommand;
            }
        }

        /// <summary>
        /// Selects the card history for the selected card or person
        /// </summary>
        private async void ViewCardHistoryReport()
        {
            // The card takes precedence over the person, and a record with neither opens no panel.
            if (_entry.Card != null)
                await _userManager.AddEditPanel(new CardHistoryByCardReportViewModel(_userManager, _entry.Card));
            else if(_entry.Person != null) 
                await _userManager.AddEditPanel(new CardHistoryByPersonReportViewModel(_userManager, _entry.Person));
        }

    }
}

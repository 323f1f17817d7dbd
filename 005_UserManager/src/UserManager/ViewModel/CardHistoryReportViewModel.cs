/*
 * Loads card history records from the server and wraps each one in an entry view model for a
 * report panel. The base class holds an optional person and an optional card serial number, and
 * passes both to the server load. Each subclass fixes one of them and leaves the other null. Each
 * also supplies the subtitle: the person's type and name, or the card number.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UserManager.ViewModel
{
    public class CardHistoryReportViewModel : UserManagerViewModelBase
    {
        /// <summary>
        /// Set only in this class's constructor; the by-card subclass leaves it null.
        /// </summary>
        protected Model.PersonPreview Person { get; private init; }
        protected string CardSerialNb { get; private init; }

        public string ProcessTitle
        {
            get { return "Card History"; }
        }

        public ObservableCollectionEx<CardHistoryEntryViewModel> ReportEntries { get; init; } = new ObservableCollectionEx<CardHistoryEntryViewModel>();

        public CardHistoryReportViewModel(UserManagerViewModel userManager, Model.PersonPreview person, string cardSerialNB) : base(userManager)
        {
            Person = person;
            CardSerialNb = cardSerialNB;
        }

        public override async Task<Model.LRResult> PopulateAsync()
        {
            // On failure the server's error is copied into this result; on success no error is
            // set.
            Model.LRResult Result = new Model.LRResult();
            Model.LRResult<List<Model.CardHistoryEntry>> lrResult = await Model.LiveRegisterDb.Server.LoadCardHistoryReportAsync(Person, CardSerialNb);
            if (lrResult.Success)
            {
                // A successful load with a null list adds no entries.
                if (lrResult.ReturnValue != null)
                {
                    // The flag is raised before the loop and lowered after it, so whatever it
                    // changes covers the whole batch of additions rather than each single add.
                    ReportEntries.SupressNotification = true;
                    foreach (Model.CardHistoryEntry ce in lrResult.ReturnValue)
                    {
                        ReportEntries.Add(new CardHistoryEntryViewModel(_userManager, ce));
                    }
                    ReportEntries.SupressNotification = false;
                }
            }
            else
            {
                Result.SetError(lrResult.Error);
            }
            return Result;
        }


    }

    public class CardHistoryByPersonReportViewModel : CardHistoryReportViewModel
    {
        public override string ProcessSubTitle
        {
            get { return Model.LiveRegisterDb.Server.PersonTypes.ById(Person.PersonType).ProperName + " : " + Person.DisplayName; }
        }

        /// <summary>
        /// Passes a null card number, so only the person is handed to the server load.
        /// </summary>
        public CardHistoryByPersonReportViewModel(UserManagerViewModel userManager, Model.PersonPreview person) : base(userManager, person, null)
        {
        }
    }
    
    public class CardHistoryByCardReportViewModel : CardHistoryReportViewModel
    {
        public override string ProcessSubTitle
        {
            get { return "Card: " + CardSerialNb; }
        }

        /// <summary>
        /// Passes a null person, so only the card serial number reaches the server load.
        /// </summary>
        public CardHistoryByCardReportViewModel(UserManagerViewModel userManager, string card) : base(userManager, null, card)
        {
        }
    }
}

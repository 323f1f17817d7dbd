/*
 * Loads one person's biometric audit entries from the server into a bindable collection for a
 * report panel. The panel's subtitle combines the person's type name and display name.
 * PopulateAsync adds the entries when the load succeeds and passes the server's error back when it
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UserManager.ViewModel
{
    public class BioAuditReportViewModel : UserManagerViewModelBase
    {
        private Model.PersonPreview _person { get; set; }

        public string ProcessTitle
        {
            get { return "Biometric Audit"; }
        }

        public override string ProcessSubTitle
        {
            // Looks up the person's type by its id and joins it to the name as "<type name> :
            // <display name>".
            get { return Model.LiveRegisterDb.Server.PersonTypes.ById(_person.PersonType).ProperName + " : " + _person.DisplayName; }
        }

        public ObservableCollectionEx<Model.BioAuditEntry> AuditEntries { get; init; } = new ObservableCollectionEx<Model.BioAuditEntry>();

        public BioAuditReportViewModel(UserManagerViewModel userManager, Model.PersonPreview person) : base (userManager)
        {
            _person = person;
        }

        public override async Task<Model.LRResult> PopulateAsync()
        {
            // SetError is called on this result only when the server load fails.
            Model.LRResult Result = new Model.LRResult();
            Model.LRResult<List<Model.BioAuditEntry>> lrResult = await Model.LiveRegisterDb.Server.LoadBioAuditReportAsync(_person);
            if (lrResult.Success)
            {
                // A successful load with a null list adds nothing and leaves the result without an
                // error.
                if (lrResult.ReturnValue != null)
                {
                    AuditEntries.AddRange(lrResult.ReturnValue);
                }
            }
            else
            {
                Result.SetError(lrResult.Error);
            }
            return Result;
        }


    }
}

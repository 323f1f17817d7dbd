/*
 * Models the full record of one person as an abstract base with student, staff and visitor
 * subclasses, plus the label and value pairs of their custom fields. Each record is built from a
 * PersonPreview, which supplies the Id and PersonType; every other field starts at its own
 * default. Most status flags start as "N". Biometric consent is not stored on the record: it is
 * read from and written through its fingerprint template set.
 */
namespace UserManager.Model
{
    public abstract class PersonDetails
    {
        public PersonPreview Preview { get; init; }
        public int Id { get; set; }
        public string PersonType { get; set; }
        /// <summary>
        /// No backing field: reading asks FPrints, and writing calls FPrints.ChangeConsent, so
        /// assigning a different FPrints object also changes what BioConsent reports.
        /// </summary>
        public bool BioConsent { get => FPrints.BioConsent; set => FPrints.ChangeConsent(value); }
        public FPrintTemplates FPrints { get; set; } = new FPrintTemplates(false);
        public string BioStatus { get; set; } = "N";
        public string PinStatus { get; set; } = "N";
        public string CardStatus { get; set; } = "N";
        public string Active { get; set; } = "";
        public string? Status { get; set; }
        public byte[]? Photo { get; set; }
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Pin { get; set; } = "";
        public int PinLength { get; set; }
        public string Card1 { get; set; } = "";
        public string Card2 { get; set; } = "";
        public int CardLength { get; set; }
        public string Username { get; set; } = "";
        public string AccessMethod { get; set; } = "";
        public string? DefaultAccessMethod { get; set; }
        public List<CustomField> CustomFields { get; set; } = new List<CustomField>();

        /// <summary>
        /// Id and PersonType are copied, not linked, so setting them later leaves Preview
        /// unchanged. A null preview throws as soon as preview.Id is read.
        /// </summary>
        protected PersonDetails(PersonPreview preview)
        {
            Preview = preview;
            Id = preview.Id;
            PersonType = preview.PersonType;
        }
    }

    public class StudentDetails : PersonDetails
    {
        public int? RegGroupId { get; set; }
        public int? Year { get; set; }
        public string Gender { get; set; } = "U";
        public string MISId { get; set; } = "";
        public string OnlinePaymentId { get; set; } = "";
        public string EnrolmentStatus { get; set; } = "";
        public string Source { get; set; } = "";
        public string UPN { get; set; } = "";
        public string AdmissionNo { get; set; } = "";
        public DateTime? DateOfBirth { get; set; }
        /// <summary>
        /// Age is separate text: nothing here derives it from DateOfBirth or updates it when
        /// DateOfBirth changes.
        /// </summary>
        public string Age { get; set; } = "";
        public string FSM { get; set; } = "N";
        public string FSB { get; set; } = "N";

        public StudentDetails(PersonPreview preview) : base(preview)
        {
        }
    }

    public class StaffDetails : PersonDetails
    {
        public string Title { get; set; } = "";
        public string Initials { get; set; } = "";
        public string StaffCode { get; set; } = "";
        public string EmailAddress { get; set; } = "";
        public string MISId { get; set; } = "";
        public string MISId2 { get; set; } = "";
        public string OnlinePaymentId { get; set; } = "";
        public string Source { get; set; } = "";
        public string StaffType { get; set; } = "";
        public int? DefaultGroupId { get; set; }
        public int UserModulePermission { get; set; }
        public int StaffModulePermission { get; set; }
        public string MealModulePermission { get; set; } = "N";
        public string TaskSchedulerPermission { get; set; } = "N";

        public StaffDetails(PersonPreview preview) : base(preview)
        {
        }
    }

    public class VisitorDetails : PersonDetails
    {
        public string Title { get; set; } = "";
        /// <summary>
        /// ValidFrom and ValidTo cannot be null and start as the date the object was created, so
        /// each holds a date even while the Set flag beside it is false.
        /// </summary>
        public bool ValidFromSet { get; set; }
        public DateTime ValidFrom { get; set; } = DateTime.Today;
        public bool ValidToSet { get; set; }
        public DateTime ValidTo { get; set; } = DateTime.Today;
        public int VisitorTypeId { get; set; }
        public string Gender { get; set; } = "U";
        public string DBSChecked { get; set; } = "N";
        public string Organisation { get; set; } = "";

        public VisitorDetails(PersonPreview preview) : base(preview)
        {
        }
    }

    // One row of UM_UDFDetails
    public class CustomField
    {
        public string Label { get; set; } = "";
        public string Value { get; set; } = "";
    }
}

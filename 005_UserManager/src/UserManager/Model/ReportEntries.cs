namespace UserManager.Model
{
    // One row of UM_CardHistory: Person is null in the by-person report, Card in the by-card one
    public class CardHistoryEntry
    {
        public string? Card { get; set; }
        public PersonPreview? Person { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }

    // One row of UM_BiometricAudit
    public class BioAuditEntry
    {
        public DateTime ModifiedOn { get; set; }
        public string Action { get; set; } = "";
        public string ActionedBy { get; set; } = "";
    }
}

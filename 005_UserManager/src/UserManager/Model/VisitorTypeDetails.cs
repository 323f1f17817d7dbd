/*
 * Visitor type record whose IsValid fails, and sets LastError, when Description is empty or only
 * whitespace.
 */
namespace UserManager.Model
{
    public class VisitorTypeDetails : ModelBase
    {
        public int TypeId { get; set; }
        public string Description { get; set; } = "";

        public bool IsValid()
        {
            LastError = Description.Trim().Length == 0 ? "Please enter a description for the visitor type" : "";
            return LastError.Length == 0;
        }
    }
}

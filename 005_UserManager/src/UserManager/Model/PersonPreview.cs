/*
 * Holds the short form of one person used in search lists. The constructor requires only Id and
 * PersonType, and every other text field starts empty rather than null. Year is text here, unlike
 * the nullable int on StudentDetails, and PersonDetails copies Id and PersonType from it.
 */
namespace UserManager.Model
{
    // One row of UM_FilterSearch
    public class PersonPreview
    {
        public int Id { get; set; }
        public string PersonType { get; set; }
        public string LastName { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string Active { get; set; } = "";
        public string Title { get; set; } = "";
        public string Username { get; set; } = "";
        public string Year { get; set; } = "";
        public string Group { get; set; } = "";
        public string VisitorType { get; set; } = "";
        public string Source { get; set; } = "";
        public string MISId { get; set; } = "";
        public string DisplayName { get; set; } = "";

        public PersonPreview(int id, string personType)
        {
            Id = id;
            PersonType = personType;
        }
    }
}

/*
 * Holds one saved database connection and checks it before use. IsValid stores the first problem
 * it finds in LastError, or an empty string when there is none, and returns true only when
 * LastError is empty.
 */
namespace UserManager.Model
{
    // A saved database connection; an empty User means Windows authentication
    public class ConnectionDetails : ModelBase
    {
        public string Server { get; set; } = "";
        public string Database { get; set; } = "";
        public string User { get; set; } = "";
        public string Password { get; set; } = "";
        public string SiteName { get; set; } = "";
        public bool IsDefault { get; set; }

        public bool IsValid()
        {
            // Server and database are trimmed, so blank-only entries fail; user and password are
            // compared untrimmed.
            if (Server.Trim().Length == 0) LastError = "Please enter a server";
            else if (Database.Trim().Length == 0) LastError = "Please enter a database";
            else if (User.Length == 0 && Password.Length > 0) LastError = "Please enter a user";
            else LastError = "";
            return LastError.Length == 0;
        }
    }
}

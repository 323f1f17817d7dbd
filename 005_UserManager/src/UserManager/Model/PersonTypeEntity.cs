/*
 * Describes a person type as an entity whose Id marks student, staff or visitor, with
 * display-ready singular and plural names and a minimum security level.
 */
using System;

namespace UserManager.Model
{
    public class PersonTypeEntity : EntityBase
    {
        public string ProperName { get; init; }

        public string Names { get; init; }

        public string ProperNames { get; init; }

        public int MinSecurityLevelRequired { get; init; }

        public bool IsStudent
        {
            get
            {
                // Id is matched case-insensitively, so "s" also marks a student.
                return Id.Equals("S", StringComparison.CurrentCultureIgnoreCase);
            }
        }

        public bool IsStaff
        {
            get
            {
                return Id.Equals("T", StringComparison.CurrentCultureIgnoreCase);
            }
        }

        public bool IsVisitor
        {
            get
            {
                return Id.Equals("V", StringComparison.CurrentCultureIgnoreCase);
            }
        }

        public PersonTypeEntity(string id, string name, string names, int minSecurityLevelRequired, int sortOrder) : base(id, name, sortOrder)
        {
            // Empty names are kept as they are, since name[..1] would throw on an empty string;
            // otherwise the first letter is upper-cased and the rest lower-cased, so "STUDENT"
            // becomes "Student".
            if (name.Length == 0)
                ProperName = name;
            else
                ProperName = name[..1].ToUpper() + name.Substring(1, name.Length - 1).ToLower();

            if (names.Length == 0)
                Names = ProperNames = names;
            else
            {
                // Names is fully lower-case while ProperNames is capitalised, so "STAFF" gives
                // "staff" and "Staff".
                Names = names.ToLower();
                ProperNames = names[..1].ToUpper() + names.Substring(1, names.Length - 1).ToLower();
            }

            MinSecurityLevelRequired = minSecurityLevelRequired;
        }
    }
}

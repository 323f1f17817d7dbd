/*
 * Defines a named entity identified by a string Id, with a sort order, a list of linked entities,
 * shared string constants and a factory for placeholder entries. Equality and hashing both rest
 * only on Id, compared case-insensitively under the current culture. As a result, entities whose
 * Ids differ only in casing collapse together in dictionaries and sets.
 */
using System.Collections.Generic;

namespace UserManager.Model
{
    public class EntityBase : ModelBase
    {
        /// <summary>
        /// Shared string constants; each value matches its field name except RegistrationGroups,
        /// whose value is "RegGroups".
        /// </summary>
        public static readonly string Active = "Active";
        public static readonly string OnRoll = "OnRoll";
        public static readonly string Boolean = "Boolean";
        public static readonly string Genders = "Genders";
        public static readonly string AccessMethods = "AccessMethods";
        public static readonly string RegistrationGroups = "RegGroups";
        public static readonly string Years = "Years";
        public static readonly string EnrolmentModes = "EnrolmentModes";
        public static readonly string StudentSecurityLevels = "StudentSecurityLevels";
        public static readonly string StaffSecurityLevels = "StaffSecurityLevels";
        public static readonly string EnrolledDigits = "EnrolledDigits";
        public static readonly string ModuleInfo = "ModuleInfo";
        public static readonly string DBSchemaInfo = "DBSchemaInfo";
        public static readonly string UserModulePermissions = "UserModulePermissions";
        public static readonly string StaffModulePermissions = "StaffModulePermissions";
        public static readonly string MealsModulePermissions = "MealsModulePermissions";
        public static readonly string GenericModulePermissions = "GenericModulePermissions";
        public static readonly string DefaultGroups = "DefaultGroups";
        public static readonly string StaffTypes = "StaffTypes";
        public static readonly string VisitorTypes = "VisitorTypes";

        /// <summary>
        /// Display name given to placeholder entities built by NotSetEntity.
        /// </summary>
        private static readonly string NotSet = "-";

        public static EntityBase NotSetEntity()
        {
            return NotSetEntity(string.Empty);
        }

        /// <summary>
        /// Builds a placeholder with the given Id, the "-" name and a sort order of -100001, far
        /// below the constructor's default of zero. Because equality uses Id only, a placeholder
        /// equals any real entity that shares its Id.
        /// </summary>
        public static EntityBase NotSetEntity(string Id)
        {
            return new EntityBase(Id, NotSet, -100001);
        }

        public string Id { get; init; }

        public string Name { get; init; }

        public int SortOrder { get; init; }

        public List<EntityBase> LinkedEntities { get; init; } = new List<EntityBase>();

        public EntityBase(string id, string name, int sortOrder = 0)
        {
            this.Id = id;
            this.Name = name;
            this.SortOrder = sortOrder;
        }

        /// <summary>
        /// Name, SortOrder and LinkedEntities play no part, so entities with Ids "ab" and "AB" are
        /// equal; null or non-EntityBase arguments give false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null)
                if (obj is EntityBase)
                    return ((EntityBase)obj).Id.Equals(this.Id, System.StringComparison.CurrentCultureIgnoreCase);

            return false;
        }

        /// <summary>
        /// Uses the same culture-aware, case-insensitive comparer as Equals, so entities that
        /// compare equal also hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return System.StringComparer.CurrentCultureIgnoreCase.GetHashCode(Id);
        }
    }
}

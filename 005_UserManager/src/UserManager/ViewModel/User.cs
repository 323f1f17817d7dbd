/*
 * Checks the user's permission levels; a new User fails IsValid until both StaffId and
 * UserModulePermission are set.
 */
namespace UserManager.ViewModel
{
    // The logged-in user (UM_UserSecurity); lower security levels grant more rights
    public class User
    {
        public const int UserModuleSysAdmin = 1;
        public const int UserModuleStudAdmin = 3;
        public const int NoAccess = 999;

        public int StaffId { get; set; } = -1;
        public int UserModulePermission { get; set; } = NoAccess;
        public int StaffModulePermission { get; set; } = 0;
        public string DisplayName { get; set; } = "";
        public string LastError { get; private set; } = "";

        public bool UserModulePermissionAvailable(int level)
        {
            // A smaller or equal number passes: with permission 3, a check at level 3 or 999
            // succeeds and a check at level 1 fails.
            return UserModulePermission <= level;
        }

        // 0 = no access to staff registration
        public bool StaffModulePermissionAvailable(int level)
        {
            // Level 0 asks only for some staff access; otherwise the same rule applies, so
            // permission 2 passes levels 0 and 5 but not level 1.
            return StaffModulePermission > 0 && (level == 0 || StaffModulePermission <= level);
        }

        public bool IsValid()
        {
            LastError = (StaffId > 0 && UserModulePermission != NoAccess) ? "" : "You do not have permission to use the User Manager";
            return LastError.Length == 0;
        }
    }
}

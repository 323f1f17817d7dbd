/*
 * Wraps the user manager's database access in one shared instance, Server. Every call opens a
 * fresh SqlConnection through Exec, runs a named command built by PseudoProcedures.GetCommand, and
 * passes each row of the first result set to a callback that fills model objects; exceptions are
 * caught and returned as LRResult errors. LoginAsync stores the connection string that the
 * instance-level calls use. LoadDatabaseAsync then fills the person types and the static and
 * dynamic lookup caches that the module flags read. Async methods run the synchronous work on
 * Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using UserManager.ViewModel;

namespace UserManager.Model
{
    public class LiveRegisterDb
    {
        /// <summary>
        /// Single shared instance, so its login state and caches are seen by every caller.
        /// </summary>
        public static LiveRegisterDb Server { get; } = new LiveRegisterDb();

        /// <summary>
        /// Lookup types loaded once by LoadDatabaseAsync; they include the ModuleInfo and
        /// DBSchemaInfo lists that the module and schema flags read.
        /// </summary>
        private static readonly string[] StaticTypes = { EntityBase.Active, EntityBase.OnRoll, EntityBase.Boolean, EntityBase.Genders, EntityBase.AccessMethods,
            EntityBase.Years, EntityBase.EnrolmentModes, EntityBase.StudentSecurityLevels, EntityBase.StaffSecurityLevels, EntityBase.EnrolledDigits, EntityBase.ModuleInfo,
            EntityBase.DBSchemaInfo, EntityBase.UserModulePermissions, EntityBase.StaffModulePermissions, EntityBase.MealsModulePermissions,
            EntityBase.GenericModulePermissions, EntityBase.StaffTypes };
        /// <summary>
        /// Lookup types that can change while running: ReloadDatabaseAsync refreshes all of them,
        /// and saving a visitor type refreshes its own list, without touching the static cache.
        /// </summary>
        private static readonly string[] DynamicTypes = { EntityBase.RegistrationGroups, EntityBase.DefaultGroups, EntityBase.VisitorTypes };

        /// <summary>
        /// DoNotVerify returns the roaming application data path even if that folder does not exist
        /// yet, which is why SaveConnections creates the directory before writing.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
            "LiveRegister", "UserManager", "connections.json");

        /// <summary>
        /// Set only by a successful LoginAsync; every instance-level Exec, Query and loader runs
        /// against it.
        /// </summary>
        private string _connectionString = "";

        /// <summary>
        /// Major.minor.build of the assembly version, or empty when the assembly has none.
        /// </summary>
        public string AppVersion { get; } = typeof(LiveRegisterDb).Assembly.GetName().Version?.ToString(3) ?? "";
        public string SiteName { get; private set; } = "";
        public string Username { get; private set; } = "";
        public User LoggedInUser { get; private set; } = new User();
        /// <summary>
        /// Keyed by entity type name; each load swaps in a whole new dictionary rather than editing
        /// this one in place.
        /// </summary>
        public Dictionary<string, LREntityList<EntityBase>> StaticCache { get; private set; } = new Dictionary<string, LREntityList<EntityBase>>();
        public Dictionary<string, LREntityList<EntityBase>> DynamicCache { get; private set; } = new Dictionary<string, LREntityList<EntityBase>>();
        public LREntityList<PersonTypeEntity> PersonTypes { get; private set; } = new LREntityList<PersonTypeEntity>();
        /// <summary>
        /// Holds the rows of the last successful PerformSearch; a failed search leaves the previous
        /// list in place.
        /// </summary>
        public List<PersonPreview> FilteredPeople { get; private set; } = new List<PersonPreview>();

        /// <summary>
        /// Each flag is true only when the named row in the cached ModuleInfo or DBSchemaInfo list
        /// has Id "Y", so all of them read false until LoadDatabaseAsync has filled the static
        /// cache.
        /// </summary>
        public bool CashlessEnabled { get { return Flag(EntityBase.ModuleInfo, "CashlessCatering"); } }
        public bool PFAEnabled { get { return Flag(EntityBase.ModuleInfo, "PFA_Enabled"); } }
        public bool StaffEnabled { get { return Flag(EntityBase.ModuleInfo, "STAFF_Registration"); } }
        public bool MealsEnabled { get { return Flag(EntityBase.ModuleInfo, "LunchEntitlements"); } }
        public bool FSBSchemaExists { get { return Flag(EntityBase.DBSchemaInfo, "FreeBreakfast"); } }
        public bool CardHistorySchemaExists { get { return Flag(EntityBase.DBSchemaInfo, "HIST_CardSerialNb"); } }
        public bool BioAuditSchemaExists { get { return Flag(EntityBase.DBSchemaInfo, "AUDIT_BiometricTemplates"); } }

        /// <summary>
        /// Checks the cached list of the given type for a row with exactly this Name
        /// (case-sensitive) and Id "Y". For example, a ModuleInfo row named CashlessCatering with
        /// Id "Y" makes CashlessEnabled true, while Id "N" or no such row makes it false.
        /// </summary>
        private bool Flag(string type, string name)
        {
            LREntityList<EntityBase>? list;
            // TryGetValue turns a type that was never loaded into false instead of a
            // KeyNotFoundException.
            if (StaticCache.TryGetValue(type, out list))
            {
                return list.Exists(e => e.Name == name && e.Id == "Y");
            }
            return false;
        }

        #region Reading helpers

        // Runs the named command on a new connection: row is called for each row of the first result set (null = no result set)
        private static LRResult Exec(string connectionString, string proc, Action<IDataRecord>? row, params (string, object?)[] values)
        {
            // Any exception from opening, building or running the command, or thrown by the row
            // callback, is caught and becomes this result's error message, so callers only need to
            // check Success.
            LRResult Result = new LRResult();
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = PseudoProcedures.GetCommand(proc, connection, values))
                    {
                        // With no row callback the command runs without reading any results; this
                        // is used for commands that only write.
                        if (row == null)
                        {
                            command.ExecuteNonQuery();
                        }
                        else
                        {
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                // The callback receives the live reader, so it must copy values
                                // out during the call; only the first result set is read.
                                while (reader.Read())
                                {
                                    row(reader);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Result.SetError(e.Message);
            }
            return Result;
        }

        /// <summary>
        /// Instance overload that runs against the connection string stored by LoginAsync.
        /// </summary>
        private LRResult Exec(string proc, Action<IDataRecord>? row, params (string, object?)[] values)
        {
            return Exec(_connectionString, proc, row, values);
        }

        /// <summary>
        /// Maps each row into a list. ReturnValue is set only on success, so after a failure it
        /// stays null, rows read before the failure are discarded, and callers test ReturnValue
        /// before replacing held data.
        /// </summary>
        private LRResult<List<T>> Query<T>(string proc, Func<IDataRecord, T> map, params (string, object?)[] values)
        {
            List<T> list = new List<T>();
            LRResult<List<T>> Result = new LRResult<List<T>>();
            Result.AddResult(Exec(proc, r => list.Add(map(r)), values));
            if (Result.Success)
            {
                Result.ReturnValue = list;
            }
            return Result;
        }

        /// <summary>
        /// DBNull becomes an empty string, so callers never get null from this helper.
        /// </summary>
        private static string GetString(IDataRecord r, string column)
        {
            if (r[column] is DBNull) return "";
            return Convert.ToString(r[column]) ?? "";
        }

        private static string? GetNullableString(IDataRecord r, string column)
        {
            if (r[column] is DBNull) return null;
            return Convert.ToString(r[column]);
        }

        /// <summary>
        /// DBNull reads as 0, so a missing value looks the same as a stored zero; GetNullableInt
        /// keeps the difference where it matters.
        /// </summary>
        private static int GetInt(IDataRecord r, string column)
        {
            if (r[column] is DBNull) return 0;
            return Convert.ToInt32(r[column]);
        }

        private static int? GetNullableInt(IDataRecord r, string column)
        {
            if (r[column] is DBNull) return null;
            return Convert.ToInt32(r[column]);
        }

        private static DateTime? GetNullableDate(IDataRecord r, string column)
        {
            if (r[column] is DBNull) return null;
            return Convert.ToDateTime(r[column]);
        }

        /// <summary>
        /// Gives an empty array for DBNull or for any value that is not a byte array, never null.
        /// </summary>
        private static byte[] GetBytes(IDataRecord r, string column)
        {
            return r[column] as byte[] ?? Array.Empty<byte>();
        }

        // Y/N columns
        private static bool GetFlag(IDataRecord r, string column)
        {
            // Anything other than exactly "Y", including lowercase "y" and DBNull, reads as false.
            return GetString(r, column) == "Y";
        }

        /// <summary>
        /// Inverse of GetFlag, used when sending flag parameters.
        /// </summary>
        private static string ToFlag(bool value)
        {
            return value ? "Y" : "N";
        }

        /// <summary>
        /// Every lookup command read through this must return EntityId, EntityName and SortOrder; a
        /// missing column throws inside the row callback, and Exec reports that as an error.
        /// </summary>
        private static EntityBase GetEntity(IDataRecord r)
        {
            return new EntityBase(GetString(r, "EntityId"), GetString(r, "EntityName"), GetInt(r, "SortOrder"));
        }

        /// <summary>
        /// Fills the given preview in place and returns it, so it serves both new previews in
        /// PerformSearch and refreshing an existing one in ReloadPreview. PersonType must already
        /// be set, because the display name depends on it.
        /// </summary>
        private static PersonPreview GetPreview(PersonPreview p, IDataRecord r)
        {
            p.LastName = GetString(r, "LastName");
            p.FirstName = GetString(r, "FirstName");
            p.Active = GetString(r, "Active");
            p.Title = GetString(r, "Title");
            p.Username = GetString(r, "Username");
            p.Year = GetString(r, "NCYear");
            p.Group = GetString(r, "GroupName");
            p.VisitorType = GetString(r, "VisitorType");
            p.Source = GetString(r, "Source");
            p.MISId = GetString(r, "MISId");

            // As UM_PersonDisplayName: students show their status or reg group, staff and visitors any inactive status
            string status = "";
            // Example: a type S person Jane Smith in group 7A with no title gives "Jane Smith
            // (7A)"; with Active "Left" it gives "Jane Smith (Left)". An active person of another
            // type titled Mr gives "Mr John Brown" with no suffix, because status stays empty.
            if (p.Active == "Future" || p.Active == "Left" || p.Active == "Inactive" || (p.PersonType == "T" && p.Active == "Cashless"))
            {
                status = p.Active;
            }
            else if (p.PersonType == "S")
            {
                status = p.Group;
            }
            p.DisplayName = (p.Title.Length > 0 ? p.Title + " " : "") + p.FirstName + " " + p.LastName + (status.Length > 0 ? " (" + status + ")" : "");
            return p;
        }

        #endregion

        #region Connections

        // One saved connection in the settings file (the password encrypted)
        private class SavedConnection
        {
            public string Server { get; set; } = "";
            public string Database { get; set; } = "";
            public string User { get; set; } = "";
            /// <summary>
            /// Holds the text produced by CryptEncoding.Encrypt, or empty when no password was
            /// given.
            /// </summary>
            public string Password { get; set; } = "";
            public string SiteName { get; set; } = "";
            public bool IsDefault { get; set; }
        }

        /// <summary>
        /// A non-empty User selects SQL authentication with the given password; otherwise
        /// integrated Windows authentication is used and Password is ignored. Encryption is off and
        /// opening waits up to 15 seconds.
        /// </summary>
        private static string ConnectionString(ConnectionDetails c)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder { DataSource = c.Server, InitialCatalog = c.Database, Encrypt = false, ConnectTimeout = 15 };
            if (c.User.Length > 0)
            {
                builder.UserID = c.User;
                builder.Password = c.Password;
            }
            else
            {
                builder.IntegratedSecurity = true;
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Reads the settings file on every access, so each get returns new objects. A password
        /// that fails to decrypt becomes empty instead of failing the list, and a missing or
        /// unreadable file gives an empty list.
        /// </summary>
        public List<ConnectionDetails> AvailableConnections
        {
            get
            {
                List<ConnectionDetails> connections = new List<ConnectionDetails>();
                try
                {
                    if (File.Exists(SettingsFile))
                    {
                        // A file holding JSON null deserializes to null and is treated as an empty
                        // list.
                        List<SavedConnection> saved = JsonSerializer.Deserialize<List<SavedConnection>>(File.ReadAllText(SettingsFile)) ?? new List<SavedConnection>();
                        foreach (SavedConnection s in saved)
                        {
                            string password = "";
                            // Decrypt reports success by its return value and writes the plain
                            // text through the ref argument; on failure password is set back to
                            // empty, so nothing left there by the failed call is used.
                            if (s.Password.Length > 0 && !LiveRegister.CryptEncoding.Decrypt(s.Password, "password", ref password))
                            {
                                password = "";
                            }
                            connections.Add(new ConnectionDetails { Server = s.Server, Database = s.Database, User = s.User, Password = password, SiteName = s.SiteName, IsDefault = s.IsDefault });
                        }
                    }
                }
                catch (Exception)
                {
                    // an unreadable settings file gives no saved connections
                }
                return connections;
            }
        }

        /// <summary>
        /// Rewrites the whole file from the given list and marks only the entry at defaultIndex as
        /// default, so an index outside the list marks none. IsDefault is also updated on the
        /// caller's objects.
        /// </summary>
        public LRResult SaveConnections(List<ConnectionDetails> connections, int defaultIndex)
        {
            LRResult Result = new LRResult();
            try
            {
                List<SavedConnection> saved = new List<SavedConnection>();
                for (int i = 0; i < connections.Count; i++)
                {
                    ConnectionDetails c = connections[i];
                    string password = "";
                    // On an encryption failure, the value left in password is reported as the
                    // error and the method returns before writing, so the existing file is
                    // unchanged.
                    if (c.Password.Length > 0 && !LiveRegister.CryptEncoding.Encrypt(c.Password, "password", ref password))
                    {
                        Result.SetError(password);
                        return Result;
                    }
                    c.IsDefault = i == defaultIndex;
                    saved.Add(new SavedConnection { Server = c.Server, Database = c.Database, User = c.User, Password = password, SiteName = c.SiteName, IsDefault = c.IsDefault });
                }
                // CreateDirectory does nothing when the folder already exists, so the first save
                // and later saves are handled alike.
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile)!);
                File.WriteAllText(SettingsFile, JsonSerializer.Serialize(saved));
            }
            catch (Exception e)
            {
                Result.SetError(e.Message);
            }
            return Result;
        }

        /// <summary>
        /// Tests the given details without logging in and copies the returned SiteName onto c. That
        /// assignment happens on the worker thread, so read c.SiteName only after awaiting.
        /// </summary>
        public Task<LRResult> TestConnectionAsync(ConnectionDetails c)
        {
            return Task.Run(() => Exec(ConnectionString(c), "UM_TestConnection", r => c.SiteName = GetString(r, "SiteName")));
        }

        /// <summary>
        /// Logs in with two commands: the connection test fetches the site name, then
        /// UM_UserSecurity loads the user's permissions. The connection string, site name, username
        /// and user are replaced only when both succeed, so a failed login leaves any earlier
        /// session in place.
        /// </summary>
        public Task<LRResult> LoginAsync(ConnectionDetails c)
        {
            return Task.Run(() =>
            {
                string connectionString = ConnectionString(c);
                string siteName = "";
                string username = c.User.Length > 0 ? c.User : Environment.UserDomainName + "\\" + Environment.UserName;
                User user = new User();
                // The test runs first, so a bad server or database fails before the permission
                // lookup is tried.
                LRResult Result = Exec(connectionString, "UM_TestConnection", r => siteName = GetString(r, "SiteName"));
                if (Result.Success)
                {
                    // With no row LoggedInUser becomes a default User; with several rows the last
                    // row is kept.
                    Result = Exec(connectionString, "UM_UserSecurity", r =>
                    {
                        user = new User();
                        user.StaffId = GetInt(r, "StaffId");
                        user.UserModulePermission = GetInt(r, "UserSecurity");
                        user.StaffModulePermission = GetInt(r, "StaffUserSecurity");
                        user.DisplayName = GetString(r, "DisplayName");
                    }, ("@Username", username));
                }
                if (Result.Success)
                {
                    _connectionString = connectionString;
                    SiteName = siteName;
                    Username = username;
                    LoggedInUser = user;
                }
                return Result;
            });
        }

        #endregion

        #region Lookups and searches

        /// <summary>
        /// Loads each requested type into a copy of the current cache and swaps the copy in only if
        /// every type loaded. Readers therefore never see a half-filled cache, and types not
        /// requested keep their lists; for example, reloading only VisitorTypes keeps the cached
        /// RegistrationGroups and DefaultGroups.
        /// </summary>
        private LRResult LoadEntities(bool dynamic, params string[] types)
        {
            LRResult Result = new LRResult();
            Dictionary<string, LREntityList<EntityBase>> cache = new Dictionary<string, LREntityList<EntityBase>>(dynamic ? DynamicCache : StaticCache);
            foreach (string type in types)
            {
                LREntityList<EntityBase> list = new LREntityList<EntityBase>();
                // Every type is tried even after an earlier one fails, so the error lists every
                // failing type.
                Result.AddResult(Exec("UM_BaseEntities", r => list.Add(GetEntity(r)), ("@EntityType", type)));
                // A failed type's list is still stored in the copy, but the copy is thrown away
                // unless all types succeeded.
                cache[type] = list;
            }
            if (Result.Success)
            {
                if (dynamic)
                {
                    DynamicCache = cache;
                }
                else
                {
                    StaticCache = cache;
                }
            }
            return Result;
        }

        /// <summary>
        /// Loads person types, then the static cache, then the dynamic cache. Each part is replaced
        /// on its own success, and the combined result reports every failure.
        /// </summary>
        public Task<LRResult> LoadDatabaseAsync()
        {
            return Task.Run(() =>
            {
                LREntityList<PersonTypeEntity> personTypes = new LREntityList<PersonTypeEntity>();
                // Person types carry a plural name and a minimum security level besides the usual
                // id, name and sort order.
                LRResult Result = Exec("UM_PersonTypes", r => personTypes.Add(new PersonTypeEntity(GetString(r, "EntityId"), GetString(r, "EntityName"),
                    GetString(r, "EntitiesName"), GetInt(r, "MinSecurityLevel"), GetInt(r, "SortOrder"))));
                if (Result.Success)
                {
                    // If this fails, the old person types stay and the cache loads below still
                    // run.
                    PersonTypes = personTypes;
                }
                Result.AddResult(LoadEntities(false, StaticTypes));
                Result.AddResult(LoadEntities(true, DynamicTypes));
                return Result;
            });
        }

        /// <summary>
        /// Refreshes only the dynamic lookups; the static cache and person types stay as loaded.
        /// </summary>
        public Task<LRResult> ReloadDatabaseAsync()
        {
            return Task.Run(() => LoadEntities(true, DynamicTypes));
        }

        /// <summary>
        /// Replaces owner's LinkedEntities with the query rows on success; on failure the existing
        /// links are kept.
        /// </summary>
        private LRResult LoadLinked(EntityBase owner, string proc, params (string, object?)[] values)
        {
            LRResult<List<EntityBase>> Result = Query(proc, GetEntity, values);
            if (Result.ReturnValue != null)
            {
                owner.LinkedEntities.Clear();
                owner.LinkedEntities.AddRange(Result.ReturnValue);
            }
            return Result;
        }

        /// <summary>
        /// Loads the entity types a search can filter on for this person type, stored on
        /// personType.LinkedEntities.
        /// </summary>
        public Task<LRResult> LoadFilterEntityTypesAsync(PersonTypeEntity personType)
        {
            return Task.Run(() => LoadLinked(personType, "UM_FilterEntityTypes", ("@PersonType", personType.Id)));
        }

        /// <summary>
        /// Loads the values for one filter type, stored on entityType.LinkedEntities.
        /// </summary>
        public Task<LRResult> LoadFilterEntitiesAsync(PersonTypeEntity personType, EntityBase entityType)
        {
            return Task.Run(() => LoadLinked(entityType, "UM_FilterEntities", ("@PersonType", personType.Id), ("@EntityTypeId", entityType.Id)));
        }

        public LRResult PerformSearch(PersonTypeEntity personType, EntityBase entityType, EntityBase entity, string activeId)
        {
            LRResult<List<PersonPreview>> Result = Query("UM_FilterSearch", r => GetPreview(new PersonPreview(GetInt(r, "PersonId"), GetString(r, "PersonType")), r),
                ("@PersonType", personType.Id), ("@EntityTypeId", entityType.Id), ("@EntityId", entity.Id), ("@ActiveOnly", activeId));
            if (Result.ReturnValue != null)
            {
                FilteredPeople = Result.ReturnValue;
            }
            return Result;
        }

        public LRResult ReloadPreview(PersonPreview preview)
        {
            bool found = false;
            LRResult Result = Exec("UM_FilterSearch", r =>
            {
                GetPreview(preview, r);
                found = true;
            }, ("@PersonType", preview.PersonType), ("@EntityTypeId", "ID"), ("@EntityId", preview.Id.ToString()), ("@ActiveOnly", "N"));
            if (Result.Success && !found)
            {
                Result.SetError("Unknown person [" + preview.PersonType + preview.Id + "]");
            }
            return Result;
        }

        /// <summary>
        /// Looks up people by an identifier of the given kind; each result carries only id, type
        /// and display name.
        /// </summary>
        public Task<LRResult<List<PersonPreview>>> FindIdsAsync(string personType, string idType, string id)
        {
            return Task.Run(() => Query("UM_FindId", r => new PersonPreview(GetInt(r, "PersonId"), GetString(r, "PersonType")) { DisplayName = GetString(r, "DisplayName") },
                ("@PersonType", personType), ("@FindIdType", idType), ("@FindId", id)));
        }

        #endregion

        #region People

        /// <summary>
        /// Shared loader for all person kinds. It runs the type-specific details command, then
        /// access details, custom fields, biometrics and identity status, in that order on one
        /// worker thread. Every step runs even if an earlier one fails, and the result collects all
        /// errors. Biometrics must follow access details because LoadBiometrics reads the
        /// BioConsent set there.
        /// </summary>
        private Task<LRResult> PopulateAsync(PersonDetails p, string proc, Action<IDataRecord> details)
        {
            return Task.Run(() =>
            {
                LRResult Result = Exec(proc, details, ("@PersonId", p.Id));
                Result.AddResult(Exec("UM_AccessDetails", r =>
                {
                    p.BioConsent = GetFlag(r, "BioConsent");
                    p.Pin = GetString(r, "Pin");
                    p.Card1 = GetString(r, "Card1");
                    p.Card2 = GetString(r, "Card2");
                    p.Username = GetString(r, "Username");
                    p.Active = GetString(r, "Active");
                    p.Status = GetNullableString(r, "Status");
                    p.AccessMethod = GetString(r, "AccessMethod");
                    p.PinLength = GetInt(r, "PinLength");
                    p.CardLength = GetInt(r, "CardLength");
                    p.DefaultAccessMethod = GetNullableString(r, "DefaultAccessMethod");
                    // Photo is read directly, so DBNull gives null rather than the empty array
                    // GetBytes would return.
                    p.Photo = r["Photo"] as byte[];
                }, ("@PersonType", p.PersonType), ("@PersonId", p.Id)));
                LRResult<List<CustomField>> fields = Query("UM_UDFDetails", r => new CustomField { Label = GetString(r, "UDFLabel"), Value = GetString(r, "UDFValue") },
                    ("@PersonType", p.PersonType), ("@PersonId", p.Id));
                Result.AddResult(fields);
                // Custom fields are replaced only when their query succeeds.
                if (fields.ReturnValue != null)
                {
                    p.CustomFields = fields.ReturnValue;
                }
                Result.AddResult(LoadBiometrics(p));
                Result.AddResult(LoadIdentDetails(p));
                return Result;
            });
        }

        public Task<LRResult> PopulateAsync(StudentDetails s)
        {
            return PopulateAsync(s, "UM_StudentDetails", r =>
            {
                s.LastName = GetString(r, "LastName");
                s.FirstName = GetString(r, "FirstName");
                // Year and registration group stay null when unset, unlike the string fields,
                // which read as empty.
                s.Year = GetNullableInt(r, "Year");
                s.RegGroupId = GetNullableInt(r, "RegGroup");
                s.Gender = GetString(r, "Gender");
                s.EnrolmentStatus = GetString(r, "EnrolmentStatus");
                s.MISId = GetString(r, "MISId");
                s.Source = GetString(r, "Source");
                s.UPN = GetString(r, "UPN");
                s.AdmissionNo = GetString(r, "AdmissionNo");
                s.DateOfBirth = GetNullableDate(r, "DateOfBirth");
                s.Age = GetString(r, "Age");
                s.FSM = GetString(r, "FSM");
                s.FSB = GetString(r, "FSB");
            });
        }

        public Task<LRResult> PopulateAsync(StaffDetails s)
        {
            return PopulateAsync(s, "UM_StaffDetails", r =>
            {
                s.LastName = GetString(r, "LastName");
                s.FirstName = GetString(r, "FirstName");
                s.Title = GetString(r, "Title");
                s.Initials = GetString(r, "Initials");
                s.MISId = GetString(r, "MISStaffId");
                s.Source = GetString(r, "Source");
                s.StaffCode = GetString(r, "StaffCode");
                s.MISId2 = GetString(r, "MISStaffId2");
                s.EmailAddress = GetString(r, "EmailAddress");
                // The staff type comes from the TeachingStaff column and is written back through
                // @TeachingStaff.
                s.StaffType = GetString(r, "TeachingStaff");
                s.DefaultGroupId = GetNullableInt(r, "DefaultGroup");
                s.OnlinePaymentId = GetString(r, "OnlinePaymentId");
                s.UserModulePermission = GetInt(r, "UserModuleLevel");
                s.MealModulePermission = GetString(r, "MealModuleLevel");
                s.StaffModulePermission = GetInt(r, "StaffModuleLevel");
                s.TaskSchedulerPermission = GetString(r, "TaskSchedulerLevel");
            });
        }

        public Task<LRResult> PopulateAsync(VisitorDetails v)
        {
            return PopulateAsync(v, "UM_VisitorDetails", r =>
            {
                // A null date is shown as today with its Set flag false; SavePersonAsync turns an
                // unset flag back into null, so the placeholder date is never saved.
                DateTime? validFrom = GetNullableDate(r, "ValidFrom");
                DateTime? validTo = GetNullableDate(r, "ValidTo");
                v.LastName = GetString(r, "LastName");
                v.FirstName = GetString(r, "FirstName");
                v.Title = GetString(r, "Title");
                v.ValidFromSet = validFrom.HasValue;
                v.ValidFrom = validFrom ?? DateTime.Today;
                v.ValidToSet = validTo.HasValue;
                v.ValidTo = validTo ?? DateTime.Today;
                v.VisitorTypeId = GetInt(r, "VisitorType");
                v.Gender = GetString(r, "Gender");
                v.DBSChecked = GetString(r, "DBSChecked");
                v.Organisation = GetString(r, "Organisation");
            });
        }

        /// <summary>
        /// Fills d from the row matching its TypeId; with no row d is left unchanged and the call
        /// still succeeds.
        /// </summary>
        public Task<LRResult> PopulateAsync(VisitorTypeDetails d)
        {
            return Task.Run(() => Exec("UM_VisitorTypeDetails", r =>
            {
                d.TypeId = GetInt(r, "VisitorTypeId");
                d.Description = GetString(r, "TypeDescription");
            }, ("@VisitorTypeId", d.TypeId)));
        }

        /// <summary>
        /// Saves the type and takes the id from the returned row, which gives a new type its id. On
        /// success the VisitorTypes lookup is reloaded so lists pick up the change.
        /// </summary>
        public Task<LRResult> SaveAsync(VisitorTypeDetails d)
        {
            return Task.Run(() =>
            {
                // The current TypeId is sent, and the id in the returned row overwrites it.
                LRResult Result = Exec("UM_SaveVisitorTypeDetails", r => d.TypeId = GetInt(r, "VisitorTypeId"), ("@VisitorTypeId", d.TypeId), ("@TypeDescription", d.Description));
                if (Result.Success)
                {
                    Result.AddResult(LoadEntities(true, EntityBase.VisitorTypes));
                }
                return Result;
            });
        }

        // Runs one of the UM_Validate commands: a non-empty ValidationResult is the error
        private LRResult Validate(string validation, params (string, object?)[] values)
        {
            // SetError is called inside the row callback, so each row with a non-empty message
            // adds a line; a failure to run the command is appended after those.
            LRResult Result = new LRResult();
            Result.AddResult(Exec(validation, r =>
            {
                string message = GetString(r, "ValidationResult");
                if (message.Length > 0) Result.SetError(message);
            }, values));
            return Result;
        }

        // Validates pin, cards, username and MIS id, then saves; a new person gets the returned id (on the details and their preview)
        private Task<LRResult> SavePersonAsync(PersonDetails p, string misId, string proc, string idColumn, params (string, object?)[] values)
        {
            // All four checks run even when one fails, so every problem is reported at once, and
            // the save runs only when all pass. The save result then replaces the validation
            // result.
            return Task.Run(() =>
            {
                LRResult Result = new LRResult();
                Result.AddResult(Validate("UM_ValidatePin", ("@PersonType", p.PersonType), ("@PersonId", p.Id), ("@Pin", p.Pin)));
                Result.AddResult(Validate("UM_ValidateCards", ("@PersonType", p.PersonType), ("@PersonId", p.Id), ("@CardSerialNb1", p.Card1), ("@CardSerialNb2", p.Card2)));
                Result.AddResult(Validate("UM_ValidateUsername", ("@PersonType", p.PersonType), ("@PersonId", p.Id), ("@Username", p.Username)));
                Result.AddResult(Validate("UM_ValidateMISId", ("@PersonType", p.PersonType), ("@PersonId", p.Id), ("@MISId", misId)));
                if (Result.Success)
                {
                    // Type-specific parameters come first, then the shared ones. The id goes under
                    // the type's own column name, e.g. @StudentId for students.
                    List<(string, object?)> details = new List<(string, object?)>(values);
                    details.Add(("@" + idColumn, p.Id));
                    details.Add(("@FirstName", p.FirstName));
                    details.Add(("@LastName", p.LastName));
                    details.Add(("@IsActive", p.Active));
                    details.Add(("@IPin", p.Pin));
                    details.Add(("@CardSerialNb", p.Card1));
                    // An empty access method is sent as null rather than an empty string.
                    details.Add(("@AccessMethod", p.AccessMethod.Length > 0 ? p.AccessMethod : null));
                    // Saves are attributed to the logged-in username.
                    details.Add(("@ActionUsername", Username));
                    Result = Exec(proc, r =>
                    {
                        // The id from the returned row is written to both the details and the
                        // preview, so a newly created person takes the id the database assigned.
                        p.Id = GetInt(r, idColumn);
                        p.Preview.Id = p.Id;
                    }, details.ToArray());
                }
                return Result;
            });
        }

        public Task<LRResult> SavePersonAsync(StudentDetails s)
        {
            return SavePersonAsync(s, s.MISId, "UM_SaveStudentDetails", "StudentId",
                ("@Year", s.Year), ("@GroupId", s.RegGroupId), ("@Gender", s.Gender), ("@MISId", s.MISId), ("@FSM", s.FSM), ("@FSB", s.FSB), ("@Username", s.Username));
        }

        public Task<LRResult> SavePersonAsync(StaffDetails s)
        {
            return SavePersonAsync(s, s.MISId, "UM_SaveStaffDetails", "StaffId",
                ("@Title", s.Title), ("@Initials", s.Initials), ("@TeachingStaff", s.StaffType), ("@MISId", s.MISId), ("@UserName", s.Username),
                ("@UMAccess", s.UserModulePermission), ("@StaffAccess", s.StaffModulePermission), ("@MealsAccess", s.MealModulePermission),
                ("@TaskAccess", s.TaskSchedulerPermission), ("@DefaultGroupId", s.DefaultGroupId));
        }

        public Task<LRResult> SavePersonAsync(VisitorDetails v)
        {
            // Unset dates are sent as null, so the today placeholder set on load is never stored.
            DateTime? validFrom = v.ValidFromSet ? v.ValidFrom : null;
            DateTime? validTo = v.ValidToSet ? v.ValidTo : null;
            // Visitors have no MIS id, so the MIS id check gets an empty string.
            return SavePersonAsync(v, "", "UM_SaveVisitorDetails", "VisitorId",
                ("@Title", v.Title), ("@ValidFrom", validFrom), ("@ValidTo", validTo),
                ("@VisitorType", v.VisitorTypeId), ("@Gender", v.Gender), ("@DBSChecked", v.DBSChecked), ("@Organisation", v.Organisation));
        }

        /// <summary>
        /// Deletion succeeds unless the command fails or returns a first column named Result
        /// holding text, which becomes the error; rows of any other shape are ignored.
        /// </summary>
        public Task<LRResult> DeletePersonAsync(PersonPreview p)
        {
            return Task.Run(() =>
            {
                LRResult Result = new LRResult();
                Result.AddResult(Exec("UM_DeletePerson", r =>
                {
                    if (r.GetName(0) == "Result" && GetString(r, "Result").Length > 0) Result.SetError(GetString(r, "Result"));
                }, ("@PersonType", p.PersonType), ("@PersonId", p.Id)));
                return Result;
            });
        }

        #endregion

        #region Biometrics and access

        /// <summary>
        /// Collects template rows into a new set built with the current BioConsent and assigns it
        /// only on success, so a failed load keeps the previous templates. A missing enrolment date
        /// becomes DateTime.MinValue.
        /// </summary>
        private LRResult LoadBiometrics(PersonDetails p)
        {
            FPrintTemplates prints = new FPrintTemplates(p.BioConsent);
            LRResult Result = Exec("UM_BiometricDetails", r => prints.Add(new FPrintTemplate(GetString(r, "Type"), GetInt(r, "TypeId"), GetInt(r, "Digit"),
                GetNullableDate(r, "EnrolledOn") ?? DateTime.MinValue, GetInt(r, "Size"), GetBytes(r, "Template"))), ("@PersonType", p.PersonType), ("@PersonId", p.Id));
            if (Result.Success)
            {
                p.FPrints = prints;
            }
            return Result;
        }

        /// <summary>
        /// Sets the three status strings from the last row returned; with no row they keep their
        /// previous values.
        /// </summary>
        private LRResult LoadIdentDetails(PersonDetails p)
        {
            return Exec("UM_IdentDetails", r =>
            {
                p.BioStatus = GetString(r, "BioStatus");
                p.CardStatus = GetString(r, "CardStatus");
                p.PinStatus = GetString(r, "PinStatus");
            }, ("@PersonType", p.PersonType), ("@PersonId", p.Id));
        }

        public Task<LRResult> LoadBiometricsAsync(PersonDetails p)
        {
            return Task.Run(() => LoadBiometrics(p));
        }

        public Task<LRResult> LoadIdentDetailsAsync(PersonDetails p)
        {
            return Task.Run(() => LoadIdentDetails(p));
        }

        /// <summary>
        /// Runs with no row callback, so only a failure to run is reported. p.FPrints is left as it
        /// is until LoadBiometricsAsync runs again.
        /// </summary>
        public Task<LRResult> DeleteBiometricsAsync(PersonDetails p)
        {
            return Task.Run(() => Exec("UM_DeleteBiometrics", null, ("@PersonType", p.PersonType), ("@PersonId", p.Id)));
        }

        /// <summary>
        /// p.BioConsent changes only after the database accepts the change, which is recorded
        /// against the logged-in username.
        /// </summary>
        public Task<LRResult> ChangeBioConsentAsync(PersonDetails p, bool consent)
        {
            return Task.Run(() =>
            {
                LRResult Result = Exec("UM_ChangeBioConsent", null, ("@PersonType", p.PersonType), ("@PersonId", p.Id), ("@BioConsent", ToFlag(consent)), ("@ModifiedBy", Username));
                if (Result.Success)
                {
                    p.BioConsent = consent;
                }
                return Result;
            });
        }

        /// <summary>
        /// ReturnValue is the Result column of the last row; with no row it stays null while the
        /// call still reports success.
        /// </summary>
        public Task<LRResult<string>> NewPinAsync(PersonDetails p)
        {
            return Task.Run(() =>
            {
                LRResult<string> Result = new LRResult<string>();
                Result.AddResult(Exec("UM_NewPin", r => Result.ReturnValue = GetString(r, "Result"), ("@PersonType", p.PersonType)));
                return Result;
            });
        }

        /// <summary>
        /// Missing modification dates read as DateTime.MinValue.
        /// </summary>
        public Task<LRResult<List<BioAuditEntry>>> LoadBioAuditReportAsync(PersonPreview p)
        {
            return Task.Run(() => Query("UM_BiometricAudit", r => new BioAuditEntry
            {
                ModifiedOn = GetNullableDate(r, "ModifiedOn") ?? DateTime.MinValue,
                Action = GetString(r, "Action"),
                ActionedBy = GetString(r, "ActionedBy")
            }, ("@PersonType", p.PersonType), ("@PersonId", p.Id)));
        }

        // By person (card null): that person's cards; by card (person null): everyone who has held it
        public Task<LRResult<List<CardHistoryEntry>>> LoadCardHistoryReportAsync(PersonPreview? person, string? card)
        {
            return Task.Run(() => Query("UM_CardHistory", r =>
            {
                CardHistoryEntry entry = new CardHistoryEntry();
                entry.Card = GetNullableString(r, "CardSerialNb");
                entry.StartDate = GetNullableDate(r, "StartDate");
                entry.EndDate = GetNullableDate(r, "EndDate");
                // Rows with a null PersonType leave Person null, so only the card and dates are
                // filled.
                if (!(r["PersonType"] is DBNull))
                {
                    entry.Person = new PersonPreview(GetInt(r, "PersonId"), GetString(r, "PersonType")) { DisplayName = GetString(r, "DisplayName") };
                }
                return entry;
            }, ("@PersonType", person?.PersonType), ("@PersonId", person?.Id), ("@CardSerialNb", card)));
        }

        #endregion

        #region Enrolment

        /// <summary>
        /// Runs synchronously like the other enrolment methods. It loads every stored template of
        /// the given type, each built with its person's id and type so a match can be traced back
        /// to a person.
        /// </summary>
        public LRResult<List<FPrintTemplate>> LoadBiometricDatabase(string templateType)
        {
            return Query("UM_LoadBiometricDatabase", r => new FPrintTemplate(GetInt(r, "PersonId"), GetString(r, "PersonType"), GetString(r, "Type"), GetInt(r, "Digit"),
                GetNullableDate(r, "EnrolledOn") ?? DateTime.MinValue, GetInt(r, "Size"), GetBytes(r, "Template")), ("@TemplateType", templateType));
        }

        /// <summary>
        /// Reads the matching modes in use; IsEncrypted follows the Y/N column.
        /// </summary>
        public LRResult<List<EnrolmentSetting>> LoadEnrolmentSettings()
        {
            return Query("UM_EnrolmentSettings", r => new EnrolmentSetting
            {
                Code = GetString(r, "MatchingMode"),
                Id = GetInt(r, "MatchingModeId"),
                IsEncrypted = GetFlag(r, "IsEncrypted")
            });
        }

        /// <summary>
        /// Null integer settings read as 0, and IsDefault is true only for "Y".
        /// </summary>
        public LRResult<List<EnrolmentSecurityLevel>> LoadEnrolmentSecurityLevels()
        {
            return Query("UM_EnrolmentSecurityLevels", r => new EnrolmentSecurityLevel
            {
                IsDefault = GetFlag(r, "IsDefault"),
                ImageQuality = GetInt(r, "ImageQuality"),
                EnrolSecLevel = GetInt(r, "EnrolSecLevel"),
                VerifySecLevel = GetInt(r, "VerifySecLevel"),
                NTThreshold = GetInt(r, "NTThreshold"),
                IVSimilarity = GetInt(r, "IVSimilarity"),
                CaptureTimeout = GetInt(r, "CaptureTimeout")
            });
        }

        /// <summary>
        /// Licences for this hardware id come back as entities, with the matching mode in Id, the
        /// licence key in Name and sort order 0.
        /// </summary>
        public LRResult<List<EntityBase>> LoadEnrolmentLicences(string hwid)
        {
            return Query("UM_EnrolmentLicenceDetails", r => new EntityBase(GetString(r, "MatchingMode"), GetString(r, "LicenceKey"), 0), ("@HWID", hwid));
        }

        /// <summary>
        /// Writes a verification record; no rows are read, so only a failure to run is reported.
        /// </summary>
        public LRResult SaveVerifyDetails(int personId, string personType, string code, int verifySecLevel, int imageQuality, int score)
        {
            return Exec("UM_SaveVerifyDetails", null, ("@PersonId", personId), ("@PersonType", personType), ("@TemplateType", code),
                ("@VerifyLevel", verifySecLevel), ("@ImageQuality", imageQuality), ("@Score", score));
        }

        public LRResult SaveEnrolDetails(FPrintTemplate t, int enrolSecLevel, int imageQuality, bool lastTemplate)
        {
            return Exec("UM_SaveEnrolDetails", null, ("@PersonId", t.PersonId), ("@PersonType", t.PersonType), ("@TemplateType", t.TypeCode),
                ("@EnrolLevel", enrolSecLevel), ("@ImageQuality", imageQuality), ("@EnrolledDigit", t.Digit), ("@EnrolmentDate", t.EnrolledOn),
                ("@FPrintSize", t.Size), ("@FPrint", t.Template), ("@CheckForReload", ToFlag(lastTemplate)));
        }

        #endregion
    }
}

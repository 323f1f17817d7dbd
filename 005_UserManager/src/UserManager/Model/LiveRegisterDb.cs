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
        public static LiveRegisterDb Server { get; } = new LiveRegisterDb();

        private static readonly string[] StaticTypes = { EntityBase.Active, EntityBase.OnRoll, EntityBase.Boolean, EntityBase.Genders, EntityBase.AccessMethods,
            EntityBase.Years, EntityBase.EnrolmentModes, EntityBase.StudentSecurityLevels, EntityBase.StaffSecurityLevels, EntityBase.EnrolledDigits, EntityBase.ModuleInfo,
            EntityBase.DBSchemaInfo, EntityBase.UserModulePermissions, EntityBase.StaffModulePermissions, EntityBase.MealsModulePermissions,
            EntityBase.GenericModulePermissions, EntityBase.StaffTypes };
        private static readonly string[] DynamicTypes = { EntityBase.RegistrationGroups, EntityBase.DefaultGroups, EntityBase.VisitorTypes };

        private static readonly string SettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
            "LiveRegister", "UserManager", "connections.json");

        private string _connectionString = "";

        public string AppVersion { get; } = typeof(LiveRegisterDb).Assembly.GetName().Version?.ToString(3) ?? "";
        public string SiteName { get; private set; } = "";
        public string Username { get; private set; } = "";
        public User LoggedInUser { get; private set; } = new User();
        public Dictionary<string, LREntityList<EntityBase>> StaticCache { get; private set; } = new Dictionary<string, LREntityList<EntityBase>>();
        public Dictionary<string, LREntityList<EntityBase>> DynamicCache { get; private set; } = new Dictionary<string, LREntityList<EntityBase>>();
        public LREntityList<PersonTypeEntity> PersonTypes { get; private set; } = new LREntityList<PersonTypeEntity>();
        public List<PersonPreview> FilteredPeople { get; private set; } = new List<PersonPreview>();

        public bool CashlessEnabled => Flag(EntityBase.ModuleInfo, "CashlessCatering");
        public bool PFAEnabled => Flag(EntityBase.ModuleInfo, "PFA_Enabled");
        public bool StaffEnabled => Flag(EntityBase.ModuleInfo, "STAFF_Registration");
        public bool MealsEnabled => Flag(EntityBase.ModuleInfo, "LunchEntitlements");
        public bool FSBSchemaExists => Flag(EntityBase.DBSchemaInfo, "FreeBreakfast");
        public bool CardHistorySchemaExists => Flag(EntityBase.DBSchemaInfo, "HIST_CardSerialNb");
        public bool BioAuditSchemaExists => Flag(EntityBase.DBSchemaInfo, "AUDIT_BiometricTemplates");

        private bool Flag(string type, string name) => StaticCache.TryGetValue(type, out var list) && list.Any(e => e.Name == name && e.Id == "Y");

        #region Reading helpers

        // Runs the named command on a new connection: row is called for each row of the first result set (null = no result set)
        private static LRResult Exec(string connectionString, string proc, Action<IDataRecord>? row, params (string, object?)[] values)
        {
            var result = new LRResult();
            try
            {
                using var connection = new SqlConnection(connectionString);
                connection.Open();
                using var command = PseudoProcedures.GetCommand(proc, connection, values);
                if (row == null)
                    command.ExecuteNonQuery();
                else
                {
                    using var reader = command.ExecuteReader();
                    while (reader.Read())
                        row(reader);
                }
            }
            catch (Exception e)
            {
                result.SetError(e.Message);
            }
            return result;
        }

        private LRResult Exec(string proc, Action<IDataRecord>? row, params (string, object?)[] values) => Exec(_connectionString, proc, row, values);

        private LRResult<List<T>> Query<T>(string proc, Func<IDataRecord, T> map, params (string, object?)[] values)
        {
            var list = new List<T>();
            var result = new LRResult<List<T>>();
            result.AddResult(Exec(proc, r => list.Add(map(r)), values));
            if (result.Success)
                result.ReturnValue = list;
            return result;
        }

        private static string S(IDataRecord r, string c) => r[c] is DBNull ? "" : Convert.ToString(r[c]) ?? "";
        private static string? NS(IDataRecord r, string c) => r[c] is DBNull ? null : Convert.ToString(r[c]);
        private static int I(IDataRecord r, string c) => r[c] is DBNull ? 0 : Convert.ToInt32(r[c]);
        private static int? NI(IDataRecord r, string c) => r[c] is DBNull ? null : Convert.ToInt32(r[c]);
        private static DateTime? ND(IDataRecord r, string c) => r[c] is DBNull ? null : Convert.ToDateTime(r[c]);
        private static byte[] B(IDataRecord r, string c) => r[c] as byte[] ?? Array.Empty<byte>();
        private static bool Y(IDataRecord r, string c) => S(r, c) == "Y";
        private static string YN(bool b) => b ? "Y" : "N";
        private static EntityBase Entity(IDataRecord r) => new EntityBase(S(r, "EntityId"), S(r, "EntityName"), I(r, "SortOrder"));
        private static (string, object?)[] Key(PersonDetails p) => new (string, object?)[] { ("@PersonType", p.PersonType), ("@PersonId", p.Id) };
        private static (string, object?)[] Key(PersonPreview p) => new (string, object?)[] { ("@PersonType", p.PersonType), ("@PersonId", p.Id) };

        private static PersonPreview Preview(PersonPreview p, IDataRecord r)
        {
            p.LastName = S(r, "LastName"); p.FirstName = S(r, "FirstName"); p.Active = S(r, "Active"); p.Title = S(r, "Title");
            p.Username = S(r, "Username"); p.Year = S(r, "NCYear"); p.Group = S(r, "GroupName"); p.VisitorType = S(r, "VisitorType");
            p.Source = S(r, "Source"); p.MISId = S(r, "MISId"); p.PhotoStatus = S(r, "PhotoStatus"); p.BioStatus = S(r, "BioStatus");
            p.CardStatus = S(r, "CardStatus"); p.PinStatus = S(r, "PinStatus");
            // As UM_PersonDisplayName: students show their status or reg group, staff and visitors any inactive status
            string status = p.Active is "Future" or "Left" or "Inactive" || (p.PersonType == "T" && p.Active == "Cashless") ? p.Active : p.PersonType == "S" ? p.Group : "";
            p.DisplayName = (p.Title.Length > 0 ? p.Title + " " : "") + p.FirstName + " " + p.LastName + (status.Length > 0 ? " (" + status + ")" : "");
            return p;
        }

        #endregion

        #region Connections

        private static string ConnectionString(ConnectionDetails c)
        {
            var builder = new SqlConnectionStringBuilder { DataSource = c.Server, InitialCatalog = c.Database, Encrypt = false, ConnectTimeout = 15 };
            if (c.User.Length > 0)
            {
                builder.UserID = c.User;
                builder.Password = c.Password;
            }
            else
                builder.IntegratedSecurity = true;
            return builder.ConnectionString;
        }

        private record SavedConnection(string Server, string Database, string User, string Password, string SiteName, bool IsDefault);

        public List<ConnectionDetails> AvailableConnections
        {
            get
            {
                var connections = new List<ConnectionDetails>();
                try
                {
                    if (File.Exists(SettingsFile))
                        foreach (var s in JsonSerializer.Deserialize<List<SavedConnection>>(File.ReadAllText(SettingsFile)) ?? new List<SavedConnection>())
                        {
                            string password = "";
                            if (s.Password.Length > 0 && !LiveRegister.CryptEncoding.Decrypt(s.Password, "password", ref password))
                                password = "";
                            connections.Add(new ConnectionDetails { Server = s.Server, Database = s.Database, User = s.User, Password = password, SiteName = s.SiteName, IsDefault = s.IsDefault });
                        }
                }
                catch (Exception)
                {
                    // an unreadable settings file gives no saved connections
                }
                return connections;
            }
        }

        public LRResult SaveConnections(List<ConnectionDetails> connections, int defaultIndex)
        {
            var result = new LRResult();
            try
            {
                var saved = new List<SavedConnection>();
                for (int i = 0; i < connections.Count; i++)
                {
                    var c = connections[i];
                    string password = "";
                    if (c.Password.Length > 0 && !LiveRegister.CryptEncoding.Encrypt(c.Password, "password", ref password))
                    {
                        result.SetError(password);
                        return result;
                    }
                    c.IsDefault = i == defaultIndex;
                    saved.Add(new SavedConnection(c.Server, c.Database, c.User, password, c.SiteName, c.IsDefault));
                }
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile)!);
                File.WriteAllText(SettingsFile, JsonSerializer.Serialize(saved));
            }
            catch (Exception e)
            {
                result.SetError(e.Message);
            }
            return result;
        }

        public Task<LRResult> TestConnectionAsync(ConnectionDetails c) => Task.Run(() =>
            Exec(ConnectionString(c), "UM_TestConnection", r => c.SiteName = S(r, "SiteName")));

        public Task<LRResult> LoginAsync(ConnectionDetails c) => Task.Run(() =>
        {
            string connectionString = ConnectionString(c), siteName = "";
            string username = c.User.Length > 0 ? c.User : Environment.UserDomainName + "\\" + Environment.UserName;
            var user = new User();
            var result = Exec(connectionString, "UM_TestConnection", r => siteName = S(r, "SiteName"));
            if (result.Success)
                result = Exec(connectionString, "UM_UserSecurity", r => user = new User
                {
                    StaffId = I(r, "StaffId"), UserModulePermission = I(r, "UserSecurity"), StaffModulePermission = I(r, "StaffUserSecurity"), DisplayName = S(r, "DisplayName")
                }, ("@Username", username));
            if (result.Success)
            {
                _connectionString = connectionString;
                SiteName = siteName;
                Username = username;
                LoggedInUser = user;
            }
            return result;
        });

        #endregion

        #region Lookups and searches

        private LRResult LoadEntities(bool dynamic, params string[] types)
        {
            var result = new LRResult();
            var cache = new Dictionary<string, LREntityList<EntityBase>>(dynamic ? DynamicCache : StaticCache);
            foreach (string type in types)
            {
                var list = new LREntityList<EntityBase>();
                result.AddResult(Exec("UM_BaseEntities", r => list.Add(Entity(r)), ("@EntityType", type)));
                cache[type] = list;
            }
            if (result.Success)
            {
                if (dynamic) DynamicCache = cache;
                else StaticCache = cache;
            }
            return result;
        }

        public Task<LRResult> LoadDatabaseAsync() => Task.Run(() =>
        {
            var personTypes = new LREntityList<PersonTypeEntity>();
            var result = Exec("UM_PersonTypes", r => personTypes.Add(new PersonTypeEntity(S(r, "EntityId"), S(r, "EntityName"), S(r, "EntitiesName"), I(r, "MinSecurityLevel"), I(r, "SortOrder"))));
            if (result.Success)
                PersonTypes = personTypes;
            result.AddResult(LoadEntities(false, StaticTypes));
            result.AddResult(LoadEntities(true, DynamicTypes));
            return result;
        });

        public Task<LRResult> ReloadDatabaseAsync() => Task.Run(() => LoadEntities(true, DynamicTypes));

        private LRResult LoadLinked(EntityBase owner, string proc, params (string, object?)[] values)
        {
            var result = Query(proc, Entity, values);
            if (result.ReturnValue != null)
            {
                owner.LinkedEntities.Clear();
                owner.LinkedEntities.AddRange(result.ReturnValue);
            }
            return result;
        }

        public Task<LRResult> LoadFilterEntityTypesAsync(PersonTypeEntity personType) => Task.Run(() =>
            LoadLinked(personType, "UM_FilterEntityTypes", ("@PersonType", personType.Id)));

        public Task<LRResult> LoadFilterEntitiesAsync(PersonTypeEntity personType, EntityBase entityType) => Task.Run(() =>
            LoadLinked(entityType, "UM_FilterEntities", ("@PersonType", personType.Id), ("@EntityTypeId", entityType.Id)));

        public LRResult PerformSearch(PersonTypeEntity personType, EntityBase entityType, EntityBase entity, string activeId)
        {
            var result = Query("UM_FilterSearch", r => Preview(new PersonPreview(I(r, "PersonId"), S(r, "PersonType")), r),
                ("@PersonType", personType.Id), ("@EntityTypeId", entityType.Id), ("@EntityId", entity.Id), ("@ActiveOnly", activeId));
            if (result.ReturnValue != null)
                FilteredPeople = result.ReturnValue;
            return result;
        }

        public LRResult ReloadPreview(PersonPreview preview)
        {
            bool found = false;
            var result = Exec("UM_FilterSearch", r => { Preview(preview, r); found = true; },
                ("@PersonType", preview.PersonType), ("@EntityTypeId", "ID"), ("@EntityId", preview.Id.ToString()), ("@ActiveOnly", "N"));
            if (result.Success && !found)
                result.SetError("Unknown person [" + preview.PersonType + preview.Id + "]");
            return result;
        }

        public Task<LRResult<List<PersonPreview>>> FindIdsAsync(string personType, string idType, string id) => Task.Run(() =>
            Query("UM_FindId", r => new PersonPreview(I(r, "PersonId"), S(r, "PersonType")) { DisplayName = S(r, "DisplayName") },
                ("@PersonType", personType), ("@FindIdType", idType), ("@FindId", id)));

        #endregion

        #region People

        private Task<LRResult> PopulateAsync(PersonDetails p, string proc, Action<IDataRecord> details) => Task.Run(() =>
        {
            var result = Exec(proc, details, ("@PersonId", p.Id));
            result.AddResult(Exec("UM_AccessDetails", r =>
            {
                p.BioConsent = Y(r, "BioConsent"); p.Pin = S(r, "Pin"); p.Card1 = S(r, "Card1"); p.Card2 = S(r, "Card2");
                p.Username = S(r, "Username"); p.Active = S(r, "Active"); p.Status = NS(r, "Status"); p.AccessMethod = S(r, "AccessMethod");
                p.PinLength = I(r, "PinLength"); p.CardLength = I(r, "CardLength"); p.DefaultAccessMethod = NS(r, "DefaultAccessMethod");
                p.Photo = r["Photo"] as byte[];
            }, Key(p)));
            var fields = Query("UM_UDFDetails", r => new CustomField { Label = S(r, "UDFLabel"), Value = S(r, "UDFValue") }, Key(p));
            result.AddResult(fields);
            if (fields.ReturnValue != null)
                p.CustomFields = fields.ReturnValue;
            result.AddResult(LoadBiometrics(p));
            result.AddResult(LoadIdentDetails(p));
            return result;
        });

        public Task<LRResult> PopulateAsync(StudentDetails s) => PopulateAsync(s, "UM_StudentDetails", r =>
        {
            s.LastName = S(r, "LastName"); s.FirstName = S(r, "FirstName"); s.Year = NI(r, "Year"); s.RegGroupId = NI(r, "RegGroup");
            s.Gender = S(r, "Gender"); s.EnrolmentStatus = S(r, "EnrolmentStatus"); s.MISId = S(r, "MISId"); s.Source = S(r, "Source");
            s.UPN = S(r, "UPN"); s.AdmissionNo = S(r, "AdmissionNo"); s.DateOfBirth = ND(r, "DateOfBirth"); s.Age = S(r, "Age");
            s.FSM = S(r, "FSM"); s.FSB = S(r, "FSB");
        });

        public Task<LRResult> PopulateAsync(StaffDetails s) => PopulateAsync(s, "UM_StaffDetails", r =>
        {
            s.LastName = S(r, "LastName"); s.FirstName = S(r, "FirstName"); s.Title = S(r, "Title"); s.Initials = S(r, "Initials");
            s.MISId = S(r, "MISStaffId"); s.Source = S(r, "Source"); s.StaffCode = S(r, "StaffCode"); s.MISId2 = S(r, "MISStaffId2");
            s.EmailAddress = S(r, "EmailAddress"); s.StaffType = S(r, "TeachingStaff"); s.DefaultGroupId = NI(r, "DefaultGroup");
            s.OnlinePaymentId = S(r, "OnlinePaymentId"); s.UserModulePermission = I(r, "UserModuleLevel"); s.MealModulePermission = S(r, "MealModuleLevel");
            s.StaffModulePermission = I(r, "StaffModuleLevel"); s.TaskSchedulerPermission = S(r, "TaskSchedulerLevel");
        });

        public Task<LRResult> PopulateAsync(VisitorDetails v) => PopulateAsync(v, "UM_VisitorDetails", r =>
        {
            v.LastName = S(r, "LastName"); v.FirstName = S(r, "FirstName"); v.Title = S(r, "Title");
            DateTime? from = ND(r, "ValidFrom"), to = ND(r, "ValidTo");
            v.ValidFromSet = from.HasValue; v.ValidFrom = from ?? DateTime.Today;
            v.ValidToSet = to.HasValue; v.ValidTo = to ?? DateTime.Today;
            v.VisitorTypeId = I(r, "VisitorType"); v.Gender = S(r, "Gender"); v.DBSChecked = S(r, "DBSChecked"); v.Organisation = S(r, "Organisation");
        });

        public Task<LRResult> PopulateAsync(VisitorTypeDetails d) => Task.Run(() =>
            Exec("UM_VisitorTypeDetails", r => { d.TypeId = I(r, "VisitorTypeId"); d.Description = S(r, "TypeDescription"); }, ("@VisitorTypeId", d.TypeId)));

        public Task<LRResult> SaveAsync(VisitorTypeDetails d) => Task.Run(() =>
        {
            var result = Exec("UM_SaveVisitorTypeDetails", r => d.TypeId = I(r, "VisitorTypeId"), ("@VisitorTypeId", d.TypeId), ("@TypeDescription", d.Description));
            if (result.Success)
                result.AddResult(LoadEntities(true, EntityBase.VisitorTypes));
            return result;
        });

        // Validates pin, cards, username and MIS id, then saves; a new person gets the returned id (on the details and their preview)
        private Task<LRResult> SavePersonAsync(PersonDetails p, string misId, string proc, string idColumn, params (string, object?)[] values) => Task.Run(() =>
        {
            var result = new LRResult();
            void Validate(string validation, params (string, object?)[] args) =>
                result.AddResult(Exec(validation, r => { string msg = S(r, "ValidationResult"); if (msg.Length > 0) result.SetError(msg); }, Key(p).Concat(args).ToArray()));
            Validate("UM_ValidatePin", ("@Pin", p.Pin));
            Validate("UM_ValidateCards", ("@CardSerialNb1", p.Card1), ("@CardSerialNb2", p.Card2));
            Validate("UM_ValidateUsername", ("@Username", p.Username));
            Validate("UM_ValidateMISId", ("@MISId", misId));
            if (result.Success)
            {
                result = Exec(proc, r => p.Id = p.Preview.Id = I(r, idColumn), values.Concat(new (string, object?)[] {
                    ("@" + idColumn, p.Id), ("@FirstName", p.FirstName), ("@LastName", p.LastName), ("@IsActive", p.Active), ("@IPin", p.Pin),
                    ("@CardSerialNb", p.Card1), ("@AccessMethod", p.AccessMethod.Length > 0 ? p.AccessMethod : null), ("@ActionUsername", Username) }).ToArray());
            }
            return result;
        });

        public Task<LRResult> SavePersonAsync(StudentDetails s) => SavePersonAsync(s, s.MISId, "UM_SaveStudentDetails", "StudentId",
            ("@Year", s.Year), ("@GroupId", s.RegGroupId), ("@Gender", s.Gender), ("@MISId", s.MISId), ("@FSM", s.FSM), ("@FSB", s.FSB), ("@Username", s.Username));

        public Task<LRResult> SavePersonAsync(StaffDetails s) => SavePersonAsync(s, s.MISId, "UM_SaveStaffDetails", "StaffId",
            ("@Title", s.Title), ("@Initials", s.Initials), ("@TeachingStaff", s.StaffType), ("@MISId", s.MISId), ("@UserName", s.Username),
            ("@UMAccess", s.UserModulePermission), ("@StaffAccess", s.StaffModulePermission), ("@MealsAccess", s.MealModulePermission),
            ("@TaskAccess", s.TaskSchedulerPermission), ("@DefaultGroupId", s.DefaultGroupId));

        public Task<LRResult> SavePersonAsync(VisitorDetails v) => SavePersonAsync(v, "", "UM_SaveVisitorDetails", "VisitorId",
            ("@Title", v.Title), ("@ValidFrom", v.ValidFromSet ? v.ValidFrom : (DateTime?)null), ("@ValidTo", v.ValidToSet ? v.ValidTo : (DateTime?)null),
            ("@VisitorType", v.VisitorTypeId), ("@Gender", v.Gender), ("@DBSChecked", v.DBSChecked), ("@Organisation", v.Organisation));

        public Task<LRResult> DeletePersonAsync(PersonPreview p) => Task.Run(() =>
        {
            var result = new LRResult();
            result.AddResult(Exec("UM_DeletePerson", r => { if (r.GetName(0) == "Result" && S(r, "Result").Length > 0) result.SetError(S(r, "Result")); }, Key(p)));
            return result;
        });

        #endregion

        #region Biometrics and access

        private LRResult LoadBiometrics(PersonDetails p)
        {
            var prints = new FPrintTemplates(p.BioConsent);
            var result = Exec("UM_BiometricDetails", r => prints.Add(new FPrintTemplate(S(r, "Type"), I(r, "TypeId"), I(r, "Digit"), ND(r, "EnrolledOn") ?? DateTime.MinValue, I(r, "Size"), B(r, "Template"))), Key(p));
            if (result.Success)
                p.FPrints = prints;
            return result;
        }

        private LRResult LoadIdentDetails(PersonDetails p) =>
            Exec("UM_IdentDetails", r => { p.BioStatus = S(r, "BioStatus"); p.CardStatus = S(r, "CardStatus"); p.PinStatus = S(r, "PinStatus"); }, Key(p));

        public Task<LRResult> LoadBiometricsAsync(PersonDetails p) => Task.Run(() => LoadBiometrics(p));

        public Task<LRResult> LoadIdentDetailsAsync(PersonDetails p) => Task.Run(() => LoadIdentDetails(p));

        public Task<LRResult> DeleteBiometricsAsync(PersonDetails p) => Task.Run(() => Exec("UM_DeleteBiometrics", null, Key(p)));

        public Task<LRResult> ChangeBioConsentAsync(PersonDetails p, bool consent) => Task.Run(() =>
        {
            var result = Exec("UM_ChangeBioConsent", null, Key(p).Append(("@BioConsent", YN(consent))).Append(("@ModifiedBy", Username)).ToArray());
            if (result.Success)
                p.BioConsent = consent;
            return result;
        });

        public Task<LRResult<string>> NewPinAsync(PersonDetails p) => Task.Run(() =>
        {
            var result = new LRResult<string>();
            result.AddResult(Exec("UM_NewPin", r => result.ReturnValue = S(r, "Result"), ("@PersonType", p.PersonType)));
            return result;
        });

        public Task<LRResult<List<BioAuditEntry>>> LoadBioAuditReportAsync(PersonPreview p) => Task.Run(() =>
            Query("UM_BiometricAudit", r => new BioAuditEntry { ModifiedOn = ND(r, "ModifiedOn") ?? DateTime.MinValue, Action = S(r, "Action"), ActionedBy = S(r, "ActionedBy") }, Key(p)));

        // By person (card null): that person's cards; by card (person null): everyone who has held it
        public Task<LRResult<List<CardHistoryEntry>>> LoadCardHistoryReportAsync(PersonPreview? person, string? card) => Task.Run(() =>
            Query("UM_CardHistory", r => new CardHistoryEntry
            {
                Card = NS(r, "CardSerialNb"), StartDate = ND(r, "StartDate"), EndDate = ND(r, "EndDate"),
                Person = r["PersonType"] is DBNull ? null : new PersonPreview(I(r, "PersonId"), S(r, "PersonType")) { DisplayName = S(r, "DisplayName") }
            }, ("@PersonType", person?.PersonType), ("@PersonId", person?.Id), ("@CardSerialNb", card)));

        #endregion

        #region Enrolment

        public LRResult<List<FPrintTemplate>> LoadBiometricDatabase(string templateType) =>
            Query("UM_LoadBiometricDatabase", r => new FPrintTemplate(I(r, "PersonId"), S(r, "PersonType"), S(r, "Type"), I(r, "Digit"),
                ND(r, "EnrolledOn") ?? DateTime.MinValue, I(r, "Size"), B(r, "Template")), ("@TemplateType", templateType));

        public LRResult<List<(string Code, int Id, bool IsEncrypted)>> LoadEnrolmentSettings() =>
            Query("UM_EnrolmentSettings", r => (S(r, "MatchingMode"), I(r, "MatchingModeId"), Y(r, "IsEncrypted")));

        public LRResult<List<(bool IsDefault, int ImageQuality, int EnrolSecLevel, int VerifySecLevel, int NTThreshold, int IVSimilarity, int CaptureTimeout)>> LoadEnrolmentSecurityLevels() =>
            Query("UM_EnrolmentSecurityLevels", r => (Y(r, "IsDefault"), I(r, "ImageQuality"), I(r, "EnrolSecLevel"), I(r, "VerifySecLevel"),
                I(r, "NTThreshold"), I(r, "IVSimilarity"), I(r, "CaptureTimeout")));

        public LRResult<List<EntityBase>> LoadEnrolmentLicences(string hwid) =>
            Query("UM_EnrolmentLicenceDetails", r => new EntityBase(S(r, "MatchingMode"), S(r, "LicenceKey"), 0), ("@HWID", hwid));

        public LRResult SaveVerifyDetails(int personId, string personType, string code, int verifySecLevel, int imageQuality, int score) =>
            Exec("UM_SaveVerifyDetails", null, ("@PersonId", personId), ("@PersonType", personType), ("@TemplateType", code),
                ("@VerifyLevel", verifySecLevel), ("@ImageQuality", imageQuality), ("@Score", score));

        public LRResult SaveEnrolDetails(FPrintTemplate t, int enrolSecLevel, int imageQuality, bool lastTemplate) =>
            Exec("UM_SaveEnrolDetails", null, ("@PersonId", t.PersonId), ("@PersonType", t.PersonType), ("@TemplateType", t.TypeCode),
                ("@EnrolLevel", enrolSecLevel), ("@ImageQuality", imageQuality), ("@EnrolledDigit", t.Digit), ("@EnrolmentDate", t.EnrolledOn),
                ("@FPrintSize", t.Size), ("@FPrint", t.Template), ("@CheckForReload", YN(lastTemplate)));

        #endregion
    }
}

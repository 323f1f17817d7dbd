// Stand-in for SQL Server hosting the LiveRegister database, not a SQL engine and not the vendor's code: in-memory tables
// seeded from seed.json; each LiveRegister command, known by the first line of its T-SQL, is answered from them.
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using E = (object? Id, object? Name, int? So);

namespace LiveRegisterServer;

public class Row : Dictionary<string, object?>
{
    public Row() : base(StringComparer.OrdinalIgnoreCase) { }
}

public record Col(string Name, char T, int Len);

public record ResultSet(Col[] Cols, List<object?[]> Rows);

internal class Store
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly StringComparer CI = StringComparer.OrdinalIgnoreCase;
    static readonly Dictionary<string, (string Tab, string Id)> PT = new() { ["S"] = ("Students", "StudentId"), ["T"] = ("LR_Staff", "StaffId"), ["V"] = ("ACCESS_Visitor", "VisitorId") };
    static readonly string[] Modules = { "CashlessCatering", "LessonRegistration", "LunchEntitlements", "PFA_Enabled", "PhotoCapture", "STAFF_Registration" };
    const string SearchCols = "PersonId i,PersonType c1,LastName n40,FirstName n40,Active n15,Title n15,Username n25,NCYear n15,GroupName n50,VisitorType n50,Source n15,MISId n40,PhotoStatus c1,BioStatus n1,CardStatus n1,PinStatus n1";
    readonly Dictionary<string, List<Row>> tabs = new(CI);
    readonly Dictionary<List<Row>, int> ids = new();
    readonly Dictionary<string, string?> sv = new(CI), schema = new(CI);
    public string Database = "LiveRegister";

    public Store(string json)
    {
        foreach (var p in JsonDocument.Parse(json).RootElement.EnumerateObject())
            if (p.Value.ValueKind == JsonValueKind.Array)
                tabs[p.Name] = p.Value.EnumerateArray().Select(r => { var row = new Row(); foreach (var c in r.EnumerateObject()) row[c.Name] = Val(c.Value); return row; }).ToList();
            else if (p.Value.ValueKind == JsonValueKind.Object)
                foreach (var c in p.Value.EnumerateObject()) (p.Name == "Schema" ? schema : sv)[c.Name] = c.Value.GetString();
            else Database = p.Value.GetString()!;
        // the tables that lose rows start their identity at the seed's highest id
        foreach (var (tab, id) in PT.Values.Append(("LR_Groups", "GroupId"))) ids[T(tab)] = Max(T(tab), id);
    }

    static object? Val(JsonElement e) => e.ValueKind switch
    {
        JsonValueKind.String => e.GetString(),
        JsonValueKind.Number => e.TryGetInt32(out var i) ? i : e.GetDouble(),
        JsonValueKind.True => 1,
        JsonValueKind.False => 0,
        _ => null
    };

    public bool CheckLogin(string user, string pwd)
    {
        lock (tabs) return T("Logins").Any(l => Is(l, "Login", user) && S(l, "Password") == pwd);
    }

    /// <summary>
    /// SQL Server would run any T-SQL batch, but this stub does not run the text. It reads only a
    /// procedure name from a leading comment line such as "-- EXEC [dbo].[Name]" and ignores the
    /// rest of the text. It takes the arguments from p and throws for any batch whose first line is
    /// not shaped that way.
    /// </summary>
    public List<ResultSet> Exec(string sql, Row p, string login)
    {
        var m = Regex.Match(sql, @"^\s*--\s*\w+\s*(?:\[dbo\]\s*\.\s*)?\[(\w+)\]");
        if (!m.Success) throw new InvalidOperationException("The LiveRegister stand-in runs LiveRegister commands only, not: " + sql.Split('\n')[0].Trim());
        // Every command runs under one lock over all the tables, so commands never run side by
        // side. There is no transaction here, so a command that throws midway keeps the rows it
        // had already changed.
        lock (tabs) return Run(m.Groups[1].Value, p, login);
    }

    // ---- helpers over plain rows ----
    List<Row> T(string name) => tabs.TryGetValue(name, out var l) ? l : tabs[name] = new();
    string? Sv(string k) => sv.GetValueOrDefault(k);
    bool Has(string k) => Eq(schema.GetValueOrDefault(k), "Y");
    bool PFA => Eq(Sv("PFA_Enabled"), "Y");
    bool Cashless => Eq(Sv("CashlessCatering"), "Y");
    static object? G(Row? r, string c) => r?.GetValueOrDefault(c);
    static string? S(Row? r, string c) => G(r, c) is { } v ? Convert.ToString(v, Inv) : null;
    static int? I(Row? r, string c) => G(r, c) is { } v ? Convert.ToInt32(v, Inv) : null;
    static DateTime? D(Row? r, string c) => G(r, c) switch { DateTime d => d, string s => DateTime.Parse(s, Inv), _ => null };
    static string Z(Row? r, string c) => S(r, c) ?? "";
    static bool Own(Row r, string pt, int? id) => Is(r, "PersonType", pt) && I(r, "PersonId") == id;
    static readonly object?[][] None = { };
    static string N(Row? r, string c) => (S(r, c) ?? "").TrimEnd();
    static string? NZ(string? s) => string.IsNullOrEmpty(s) ? null : s;
    static bool Eq(string? a, string? b) => a != null && b != null && string.Equals(a.TrimEnd(), b.TrimEnd(), StringComparison.OrdinalIgnoreCase);
    static bool Is(Row? r, string c, string? v, string? dflt = null) => Eq(S(r, c) ?? dflt, v);
    static object?[] R(params object?[] v) => v;
    static List<ResultSet> One(string spec, IEnumerable<object?[]> rows) => new() { Rs(spec, rows) };
    static List<ResultSet> Valid(bool bad, string msg) => One("ValidationResult n200", new[] { R(bad ? msg : "") });
    static Row Add(List<Row> l, Row r) { l.Add(r); return r; }
    static int Max(List<Row> l, string c) => l.Select(r => I(r, c) ?? 0).DefaultIfEmpty(0).Max();
    // an identity: the last id given per table, never handed out again after a delete
    int Next(List<Row> l, string c) => ids[l] = Math.Max(ids.GetValueOrDefault(l), Max(l, c)) + 1;
    static void Copy(Row r, Row p, string map) { foreach (var x in map.Split(',')) { var kv = x.Split('='); r[kv[0]] = p.GetValueOrDefault(kv[^1]); } }
    static string DefKey(string pt) => pt == "S" ? "DefIPinReg" : pt == "T" ? "DefStaffIPinReg" : "DefVisitorIPinReg";

    static ResultSet Rs(string spec, IEnumerable<object?[]> rows) =>
        new(spec.Split(',').Select(c => c.Split(' ')).Select(c => new Col(c[0], c[1][0], c[1].Length > 1 ? int.Parse(c[1][1..]) : 0)).ToArray(), rows.ToList());

    static int Cmp(object? a, object? b) => a == null ? (b == null ? 0 : -1) : b == null ? 1 : a is string || b is string
        ? string.Compare(Convert.ToString(a, Inv), Convert.ToString(b, Inv), StringComparison.OrdinalIgnoreCase) : Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
    static IEnumerable<Row> By(IEnumerable<Row> rows, string c) => rows.OrderBy(r => G(r, c), Comparer<object?>.Create(Cmp));

    // #Entities: SortOrder falls back to an identity that counts every inserted row
    static ResultSet Ents(int seed, IEnumerable<E> items) =>
        Rs("EntityId n50,EntityName n50,SortOrder i", items.Select((x, i) => R(x.Id, x.Name, x.So ?? seed + i)).OrderBy(r => (int)r[2]!));
    static E En(object? id, object? name, int? so = null) => (id, name, so);
    static IEnumerable<E> F(params string[] kv) { for (int i = 0; i < kv.Length; i += 2) yield return (kv[i], kv[i + 1], null); }
    IEnumerable<E> Q(string tab, string id, string nm, string? so, string? ord = null, Func<Row, bool>? w = null) =>
        By(T(tab).Where(w ?? (_ => true)), ord ?? so!).Select(r => (G(r, id), G(r, nm), so == null ? null : I(r, so)));

    Row? Person(string pt, int? id) => id != null && PT.TryGetValue(pt, out var x) ? T(x.Tab).FirstOrDefault(r => I(r, x.Id) == id) : null;
    Row? Group(int? id) => T("LR_Groups").FirstOrDefault(g => id != null && I(g, "GroupId") == id);
    Row? RegGroup(int? sid) => T("LR_GroupMembers").Where(m => I(m, "StudentId") == sid && Is(m, "PersonType", "S", "S"))
        .Select(m => Group(I(m, "GroupId"))).FirstOrDefault(g => Is(g, "GroupType", "R"));

    // dbo.ResolvedVisitors(@Today).ResolvedActive
    static bool Resolved(Row r) => Is(r, "IsActive", "Y") && !(D(r, "ValidFrom") > DateTime.Today) && !(D(r, "ValidTo") < DateTime.Today);
    bool Active(string pt, Row r, bool anyCashless = true) => pt == "V" ? Resolved(r) : Is(r, "IsActive", "Y")
        || pt == "S" && Is(r, "LessonActive", "Y", S(r, "IsActive")) || Is(r, "CashlessActive", "Y") && (anyCashless || Cashless);

    string StuActive(Row r)
    {
        bool a = Is(r, "IsActive", "Y"), n = Is(r, "IsActive", "N"), la = Is(r, "LessonActive", "Y", S(r, "IsActive")), cl = Is(r, "CashlessActive", "Y", "N");
        return a ? "On Roll" : n && la ? "Guest" : n && !la && cl && Cashless ? "Cashless" : n && !la && !cl && Is(r, "PreAdmission", "Y", "N") ? "Future" : "Left";
    }

    string StaffActive(Row r)
    {
        bool n = Is(r, "IsActive", "N", "N"), cl = Is(r, "CashlessActive", "Y", "N");
        return Is(r, "IsActive", "Y", "N") ? "Active" : n && cl && Cashless ? "Cashless" : n && !cl && Is(r, "FutureStaff", "Y", "N") ? "Future" : "Left";
    }

    string DisplayName(string pt, int? id)
    {
        var r = Person(pt, id);
        if (r == null) return "Unknown " + (pt == "S" ? "Student" : pt == "T" ? "Staff" : pt == "V" ? "Visitor" : "Person");
        if (pt == "S")
        {
            var st = StuActive(r);
            var x = (st is "On Roll" or "Guest" or "Cashless" ? null : st) ?? S(RegGroup(id), "GroupName");
            return N(r, "FirstName") + " " + N(r, "LastName") + (x == null ? "" : $" ({x})");
        }
        var s = (N(r, "Title") == "" ? "" : N(r, "Title") + " ") + N(r, "FirstName") + " " + N(r, "LastName");
        if (pt == "T") { var st = StaffActive(r); return s + (st == "Active" ? "" : $" ({st})"); }
        return s + (Resolved(r) ? "" : " (Inactive)");
    }

    string Source(Row r, bool search)
    {
        var s = S(r, "ImportSource") ?? (Has("ImportSources") ? "M" : "X");
        var n = s switch { "B" => search ? "TALSATIX" : "TalsaTix", "C" => "CSV", "X" => search ? "MANUAL" : "Manually Created", _ => "MIS" };
        if (s != "M" || T("MIS_System").Count == 1) return search ? $"[{n}]" : n;
        var ab = S(T("MIS_System").FirstOrDefault(m => I(m, "MISSystemId") == (I(r, "MISSystemId") ?? 1)), "Abbrev");
        return search ? $"[{ab}]" : $"{n}: {ab}";
    }

    // the matching mode whose templates count as "upgraded" (BioStatus 'U'), when that check is on
    bool Mixed(out string? mode)
    {
        mode = Sv("MatchingMode");
        if (Eq(mode, "SG") && sv.TryGetValue("EnrolNTinSGMode", out var nt) && !Eq(nt, "N")) { if (Eq(nt, "Y")) mode = "NT"; return Eq(nt, "Y"); }
        if (int.TryParse(Sv("MatchingMode_Enrol"), out var mm))
        {
            var max = T("BiometricTemplateTypes").Select(b => mm & (I(b, "TypeId") ?? 0)).DefaultIfEmpty(-1).Max();
            mode = S(T("BiometricTemplateTypes").LastOrDefault(b => I(b, "TypeId") == max), "Code") ?? mode;
        }
        return Eq(Sv("UpgradedMatchingMode"), "Y");
    }

    // PhotoStatus, BioStatus, CardStatus, PinStatus as UM_FilterSearch / UM_IdentDetails work them out
    object?[] Statuses(string pt, int id, Row? r, string? def)
    {
        var tpl = T("BiometricTemplates").Where(b => Own(b, pt, id)).ToList();
        var m = T("AccessMethods").FirstOrDefault(a => Is(a, "AccessCode", S(r, pt == "V" ? "IPinEnabled" : "IPinRegistration") ?? def));
        string St(bool ex, string c) => m == null || !ex ? "N" : I(m, c) == 1 ? "Y" : "D";
        var bio = pt == "S" && PFA && (r == null ? id == 0 : Is(r, "BioConsent", "N", "N")) ? "X" : St(tpl.Count > 0, "BioEnabled");
        if (bio == "Y" && Mixed(out var mode) && tpl.Any(b => Is(b, "Type", mode))) bio = "U";
        return R(G(r, "Photo") == null ? "N" : "Y", bio, St(NZ(S(r, "CardSerialNb")) != null || NZ(S(r, "CardSerialNb2")) != null, "CardEnabled"), St(NZ(S(r, "IPin")) != null, "PinEnabled"));
    }

    IEnumerable<E> Owned(Row g) => T("LR_GroupOwners").Where(o => I(o, "GroupId") == I(g, "GroupId")).DefaultIfEmpty().Select(o =>
    {
        var s = Person("T", I(o, "StaffId"));
        var c = NZ(S(s, "StaffCode")) ?? NZ(S(s, "Initials"));
        return En(G(g, "GroupId"), c == null ? S(g, "GroupName") : S(g, "GroupName") + " : " + c);
    });

    bool Consent(string pt, int id) => !(pt == "S" && PFA) || Is(Person("S", id), "BioConsent", "Y", "N");

    void Audit(string act, string? type, string pt, int id, string login)
    {
        if (Has("AUDIT_BiometricTemplates"))
            T("AUDIT_BiometricTemplates").Add(new Row { ["ModifiedOn"] = DateTime.Now, ["Action"] = act, ["TemplateType"] = type, ["ModifiedByUser"] = login, ["PersonType"] = pt, ["PersonId"] = id });
    }

    void DeleteTemplates(string pt, int id, string login)
    {
        foreach (var b in T("BiometricTemplates").Where(b => Own(b, pt, id)).ToList())
        {
            T("BiometricTemplates").Remove(b);
            Audit("D", S(b, "Type"), pt, id, login);
        }
    }

    // a card change closes the person's open HIST_CardSerialNb rows and opens one for the new card
    void Card(string pt, int id, Row r, string? card)
    {
        if (Has("HIST_CardSerialNb") && !string.Equals(NZ(S(r, "CardSerialNb")), NZ(card), StringComparison.OrdinalIgnoreCase))
        {
            var h = T("HIST_CardSerialNb");
            foreach (var x in h.Where(x => Own(x, pt, id) && G(x, "EndDate") == null)) x["EndDate"] = DateTime.Now;
            if (NZ(card) != null) h.Add(new Row { ["Id"] = Next(h, "Id"), ["PersonType"] = pt, ["PersonId"] = id, ["CardSerialNb"] = card, ["StartDate"] = DateTime.Now });
        }
        r["CardSerialNb"] = card;
    }

    Row? Save(string pt, Row p, string idParam, out int id, out bool isNew)
    {
        id = I(p, idParam) ?? 0;
        isNew = id == 0;
        if (isNew) id = Next(T(PT[pt].Tab), PT[pt].Id);
        return isNew ? Add(T(PT[pt].Tab), new Row { [PT[pt].Id] = id }) : Person(pt, id);
    }

    static string Age(double? a)
    {
        if (a == null) return "";
        int y = (int)Math.Floor(a.Value), m = (int)Math.Floor((a.Value - y) * 12);
        return (y == 0 ? "" : y == 1 ? "1 year" : y + " years") + (m == 0 || y == 0 ? "" : ", ") + (m == 0 ? "" : m == 1 ? "1 month" : m + " months");
    }

    List<ResultSet> Run(string name, Row p, string login)
    {
        string? P(string n) => S(p, n);
        var pt = P("PersonType")?.Trim().ToUpperInvariant() ?? "";
        var pid = I(p, "PersonId") ?? 0;
        var person = Person(pt, pid);
        switch (name)
        {
            case "UM_TestConnection":
                return One("SiteName n255,DBSchema n255", sv.ContainsKey("SiteName") && sv.ContainsKey("DB Schema") ? new[] { R(Sv("SiteName"), Sv("DB Schema")) } : None);

            case "UM_UserSecurity":
            {
                var u = P("Username") ?? "";
                var hits = T("LR_Staff").Where(s => Is(s, "UserName", u)).ToList();
                if (u.Contains('\\')) hits.AddRange(T("LR_Staff").Where(s => Is(s, "UserName", u[(u.IndexOf('\\') + 1)..])));
                var one = hits.Count == 1 && Is(hits[0], "IsActive", "Y", "N") ? hits[0] : null;
                int lvl = one == null ? 999 : I(one, "SecurityLevel") ?? -1, slvl = one == null ? 0 : I(one, "StaffRegistration") ?? 0;
                if (!T("UserSecurity").Any(x => I(x, "SecLevel") == lvl)) lvl = 999;
                if (!T("UserSecurityStaff").Any(x => I(x, "SecLevel") == slvl)) slvl = 0;
                var dn = one == null ? "" : (NZ(S(one, "Title")) == null ? "" : S(one, "Title") + " ") + (NZ(S(one, "FirstName")) is string f ? f[..1] + ". " : "") + S(one, "LastName");
                return One("StaffId i,UserSecurity i,StaffUserSecurity i,DisplayName n100", new[] { R(one == null ? -1 : I(one, "StaffId"), lvl, slvl, dn) });
            }

            case "UM_PersonTypes":
            {
                string? Lbl(string k, string d) => sv.TryGetValue(k, out var v) ? v ?? d : null;
                return One("EntityId v1,EntityName n50,EntitiesName n50,MinSecurityLevel i,SortOrder i",
                    new[] { R("S", Lbl("WA_StudentLabel", "student"), Lbl("WA_StudentsLabel", "students"), 3, 1), R("T", "staff", "staff", 2, 2), R("V", "visitor", "visitors", 2, 3) });
            }

            case "UM_BaseEntities":
                return new() { Ents(-1000, P("EntityType") switch
                {
                    "Active" => F("Y", "Active", "N", "Any"),
                    "OnRoll" => F("Y", "On Roll", "G", "Guest", "N", "Off Roll"),
                    "Boolean" => F("Y", "Yes", "N", "No"),
                    "Genders" => F("M", "Male", "F", "Female"),
                    "RegGroups" => Q("LR_Groups", "GroupId", "GroupName", null, "GroupName", g => Is(g, "GroupType", "R") && Is(g, "IsActive", "Y", "Y")),
                    "Years" => Q("NCYears", "NCYear", "NCDesc", "NCYear"),
                    "AccessMethods" => Q("AccessMethods", "AccessCode", "AccessDescription", "DisplayOrder"),
                    "EnrolmentModes" => F("R", "Single Registration", "M", "Main - Dual Registration", "S", "Subsidiary - Dual Registration", "G", "Guest", "", ""),
                    "StudentSecurityLevels" or "UserModulePermissions" => Q("UserSecurity", "SecLevel", "SecDesc", "SecLevel"),
                    "StaffSecurityLevels" or "StaffModulePermissions" => Q("UserSecurityStaff", "SecLevel", "SecDesc", "DisplayOrder"),
                    "EnrolledDigits" => Q("DigitDescriptors", "DigitId", "Description", "DisplayOrder"),
                    "ModuleInfo" => sv.Where(k => Modules.Contains(k.Key, CI)).Select(k => En(k.Value ?? "N", k.Key)).ToList(),
                    "DBSchemaInfo" => new[] { "FreeBreakfast", "HIST_CardSerialNb", "AUDIT_BiometricTemplates" }.Select(x => En(Has(x) ? "Y" : "N", x)),
                    "MealsModulePermissions" => F("Y", "Manager", "N", "Read-Only"),
                    "GenericModulePermissions" => F("Y", "Allowed", "N", "No Access"),
                    "DefaultGroups" => F("", "<Registration Group>").Concat(T("LR_Groups")
                        .Select(g => (g, t: T("LR_GroupTypes").FirstOrDefault(t => Is(t, "GroupType", S(g, "GroupType")))))
                        .Where(x => x.t != null && Is(x.t, "Display_WA", "Y", "Y") && Is(x.t, "MembersType", "S", "S") && (Is(x.g, "IsActive", "Y", "Y") || Is(x.g, "IsActive", "C")))
                        .OrderBy(x => I(x.t, "DisplayOrder")).ThenBy(x => S(x.g, "GroupName"), CI).SelectMany(x => Owned(x.g)).ToList()),
                    "StaffTypes" => F("Y", "Teaching Staff", "N", "Support Staff"),
                    "VisitorTypes" => Q("VisitorTypes", "VisitorTypeId", "TypeDescription", null, "DisplayOrder"),
                    _ => F()
                }) };

            case "UM_FilterEntityTypes":
            {
                var l = new List<E>();
                if (pt is "S" or "T")
                    l.AddRange(Q("LR_GroupTypes", "GroupType", "GroupDescription", "DisplayOrder", w: g => Is(g, "Display_WA", "Y") && Is(g, "MembersType", pt, "X")));
                l.AddRange(pt == "T" ? F("TYPE", "Staff Type") : pt == "V" ? F("TYPE", "Type", "ORG", "Organisation") : F());
                l.AddRange(F("ACCESSMETHOD", "Access Method", "ALL", "All"));
                return new() { Ents(1000, l) };
            }

            case "UM_FilterEntities":
            {
                var et = P("EntityTypeId") ?? "";
                var l = new List<E>();
                if (!PT.ContainsKey(pt)) { }
                else if (et == "ALL") l.AddRange(F("ALL", ""));
                else if (et == "ACCESSMETHOD")
                {
                    if (sv.TryGetValue(DefKey(pt), out var d))
                        l.AddRange(T("AccessMethods").Where(a => Is(a, "AccessCode", d ?? "N")).Select(a => En("", $"Default ({S(a, "AccessDescription")})", -1)));
                    l.AddRange(Q("AccessMethods", "AccessCode", "AccessDescription", "DisplayOrder"));
                }
                else if (et == "TYPE" && pt == "T") l.AddRange(F("Y", "Teaching Staff", "N", "Support Staff"));
                else if (et == "TYPE" && pt == "V") l.AddRange(Q("VisitorTypes", "VisitorTypeId", "TypeDescription", "DisplayOrder"));
                else if (et == "ORG" && pt == "V")
                    l.AddRange(T("ACCESS_Visitor").Where(Resolved).Select(v => S(v, "Organisation")).Where(o => NZ(o) != null).Distinct(CI).Order(CI).Select(o => En(o, o)));
                else if (pt != "V")
                {
                    var gs = By(T("LR_Groups").Where(g => Is(g, "GroupType", et) && Is(g, "IsActive", "Y", "Y")), "GroupName");
                    l.AddRange(pt == "T" ? gs.Select(g => En(G(g, "GroupId"), G(g, "GroupName"))) : gs.SelectMany(Owned).Select(e =>
                        et == "Y" && T("NCYears").FirstOrDefault(n => Is(n, "NCDesc", e.Name as string)) is Row n ? En(e.Id, G(n, "NCAbbrDesc"), I(n, "NCYear")) : e));
                }
                return new() { Ents(1000, l) };
            }

            case "WA_EnrolmentSettings":
                return One("MatchingModeId i,MatchingMode n2,IsEncrypted c1", By(T("MatchingModes"), "MatchingModeId").Select(m => R(G(m, "MatchingModeId"), G(m, "MatchingMode"), S(m, "IsEncrypted") ?? "N")));

            case "WA_EnrolmentLicenceDetails":
                return One("MatchingMode n2,LicenceKey N", By(T("MatchingModes"), "MatchingModeId")
                    .Where(m => NZ(S(m, "LicenceKey")) != null && (NZ(S(m, "HWID")) == null || Is(m, "HWID", P("HWID")))).Select(m => R(G(m, "MatchingMode"), G(m, "LicenceKey"))));

            case "UM_EnrolmentSecurityLevels":
                return One("SecId i,Description n50,ImageQuality i,EnrolSecLevel i,VerifySecLevel i,NTThreshold i,IVSimilarity i,CaptureTimeout i,IsDefault v1", By(T("LR_SecurityLevels"), "DisplayOrder").Select(s =>
                    R(G(s, "SecId"), G(s, "Description"), G(s, "ImageQuality"), G(s, "EnrolSecLevel"), G(s, "VerifySecLevel"), G(s, "NTThreshold"), G(s, "IVSimilarity"), 8000,
                      sv.TryGetValue("DefSecLevel", out var d) && int.Parse(d ?? "3") == I(s, "SecId") ? "Y" : "N")));

            case "UM_SaveVerifyDetails":
                if (Consent(pt, pid))
                {
                    if (person != null) Copy(person, p, "VerifySecurity=VerifyLevel,RegQuality=ImageQuality");
                    foreach (var b in T("BiometricTemplates").Where(b => Own(b, pt, pid) && Is(b, "Type", P("TemplateType"))))
                        b["VerifyScore"] = I(p, "Score") == 0 ? null : I(p, "Score");
                }
                return new();

            case "UM_SaveEnrolDetails":
                if (Consent(pt, pid))
                {
                    if (person != null) Copy(person, p, "RegQuality=ImageQuality,RegSecurity=EnrolLevel,EnrolledDigit,LastEnrolment=EnrolmentDate");
                    var bt = T("BiometricTemplates");
                    var b = bt.FirstOrDefault(x => Own(x, pt, pid) && Is(x, "Type", P("TemplateType")))
                        ?? Add(bt, new Row { ["PersonId"] = pid, ["PersonType"] = pt, ["Type"] = P("TemplateType") });
                    Copy(b, p, "EnrolledOn=EnrolmentDate,Size=FPrintSize,Template=FPrint,Digit=EnrolledDigit");
                    b["VerifyScore"] = null;
                    Audit("U", P("TemplateType"), pt, pid, login);
                }
                return new();

            case "WA_DeletePersonTemplates":
                DeleteTemplates(pt, pid, login);
                return new();

            case "UM_LoadBiometricDatabase":
                return One("PersonId i,PersonType c1,EnrolledOn d,Type n2,Size i,Template b,Digit i", T("BiometricTemplates").Where(b =>
                {
                    var t = Z(b, "PersonType");
                    var r = Person(t, I(b, "PersonId"));
                    if (!Is(b, "Type", P("TemplateType")) || r == null || !Active(t, r, false) || t == "S" && PFA && !Is(r, "BioConsent", "Y", "N")) return false;
                    var am = t == "V" ? S(r, "IPinEnabled") : S(r, "IPinRegistration") ?? Sv(DefKey(t));
                    return I(T("AccessMethods").FirstOrDefault(a => Is(a, "AccessCode", am)), "BioEnabled") == 1;
                }).Select(b => R(G(b, "PersonId"), G(b, "PersonType"), G(b, "EnrolledOn"), G(b, "Type"), G(b, "Size"), G(b, "Template"), I(b, "Digit") ?? -1)));

            case "UM_FilterSearch":
            {
                string et = P("EntityTypeId") ?? "", eid = P("EntityId") ?? "";
                bool all = Eq(P("ActiveOnly"), "N");
                if (!PT.TryGetValue(pt, out var pd)) return One(SearchCols, None);
                var def = Sv(DefKey(pt));
                return One(SearchCols, T(pd.Tab).Where(r => et == "ID" ? I(r, pd.Id) == int.Parse(eid) : (all || Active(pt, r)) && et switch
                {
                    "ALL" => true,
                    "ACCESSMETHOD" => Eq(S(r, pt == "V" ? "IPinEnabled" : "IPinRegistration") ?? "", eid),
                    "TYPE" when pt == "T" => Eq(S(r, "TeachingStaff") ?? "Y", eid),
                    "TYPE" when pt == "V" => (I(r, "VisitorType") ?? 0) == int.Parse(eid),
                    "ORG" when pt == "V" => Eq(Z(r, "Organisation"), eid),
                    _ => pt != "V" && T("LR_GroupMembers").Any(m => I(m, "GroupId") == int.Parse(eid) && Is(m, "PersonType", pt, "S") && I(m, "StudentId") == I(r, pd.Id))
                }).Select(r =>
                {
                    var id = I(r, pd.Id)!.Value;
                    var head = pt switch
                    {
                        "S" => R(id, pt, N(r, "LastName"), N(r, "FirstName"), StuActive(r), "", Z(r, "Username"), Z(r, "Year"), S(RegGroup(id), "GroupName") ?? "", "", Source(r, true), Z(r, "MISId")),
                        "T" => R(id, pt, N(r, "LastName"), N(r, "FirstName"), StaffActive(r), Z(r, "Title"), Z(r, "UserName"), "", "", "", Source(r, true), Z(r, "MISStaffId")),
                        _ => R(id, pt, N(r, "LastName"), N(r, "FirstName"), Resolved(r) ? "Active" : "Inactive", Z(r, "Title"), "", "", Z(r, "Organisation"),
                            S(T("VisitorTypes").FirstOrDefault(v => I(v, "VisitorTypeId") == (I(r, "VisitorType") ?? 0)), "TypeDescription") ?? "Unspecified", "", "")
                    };
                    return head.Concat(Statuses(pt, id, r, def)).ToArray();
                }).OrderBy(x => (string)x[2]!, CI).ThenBy(x => (string)x[3]!, CI));
            }

            case "UM_AccessDetails":
            {
                if (!PT.ContainsKey(pt)) return new();
                var key = pt == "S" ? "StudentIPinLength" : pt == "T" ? "StaffIPinLength" : "VisitorIPinLength";
                int? len = sv.TryGetValue(key, out var l) ? int.Parse(l ?? (pt == "V" ? "6" : "4")) : null;
                var def = Sv(DefKey(pt));
                object?[] Line(string consent, Row? r, string? active, string? status, string? am) =>
                    R(pt, pid, consent, Z(r, "IPin"), Z(r, "CardSerialNb"), Z(r, "CardSerialNb2"), pt == "V" ? "" : Z(r, "UserName"), active, status, am, len, 20, def, G(r, "Photo"));
                var rows = new List<object?[]>();
                if (pid == 0) rows.Add(Line(pt == "S" && PFA ? "N" : "Y", null, "Y", null, null));
                else if (person == null) { }
                else if (pt == "S")
                {
                    var st = StuActive(person);
                    rows.Add(Line(PFA ? S(person, "BioConsent") ?? "N" : "Y", person, Is(person, "IsActive", "Y", "N") ? "Y" : st == "Guest" ? "G" : "N",
                        st is "On Roll" or "Guest" ? null : st, S(person, "IPinRegistration")));
                }
                else if (pt == "T")
                {
                    var st = StaffActive(person);
                    rows.Add(Line("Y", person, S(person, "IsActive"), st == "Active" ? null : st, S(person, "IPinRegistration")));
                }
                else rows.Add(Line("Y", person, S(person, "IsActive") ?? "N", Resolved(person) ? null : "Inactive", S(person, "IPinEnabled")));
                return One("PersonType c1,PersonId i,BioConsent c1,Pin n6,Card1 n20,Card2 n20,Username n25,Active c1,Status v8,AccessMethod c1,PinLength i,CardLength i,DefaultAccessMethod c1,Photo b", rows);
            }

            case "UM_IdentDetails":
                return One("BioStatus n1,CardStatus n1,PinStatus n1", PT.ContainsKey(pt) && sv.ContainsKey(DefKey(pt)) ? new[] { Statuses(pt, pid, person, Sv(DefKey(pt)))[1..] } : None);

            case "UM_UDFDetails":
            {
                var v = T("UDFValue").FirstOrDefault(v => I(v, "PersonId") == pid && Is(v, "PersonType", pt));
                return One("UDFLabel n50,UDFValue n255", T("UDFField").Where(f => Is(f, "Visible", "Y") && Is(f, "PersonType", pt))
                    .Select(f => R(S(f, "UDFLabel"), S(v, Z(f, "UDFField")) ?? "")).OrderBy(x => (string?)x[0], CI));
            }

            case "UM_BiometricDetails":
            {
                bool ok = !(PFA && pt == "S") || person == null || Is(person, "BioConsent", "Y", "N");
                return One("Type n2,TypeId i,Digit i,EnrolledOn d,Size i,Template b", T("BiometricTemplates").Where(b => ok && Own(b, pt, pid))
                    .Select(b => R(G(b, "Type"), I(T("BiometricTemplateTypes").FirstOrDefault(t => Is(t, "Code", S(b, "Type"))), "TypeId") ?? 0, I(b, "Digit") ?? -1, G(b, "EnrolledOn"), G(b, "Size"), G(b, "Template")))
                    .OrderByDescending(x => (int)x[1]!));
            }

            case "UM_StaffDetails":
            {
                int? lvl = T("UserSecurity").Any(u => I(u, "SecLevel") == 999) ? 999 : sv.TryGetValue("DefStaffLRMCLevel", out var d) && d != null ? int.Parse(d) : null;
                var r = Person("T", pid);
                return One("LastName n40,FirstName n40,Title n15,Initials n15,MISStaffId n40,Source n50,StaffCode n10,MISStaffId2 n40,EmailAddress n100,TeachingStaff c1,DefaultGroup i,OnlinePaymentId n40,UserModuleLevel i,MealModuleLevel c1,StaffModuleLevel i,TaskSchedulerLevel c1",
                    pid == 0 ? new[] { R("", "", "", "", "", "Manually Created", "", "", "", "Y", null, "", lvl, "N", 0, "N") } : r == null ? None : new[] {
                    R(N(r, "LastName"), N(r, "FirstName"), Z(r, "Title"), Z(r, "Initials"), Z(r, "MISStaffId"), Source(r, false), Z(r, "StaffCode"), Z(r, "MISStaffId2"),
                      Z(r, "EmailAddress"), S(r, "TeachingStaff") ?? "Y", Group(I(r, "DefaultGroup")) == null ? null : I(r, "DefaultGroup"), Z(r, "OnlinePaymentId"),
                      I(r, "SecurityLevel") ?? lvl, S(r, "AllowLunches") ?? "N", I(r, "StaffRegistration") ?? 0, S(r, "AllowTaskScheduler") ?? "N") });
            }

            case "UM_StudentDetails":
            {
                var r = Person("S", pid);
                return One("LastName n40,FirstName n40,Year i,RegGroup i,Gender c1,EnrolmentStatus c1,MISId n40,Source n50,UPN n20,AdmissionNo n40,DateOfBirth d,Age n50,FSM c1,FSB c1",
                    pid == 0 ? new[] { R("", "", null, null, "U", "", "", "Manually Created", "", "", null, "", "N", "N") } : r == null ? None : new[] {
                    R(N(r, "LastName"), N(r, "FirstName"), I(r, "Year"), I(RegGroup(pid), "GroupId"), S(r, "Gender") ?? "U", Z(r, "EnrolmentStatus"), Z(r, "MISId"), Source(r, false),
                      Z(r, "UPN"), Z(r, "MISId2"), G(r, "DOB"), Age(G(r, "Age") == null ? null : Convert.ToDouble(G(r, "Age"), Inv)), S(r, "FreeLunch") ?? "N", S(r, "FreeBreakfast") ?? "N") });
            }

            case "UM_VisitorDetails":
            {
                var r = Person("V", pid);
                return One("LastName n40,FirstName n40,Title n15,ValidFrom d,ValidTo d,VisitorType i,Gender c1,DBSChecked c1,Organisation n50",
                    pid == 0 ? new[] { R("", "", "", null, null, 0, "U", "N", "") } : r == null ? None : new[] {
                    R(N(r, "LastName"), N(r, "FirstName"), N(r, "Title"), G(r, "ValidFrom"), G(r, "ValidTo"), I(r, "VisitorType") ?? 0, S(r, "Gender") ?? "U", S(r, "CRBChecked") ?? "N", Z(r, "Organisation")) });
            }

            case "UM_BiometricAudit":
            {
                var rows = (Has("AUDIT_BiometricTemplates") ? T("AUDIT_BiometricTemplates") : new()).Where(a => Own(a, pt, pid))
                    .Select(a => R(G(a, "ModifiedOn"), (Is(a, "Action", "U") ? "Enrolled " : "Deleted ") + S(a, "TemplateType") + " Template", G(a, "ModifiedByUser"))).ToList();
                var h = T("HIST_BioConsent").Where(x => pt == "S" && I(x, "StudentId") == pid).ToList();
                rows.AddRange(h.Select(x => R(G(x, "AddedOn"), "Consent Provided", G(x, "AddedBy"))));
                rows.AddRange(h.Where(x => G(x, "EndDate") != null).Select(x => R(G(x, "RemovedOn"), "Consent Removed", G(x, "RemovedBy"))));
                return One("ModifiedOn d,Action n100,ActionedBy n50", rows.OrderByDescending(x => x[0] is string s ? DateTime.Parse(s, Inv) : (DateTime?)x[0]));
            }

            case "UM_ChangeBioConsent":
                if (pt == "S" && person != null)
                {
                    person["BioConsent"] = P("BioConsent");
                    var h = T("HIST_BioConsent");
                    var open = h.FirstOrDefault(x => I(x, "StudentId") == pid && G(x, "EndDate") == null);
                    if (Is(p, "BioConsent", "Y") && open == null) h.Add(new Row { ["StudentId"] = pid, ["AddedOn"] = DateTime.Now, ["AddedBy"] = P("ModifiedBy") });
                    else if (!Is(p, "BioConsent", "Y") && open != null) { open["RemovedOn"] = open["EndDate"] = DateTime.Now; open["RemovedBy"] = P("ModifiedBy"); }
                }
                return new();

            case "UM_ValidatePin":
            {
                var pin = P("Pin");
                return Valid(NZ(pin?.TrimEnd()) != null && PT.TryGetValue(pt, out var d) && T(d.Tab).Any(r => Eq(Z(r, "IPin"), pin) && I(r, d.Id) != pid), $"Pin '{pin}' is not unique");
            }

            case "UM_ValidateCards":
            {
                string? Clash(string? c) => NZ(c) != null && PT.Any(kv => T(kv.Value.Tab).Any(r => (Is(r, "CardSerialNb", c) || Is(r, "CardSerialNb2", c))
                    && (pid == -1 || kv.Key != pt || I(r, kv.Value.Id) != pid) && Active(kv.Key, r))) ? $"Card Number '{c}' is not unique" : null;
                return One("ValidationResult n200", new[] { R(Clash(P("CardSerialNb1")) ?? Clash(P("CardSerialNb2")) ?? "") });
            }

            case "UM_ValidateUsername":
            {
                var u = P("Username");
                bool Dup(string k) => T(PT[k].Tab).Any(r => Eq(Z(r, "UserName"), u) && !(k == pt && I(r, PT[k].Id) == pid));
                return Valid(NZ(u?.TrimEnd()) != null && pt is "S" or "T" && (Dup("S") || Dup("T")), $"Username '{u}' is not unique");
            }

            case "UM_ValidateMISId":
            {
                var mis = P("MISId");
                var col = pt == "S" ? "MISId" : "MISStaffId";
                int sys = person == null ? 0 : I(person, "MISSystemId") ?? 1;
                return Valid(NZ(mis?.TrimEnd()) != null && pt is "S" or "T" && T(PT[pt].Tab).Any(r => Eq(S(r, col) ?? "", mis) && (sys == 0 || (I(r, "MISSystemId") ?? 1) == sys) && I(r, PT[pt].Id) != pid),
                    $"MIS Id '{mis}' is not unique");
            }

            case "UM_NewPin":
            {
                string res = "There are no free Pins available";
                var key = pt == "S" ? "StudentIPinLength" : pt == "T" ? "StaffIPinLength" : "VisitorIPinLength";
                if (!(sv.TryGetValue("CTRL_ManageIPins", out var mp) && (mp ?? "Y") == "Y")) res = "Pins are being managed by another system";
                else if (PT.ContainsKey(pt) && int.TryParse(Sv(key), out var n) && n is > 0 and <= 6)
                {
                    var used = T(PT[pt].Tab).Select(r => Z(r, "IPin")).Where(s => s.Length == n).Select(s => int.TryParse(s, out var v) ? v : -1).ToHashSet();
                    var free = Enumerable.Range(1, (int)Math.Pow(10, n) - 1).Where(i => !used.Contains(i)).ToList();
                    if (free.Count > 0) res = free[Random.Shared.Next(free.Count)].ToString("D" + n);
                }
                return One("Result n100", new[] { R(res) });
            }

            case "UM_FindId":
            {
                string k = P("FindIdType") ?? "", v = P("FindId") ?? "";
                string[] Cols(string t) => k switch
                {
                    "Username" => t == "V" ? [] : ["UserName"],
                    "Pin" => ["IPin"],
                    "Card" => ["CardSerialNb", "CardSerialNb2"],
                    "MIS Id" => t == "S" ? ["MISId"] : t == "T" ? ["MISStaffId"] : [],
                    _ => []
                };
                var hits = PT.Where(_ => v.TrimEnd() != "").SelectMany(kv => T(kv.Value.Tab).Where(r => Cols(kv.Key).Any(c => Eq(S(r, c) ?? "", v))).Select(r => (t: kv.Key, r, id: I(r, kv.Value.Id))));
                return One("PersonType c1,PersonId i,DisplayName n400", hits.OrderBy(h => N(h.r, "LastName"), CI).ThenBy(h => N(h.r, "FirstName"), CI).Select(h => R(h.t, h.id, DisplayName(h.t, h.id))));
            }

            case "UM_SaveVisitorDetails":
            {
                var r = Save("V", p, "VisitorId", out var id, out _);
                if (r != null)
                {
                    Copy(r, p, "Title,FirstName,LastName,IsActive,IPin,IPinEnabled=AccessMethod,ValidFrom,ValidTo,VisitorType,Gender,CRBChecked=DBSChecked,Organisation");
                    Card("V", id, r, P("CardSerialNb"));
                }
                return One("VisitorId i", new[] { R(id) });
            }

            case "UM_SaveStaffDetails":
            {
                var r = Save("T", p, "StaffId", out var id, out var isNew);
                if (r != null)
                {
                    Copy(r, p, "Title,FirstName,LastName,Initials,TeachingStaff,MISStaffId=MISId,IsActive,UserName,IPin,IPinRegistration=AccessMethod,SecurityLevel=UMAccess,StaffRegistration=StaffAccess,AllowLunches=MealsAccess,AllowTaskScheduler=TaskAccess,DefaultGroup=DefaultGroupId");
                    Card("T", id, r, P("CardSerialNb"));
                    if (isNew) r["ImportSource"] = "X";
                }
                return One("StaffId i", new[] { R(id) });
            }

            case "UM_SaveStudentDetails":
            {
                var r = Save("S", p, "StudentId", out var id, out var isNew);
                if (r == null) return One("StudentId i", new[] { R(id) });
                var curYear = I(r, "Year");
                Copy(r, p, "LastName,FirstName,MISId,Year,IPin,IPinRegistration=AccessMethod,Username,FreeLunch=FSM");
                if (Has("FreeBreakfast")) r["FreeBreakfast"] = P("FSB");
                r["IsActive"] = Is(p, "IsActive", "Y") ? "Y" : "N";
                r["LessonActive"] = Is(p, "IsActive", "Y") || Is(p, "IsActive", "G") ? "Y" : "N";
                r["Gender"] = Is(p, "Gender", "U") ? null : P("Gender");
                Card("S", id, r, P("CardSerialNb"));
                if (isNew) { r["ImportSource"] = "X"; r["LunchEntitlement"] = Sv("INT_DefLunchEntitle") ?? "N"; }
                var gm = T("LR_GroupMembers");
                var groups = T("LR_Groups");
                bool Member(Row m, string type) => Is(m, "PersonType", "S", "S") && I(m, "StudentId") == id && Is(Group(I(m, "GroupId")), "GroupType", type);
                gm.RemoveAll(m => Member(m, "R"));
                if (I(p, "GroupId") is int g) gm.Add(new Row { ["GroupId"] = g, ["StudentId"] = id, ["PersonType"] = "S" });
                var year = I(p, "Year");
                if (curYear != year && groups.Any(x => Is(x, "GroupType", "Y")))
                {
                    gm.RemoveAll(m => Member(m, "Y"));
                    if (S(T("NCYears").FirstOrDefault(n => I(n, "NCYear") == year), "NCDesc") is string desc)
                    {
                        var yg = groups.FirstOrDefault(x => Is(x, "GroupType", "Y") && Is(x, "GroupName", desc))
                            ?? Add(groups, new Row { ["GroupId"] = Next(groups, "GroupId"), ["GroupName"] = desc, ["GroupType"] = "Y", ["ImportSource"] = "M", ["MISSystemId"] = 0 });
                        gm.Add(new Row { ["GroupId"] = G(yg, "GroupId"), ["StudentId"] = id, ["PersonType"] = "S" });
                    }
                    groups.RemoveAll(x => Is(x, "GroupType", "Y") && !gm.Any(m => I(m, "GroupId") == I(x, "GroupId")));
                }
                return One("StudentId i", new[] { R(id) });
            }

            case "UM_CardHistory":
            {
                var h = Has("HIST_CardSerialNb") ? T("HIST_CardSerialNb") : new();
                var card = P("CardSerialNb");
                IEnumerable<object?[]> rows = None;
                if (I(p, "PersonId") is int id && P("PersonType") != null)
                    rows = h.Where(x => Own(x, pt, id)).OrderBy(x => G(x, "EndDate") != null).ThenByDescending(x => D(x, "StartDate"))
                        .Select(x => R(null, null, "Unknown Person", G(x, "CardSerialNb"), G(x, "StartDate"), G(x, "EndDate")));
                else if (card != null)
                    rows = h.Where(x => Is(x, "CardSerialNb", card)).OrderByDescending(x => I(x, "Id"))
                        .Select(x => R(G(x, "PersonType"), G(x, "PersonId"), DisplayName(Z(x, "PersonType"), I(x, "PersonId")), null, G(x, "StartDate"), G(x, "EndDate")));
                return One("PersonType c1,PersonId i,DisplayName n400,CardSerialNb n20,StartDate d,EndDate d", rows);
            }

            case "UM_VisitorTypeDetails":
            {
                var id = I(p, "VisitorTypeId") ?? 0;
                return One("VisitorTypeId i,TypeDescription n50,SystemType v1", id == 0 ? new[] { R(0, "", "N") }
                    : T("VisitorTypes").Where(r => I(r, "VisitorTypeId") == id).Select(r => R(id, G(r, "TypeDescription"), I(r, "SystemType") == 1 ? "Y" : "N")));
            }

            case "UM_SaveVisitorTypeDetails":
            {
                var vt = T("VisitorTypes");
                var id = I(p, "VisitorTypeId") ?? 0;
                if (id == 0) vt.Add(new Row { ["VisitorTypeId"] = id = Next(vt, "VisitorTypeId"), ["TypeDescription"] = P("TypeDescription"), ["SystemType"] = 0, ["DisplayOrder"] = 999 });
                else foreach (var r in vt.Where(r => I(r, "VisitorTypeId") == id)) r["TypeDescription"] = P("TypeDescription");
                int k = 1;
                foreach (var r in vt.OrderByDescending(r => I(r, "SystemType") ?? 0).ThenBy(r => S(r, "TypeDescription"), CI).ToList()) r["DisplayOrder"] = k++;
                return One("VisitorTypeId i", new[] { R(id) });
            }

            case "UM_DeletePerson":
                if (pt is "S" or "T")
                {
                    // WA_DeleteStudent / WA_DeleteStaff: the person, their group memberships and templates
                    T(PT[pt].Tab).RemoveAll(r => I(r, PT[pt].Id) == pid);
                    T("LR_GroupMembers").RemoveAll(m => Is(m, "PersonType", pt, "S") && I(m, "StudentId") == pid);
                    DeleteTemplates(pt, pid, login);
                    return new();
                }
                return One("Result v100", new[] { R(pt == "V" ? "It is not possible to delete visitors" : $"Unknown person type [{P("PersonType")}]") });
        }
        // SQL Server reports an unknown procedure as error 2812 with this same message in a
        // SqlException, whereas this stub throws an InvalidOperationException.
        throw new InvalidOperationException($"Could not find stored procedure '{name}'.");
    }
}

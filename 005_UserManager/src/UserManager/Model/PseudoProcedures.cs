/*
 * Builds ready-to-run SqlCommand objects for a fixed set of named database operations. Each
 * operation is a complete T-SQL batch sent as command text; a few of those batches only EXEC one
 * server procedure. A single lookup method matches the requested name ignoring case, declares the
 * typed parameters that batch reads, and attaches the script. Unknown names yield null. The
 * command comes back with no connection and no parameter values, so the caller attaches a
 * connection and fills every declared parameter before executing. Many scripts probe
 * INFORMATION_SCHEMA and build dynamic SQL, so the same text runs against databases that lack
 * optional tables or columns.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace UserManager.Model
{
    public static partial class PseudoProcedures
    {
        private static SqlCommand GetSqlCommand(string SProcName)
        {
            // A new command is built on every call, so nothing is shared between callers, and
            // whoever receives it owns it and disposes it. On the unmatched path this instance is
            // dropped and null is returned instead.
            SqlCommand retVal = new SqlCommand();

            // Text is needed even for the branches that only EXEC a server procedure. Every
            // CommandText here is a batch with its own leading comment line, not the bare
            // procedure name that CommandType.StoredProcedure expects.
            retVal.CommandType = CommandType.Text;

            // Names are compared ignoring case under the current culture, so "um_testconnection"
            // selects the same branch as "UM_TestConnection". Each branch tests a distinct name,
            // so the order of the else-if chain changes only how many comparisons run, never which
            // script is chosen.
            if (SProcName.Equals("UM_TestConnection", StringComparison.CurrentCultureIgnoreCase))
            {
                // Returns the SiteName and DB Schema values from SystemVariables side by side. The
                // two single-column derived tables are cross joined, so the row count is the
                // product of their row counts. With one row each the result is one row. If either
                // setting is absent the result is empty, while the query itself still succeeds.
                retVal.CommandText = @"-- PseudoProcedure[UM_TestConnection]
SELECT  SiteName, DBSchema
FROM    
(SELECT  sValue AS SiteName
FROM    SystemVariables
WHERE   Parameter='SiteName') LRSiteName
CROSS JOIN
(SELECT  sValue AS DBSchema
FROM    SystemVariables
WHERE   Parameter='DB Schema') LRSchema";
            }
            else if (SProcName.Equals("UM_UserSecurity", StringComparison.CurrentCultureIgnoreCase))
            {
                // Login name to look up, either bare or in DOMAIN\name form, sized to 50
                // characters. The batch reassigns this variable server-side to the part after the
                // first backslash, so it serves as both input and working value.
                retVal.Parameters.Add("@Username", SqlDbType.NVarChar, 50);

                // Resolves a login to one staff record and its two security levels. Rows matching
                // the full name are gathered first; if the name has a backslash, rows matching the
                // part after it are added, so 'SCHOOL\stest' also finds 'stest'. Levels are taken
                // only when exactly one row was gathered and it is active. Zero rows, two or more
                // rows, or an inactive row leave 999, 0 and StaffId -1. A level absent from
                // UserSecurity or UserSecurityStaff is then forced back to 999 or 0. Title 'Mr',
                // FirstName 'Sam', LastName 'Test' gives 'Mr S. Test'; with StaffId -1 the name
                // stays ''.
                retVal.CommandText = @"-- PseudoProcedure[UM_UserSecurity] 
DECLARE @UserSecurity int
DECLARE @StaffUserSecurity int
DECLARE @StaffId int
DECLARE @DisplayName nvarchar(100)
SET @UserSecurity = 999
SET @StaffUserSecurity = 0
SET @StaffId=-1
SET @DisplayName=''

CREATE TABLE #StaffDetails (StaffId int, SecurityLevel int, StaffSecurityLevel int, IsActive char(1) COLLATE DATABASE_DEFAULT)

-- Find all staff entries that match @UserName
INSERT INTO #StaffDetails
(StaffId, SecurityLevel, StaffSecurityLevel, IsActive)
SELECT	StaffId, COALESCE(SecurityLevel, -1), COALESCE(StaffRegistration, 0), COALESCE(IsActive, 'N')
FROM	LR_Staff 
WHERE	UPPER(UserName) = UPPER(@UserName)

-- Find all staff entries that match @UserName without domain (if specified)
IF CHARINDEX('\', @UserName)>0
BEGIN
	SET @UserName = RIGHT(@UserName, LEN(@UserName) - CHARINDEX('\', @UserName))

	INSERT INTO #StaffDetails
	(StaffId, SecurityLevel, StaffSecurityLevel, IsActive)
	SELECT	StaffId, COALESCE(SecurityLevel, -1), COALESCE(StaffRegistration, 0), COALESCE(IsActive, 'N')
	FROM	LR_Staff 
	WHERE	UPPER(UserName) = UPPER(@UserName)
END

-- Load up the details UNLESS there are duplicates in which case we should default to no access
SELECT	@UserSecurity = CASE WHEN (SELECT COUNT(*) FROM #StaffDetails)=1 AND IsActive='Y' THEN SecurityLevel ELSE 999 END,
		@StaffUserSecurity = CASE WHEN (SELECT COUNT(*) FROM #StaffDetails)=1 AND IsActive='Y' THEN StaffSecurityLevel ELSE 0 END,
		@StaffId = CASE WHEN (SELECT COUNT(*) FROM #StaffDetails)=1 AND IsActive='Y' THEN StaffId ELSE -1 END
FROM	#StaffDetails

-- If we have an invalid security level force it to failure
SELECT	@UserSecurity = CASE WHEN (SELECT COUNT(*) FROM UserSecurity WHERE SecLevel = @UserSecurity)=1 THEN @UserSecurity ELSE 999 END
SELECT	@StaffUserSecurity = CASE WHEN (SELECT COUNT(*) FROM UserSecurityStaff WHERE SecLevel = @StaffUserSecurity)=1 THEN @StaffUserSecurity ELSE 0 END

DROP TABLE #StaffDetails

SELECT	@DisplayName = CASE WHEN NULLIF(Title, '') IS NULL THEN '' ELSE Title + ' ' END + CASE WHEN NULLIF(FirstName, '') IS NULL THEN '' ELSE LEFT(FirstName, 1) + '. ' END + COALESCE(LastName, '')
FROM	LR_Staff
WHERE	StaffId = @StaffId

SELECT @StaffId AS StaffId, @UserSecurity AS UserSecurity, @StaffUserSecurity AS StaffUserSecurity, @DisplayName AS DisplayName";
            }
            else if (SProcName.Equals("UM_PersonTypes", StringComparison.CurrentCultureIgnoreCase))
            {
                // Returns the three person types in a fixed order: S (students, minimum security
                // level 3, SortOrder 1), T (staff, level 2, SortOrder 2) and V (visitors, level 2,
                // SortOrder 3). Only the student labels are configurable: WA_StudentLabel and
                // WA_StudentsLabel replace 'student' and 'students'. The fallback applies only
                // when sValue is NULL; a missing SystemVariables row makes the scalar subquery
                // return NULL for that label. The single-letter EntityId values are the S/T/V
                // codes the other scripts expect in @PersonType.
                retVal.CommandText = @"-- PseudoProcedure[UM_PersonTypes]
SELECT  EntityId, EntityName, EntitiesName, MinSecurityLevel, SortOrder
FROM 
(SELECT 'S' AS EntityId, (SELECT COALESCE(sValue, 'student') FROM SystemVariables WHERE Parameter='WA_StudentLabel') AS EntityName, (SELECT COALESCE(sValue, 'students') FROM SystemVariables WHERE Parameter='WA_StudentsLabel') AS EntitiesName, 3 AS MinSecurityLevel, 1 AS SortOrder
UNION
SELECT 'T' AS EntityId, 'staff' AS EntityName, 'staff' AS EntitiesName, 2 AS MinSecurityLevel, 2 AS SortOrder
UNION
SELECT 'V' AS EntityId, 'visitor' AS EntityName, 'visitors' AS EntitiesName, 2 AS MinSecurityLevel, 3 AS SortOrder) t 
ORDER BY SortOrder";
            }
            else if (SProcName.Equals("UM_BaseEntities", StringComparison.CurrentCultureIgnoreCase))
            {
                // Chooses the list to build: Active, OnRoll, Boolean, Genders, RegGroups, Years,
                // AccessMethods, EnrolmentModes, StudentSecurityLevels, StaffSecurityLevels,
                // EnrolledDigits, ModuleInfo, DBSchemaInfo, UserModulePermissions,
                // StaffModulePermissions, MealsModulePermissions, GenericModulePermissions,
                // DefaultGroups, StaffTypes or VisitorTypes. Any other value, NULL included,
                // matches no branch, and the final SELECT returns an empty set. ModuleInfo and
                // DBSchemaInfo return flags rather than choices. ModuleInfo gives one row per
                // listed SystemVariables switch that exists, with NULL read as 'N'. DBSchemaInfo
                // always gives three Y/N rows for one optional column and two optional tables.
                retVal.Parameters.Add("@EntityType", SqlDbType.NVarChar, 50);

                // Every list is staged in #Entities and returned as EntityId, EntityName,
                // SortOrder. Rows given an explicit SortOrder (years, access methods, security
                // levels, digits) keep it. The rest fall back to SortIdentity, which starts at
                // -1000, so they come out in insertion order: Active yields ('Y','Active',-1000)
                // then ('N','Any',-999). For DefaultGroups the blank '<Registration Group>' row
                // takes -1000, and groups follow in group-type then name order. Each group name
                // gains its owner's StaffCode or Initials, e.g. 'Form 7A : JS', and a group with
                // several owners appears once per owner.
                retVal.CommandText = @"-- PseudoProcedure[UM_BaseEntities] DECLARE @EntityType nvarchar(50)
CREATE TABLE #Entities (EntityId nvarchar(50) COLLATE DATABASE_DEFAULT, EntityName nvarchar(50) COLLATE DATABASE_DEFAULT, SortOrder int, SortIdentity int identity(-1000, 1))

DECLARE @SQL nvarchar(4000)

IF @EntityType='Active'
BEGIN
    -- Active / Any
    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT 'Y', 'Active'

    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT 'N', 'Any'
END
ELSE IF @EntityType='OnRoll'
BEGIN
    -- OnRoll/Guest/OffRoll
    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT 'Y', 'On Roll'

    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT 'G', 'Guest'

    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT 'N', 'Off Roll'
END
ELSE IF @EntityType='Boolean'
BEGIN
    -- Yes / No
    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT 'Y', 'Yes'

    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT 'N', 'No'
END
ELSE IF @EntityType='Genders'
BEGIN
    -- Genders
    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT 'M', 'Male'

    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT 'F', 'Female'
END
ELSE IF @EntityType='RegGroups'
BEGIN
    -- Registration Groups
    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT  GroupId, GroupName
    FROM    LR_Groups
    WHERE   GroupType='R' AND COALESCE(IsActive, 'Y')='Y'
    ORDER BY GroupName
END
ELSE IF @EntityType='Years'
BEGIN
    -- Year Groups
    INSERT INTO #Entities
    (EntityId, EntityName, SortOrder)
    SELECT  NCYear, NCDesc, NCYear AS SortOrder
    FROM    NCYears
    ORDER BY NCYear
END
ELSE IF @EntityType='AccessMethods'
BEGIN
    -- Access Methods
    INSERT INTO #Entities
    (EntityId, EntityName, SortOrder)
    SELECT  AccessCode, AccessDescription, DisplayOrder
    FROM    AccessMethods
    ORDER BY DisplayOrder
END
ELSE IF @EntityType='EnrolmentModes'
BEGIN
	-- Enrolment modes
	INSERT INTO #Entities
    (EntityId, EntityName)
	SELECT 'R', 'Single Registration'
	
	INSERT INTO #Entities
    (EntityId, EntityName)
	SELECT 'M', 'Main - Dual Registration'

	INSERT INTO #Entities
    (EntityId, EntityName)
	SELECT 'S', 'Subsidiary - Dual Registration'

	INSERT INTO #Entities
    (EntityId, EntityName)
	SELECT 'G', 'Guest' 

	INSERT INTO #Entities
    (EntityId, EntityName)
	SELECT '', ''
END
ELSE IF @EntityType='StudentSecurityLevels'
BEGIN
	INSERT INTO #Entities
	(EntityId, EntityName, SortOrder)
	SELECT  SecLevel, SecDesc, SecLevel AS SortOrder
	FROM    UserSecurity
	ORDER BY SecLevel
END
ELSE IF @EntityType='StaffSecurityLevels'
BEGIN
	INSERT INTO #Entities
	(EntityId, EntityName, SortOrder)
	SELECT  SecLevel, SecDesc, DisplayOrder
	FROM    UserSecurityStaff
	ORDER BY DisplayOrder
END
ELSE IF @EntityType='EnrolledDigits'
BEGIN
	INSERT INTO #Entities
	(EntityId, EntityName, SortOrder)
	SELECT  DigitId, [Description], DisplayOrder
	FROM    DigitDescriptors
	ORDER BY DisplayOrder
END
ELSE IF @EntityType='ModuleInfo'
BEGIN
    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT  COALESCE(sValue, 'N') AS EntityId, Parameter AS EntityName
    FROM    SystemVariables
    WHERE   Parameter = 'CashlessCatering' OR
            Parameter = 'LessonRegistration' OR
            Parameter = 'LunchEntitlements' OR
            Parameter = 'PFA_Enabled' OR
            Parameter = 'PhotoCapture' OR
            Parameter = 'STAFF_Registration'
END
ELSE IF @EntityType='DBSchemaInfo'
BEGIN
    INSERT INTO #Entities
    (EntityId, EntityName)
	SELECT  CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Students' AND COLUMN_NAME='FreeBreakfast') THEN 'Y' ELSE 'N' END,
            'FreeBreakfast'

	INSERT INTO #Entities
    (EntityId, EntityName)
	SELECT  CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='HIST_CardSerialNb') THEN 'Y' ELSE 'N' END,
            'HIST_CardSerialNb'

	INSERT INTO #Entities
    (EntityId, EntityName)
	SELECT  CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AUDIT_BiometricTemplates') THEN 'Y' ELSE 'N' END,
            'AUDIT_BiometricTemplates'
END
ELSE IF @EntityType='UserModulePermissions'
BEGIN
    INSERT INTO #Entities
    (EntityId, EntityName, SortOrder)
    SELECT  SecLevel, SecDesc, SecLevel AS SortOrder
    FROM    UserSecurity
    ORDER BY SecLevel
END
ELSE IF @EntityType='StaffModulePermissions'
BEGIN
    INSERT INTO #Entities
    (EntityId, EntityName, SortOrder)
    SELECT  SecLevel, SecDesc, DisplayOrder
    FROM    UserSecurityStaff
    ORDER BY DisplayOrder
END
ELSE IF @EntityType='MealsModulePermissions'
BEGIN
    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT  'Y', 'Manager'

    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT 'N', 'Read-Only'
END
ELSE IF @EntityType='GenericModulePermissions'
BEGIN
    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT  'Y', 'Allowed'

    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT 'N', 'No Access'
END
ELSE IF @EntityType='DefaultGroups'
BEGIN
    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT  '', '<Registration Group>'

    CREATE TABLE #LR_Staff (StaffId int, StaffCode nvarchar(10) COLLATE DATABASE_DEFAULT, Initials nvarchar(15) COLLATE DATABASE_DEFAULT)
    
    SET @SQL = 'SELECT StaffId, ' +
                CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='LR_Staff' AND COLUMN_NAME='StaffCode') THEN 'StaffCode' ELSE 'NULL' END +
                ', Initials FROM LR_Staff'

    INSERT INTO #LR_Staff
    EXEC(@SQL)

    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT	LR_Groups.GroupId, 
            CASE WHEN COALESCE(NULLIF(#LR_Staff.StaffCode, ''), NULLIF(#LR_Staff.Initials, '')) IS NULL THEN 
                LR_Groups.GroupName 
            ELSE 
                {fn CONCAT(LR_Groups.GroupName, 
                    {fn CONCAT(' : ',
                        {fn CONCAT(COALESCE(NULLIF(#LR_Staff.StaffCode, ''), NULLIF(#LR_Staff.Initials, '')), '')}
                    )}
                )}
            END AS GroupName		
    FROM	#LR_Staff RIGHT OUTER JOIN LR_GroupOwners ON 
                #LR_Staff.StaffId = LR_GroupOwners.StaffId RIGHT OUTER JOIN LR_Groups ON 
                    LR_GroupOwners.GroupId = LR_Groups.GroupId INNER JOIN LR_GroupTypes ON 
                        LR_Groups.GroupType = LR_GroupTypes.GroupType
    WHERE	COALESCE(Display_WA, 'Y') = 'Y' AND COALESCE(MembersType, 'S') = 'S' AND
            (COALESCE(LR_Groups.IsActive, 'Y') = 'Y' OR COALESCE(LR_Groups.IsActive, 'Y') = 'C')
    ORDER BY LR_GroupTypes.DisplayOrder, LR_Groups.GroupName

    DROP TABLE #LR_Staff
END
ELSE IF @EntityType='StaffTypes'
BEGIN
    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT 'Y', 'Teaching Staff'

    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT 'N', 'Support Staff'
END
ELSE IF @EntityType='VisitorTypes'
BEGIN
    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT  VisitorTypeId, TypeDescription
    FROM    VisitorTypes
    ORDER BY DisplayOrder    
END

SELECT  EntityId, EntityName, COALESCE(SortOrder, SortIdentity) AS SortOrder
FROM    #Entities
ORDER BY COALESCE(SortOrder, SortIdentity)

DROP TABLE #Entities";
            }
            else if (SProcName.Equals("UM_FilterEntityTypes", StringComparison.CurrentCultureIgnoreCase))
            {
                // Person type code S, T or V. Each type adds its own choices; any other value adds
                // none of them, but the ACCESSMETHOD and ALL rows are still inserted.
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);

                // Builds the first-level filter choices for a person type. Group types come from
                // LR_GroupTypes where Display_WA is exactly 'Y' and MembersType equals the type; a
                // NULL MembersType becomes 'X' and never matches. They are sorted by DisplayOrder.
                // Fixed options have no SortOrder and use SortIdentity, which starts at 1000 and
                // advances for every row inserted, group types included. For staff with two group
                // types, TYPE gets 1002, ACCESSMETHOD 1003 and ALL 1004, so fixed options follow
                // any group type ordered below 1000. The EntityId returned is what the filter
                // scripts take as @EntityTypeId.
                retVal.CommandText = @"-- PseudoProcedure[UM_FilterEntityTypes]
CREATE TABLE #Entities (EntityId nvarchar(50) COLLATE DATABASE_DEFAULT, EntityName nvarchar(50) COLLATE DATABASE_DEFAULT, SortOrder int, SortIdentity int identity(1000, 1))

IF @PersonType='S'
BEGIN
    INSERT INTO #Entities
    (EntityId, EntityName, SortOrder)
    SELECT  GroupType AS EntityId, GroupDescription AS EntityName, DisplayOrder AS SortOrder 
    FROM    LR_GroupTypes
    WHERE   Display_WA='Y' AND COALESCE(MembersType, 'X') = @PersonType
    ORDER BY SortOrder
END

IF @PersonType='T'
BEGIN
    INSERT INTO #Entities
    (EntityId, EntityName, SortOrder)
    SELECT  GroupType AS EntityId, GroupDescription AS EntityName, DisplayOrder AS SortOrder 
    FROM    LR_GroupTypes
    WHERE   Display_WA='Y' AND COALESCE(MembersType, 'X') = @PersonType
    ORDER BY SortOrder

    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT  'TYPE', 'Staff Type'
END

IF @PersonType='V'
BEGIN
    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT  'TYPE', 'Type'

    INSERT INTO #Entities
    (EntityId, EntityName)
    SELECT  'ORG', 'Organisation'
END

-- Add an ACCESSMETHOD option
INSERT INTO #Entities
(EntityId, EntityName)
SELECT 'ACCESSMETHOD', 'Access Method'

-- Add an ALL option
INSERT INTO #Entities
(EntityId, EntityName)
SELECT 'ALL', 'All'

SELECT  EntityId, EntityName, COALESCE(SortOrder, SortIdentity) AS SortOrder
FROM    #Entities
ORDER BY COALESCE(SortOrder, SortIdentity)

DROP TABLE #Entities";
            }
            else if (SProcName.Equals("UM_FilterEntities", StringComparison.CurrentCultureIgnoreCase))
            {
                // Same S/T/V code as UM_FilterEntityTypes; an unrecognised code skips every branch
                // and returns an empty list.
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                // One of the EntityId values returned by UM_FilterEntityTypes: ALL, ACCESSMETHOD,
                // TYPE, ORG or a group type code. For students, any value other than ALL and
                // ACCESSMETHOD is treated as a group type, and 'Y' also re-keys the rows to year
                // order. For staff, any value other than ALL, TYPE and ACCESSMETHOD is a group
                // type. Visitors have no group fallback, so an unlisted value returns nothing for
                // them.
                retVal.Parameters.Add("@EntityTypeId", SqlDbType.NVarChar, 50);

                // Returns the second-level choices, whose EntityId becomes @EntityId for
                // UM_FilterSearch. ALL yields one row ('ALL', ''). ACCESSMETHOD lists every
                // AccessMethods row, first adding a row with EntityId '' and SortOrder -1 for the
                // type's configured default: code 'C' described 'Card' gives 'Default (Card)', and
                // no match gives no default row. Student group names gain the owner's StaffCode or
                // Initials. For year groups, names equal to an NCDesc become NCAbbrDesc and sort
                // by NCYear. DATEFORMAT DMY makes the dd/mm/yyyy text built by style 103 read back
                // day-first wherever it is converted.
                retVal.CommandText = @"-- PseudoProcedure[UM_FilterEntities] @PersonType char(1) @EntityTypeId nvarchar(50)
SET DATEFORMAT DMY

DECLARE @Today nvarchar(10)
SET		@Today = CONVERT(nvarchar, GetDate(), 103)

CREATE TABLE #Entities (EntityId nvarchar(50) COLLATE DATABASE_DEFAULT, EntityName nvarchar(50) COLLATE DATABASE_DEFAULT, SortOrder int, SortIdentity int identity(1000, 1))

DECLARE @SQL nvarchar(4000)

CREATE TABLE #StaffCodes (StaffId int, StaffCode nvarchar(10) COLLATE DATABASE_DEFAULT, Initials nvarchar(15) COLLATE DATABASE_DEFAULT)

SET @SQL = 'SELECT StaffId, ' +
                CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='LR_Staff' AND COLUMN_NAME='StaffCode') THEN 'StaffCode' ELSE 'NULL' END +
                ', Initials FROM LR_Staff'

INSERT INTO #StaffCodes
EXEC(@SQL)

IF @PersonType='S'
BEGIN
    IF @EntityTypeId='ALL'
    BEGIN
        INSERT INTO #Entities
        (EntityId, EntityName)
        SELECT 'ALL', ''
    END
    ELSE IF @EntityTypeId='ACCESSMETHOD'
    BEGIN
        INSERT INTO #Entities
        (EntityId, EntityName, SortOrder)
        SELECT  '', 'Default (' + AccessDescription + ')', -1
        FROM    AccessMethods
        WHERE   EXISTS (SELECT  1
                        FROM    SystemVariables
                        WHERE   Parameter='DefIPinReg' AND
                                AccessCode = COALESCE(sValue, 'N'))

        INSERT INTO #Entities
        (EntityId, EntityName, SortOrder)
        SELECT  AccessCode, AccessDescription, DisplayOrder
        FROM    AccessMethods
        ORDER BY DisplayOrder
    END
    ELSE    
    BEGIN
        -- Load up the group details
        INSERT INTO #Entities
        (EntityId, EntityName)
        SELECT  LR_Groups.GroupId,
                CASE WHEN COALESCE(NULLIF(#StaffCodes.StaffCode, ''), NULLIF(#StaffCodes.Initials, '')) IS NULL THEN 
                    LR_Groups.GroupName 
                ELSE 
                    {fn CONCAT(LR_Groups.GroupName, 
                        {fn CONCAT(' : ',
                            {fn CONCAT(COALESCE(NULLIF(#StaffCodes.StaffCode, ''), NULLIF(#StaffCodes.Initials, '')), '')}
                        )}
                    )}
                END AS GroupName
        FROM	#StaffCodes RIGHT OUTER JOIN LR_GroupOwners ON 
                    #StaffCodes.StaffId = LR_GroupOwners.StaffId RIGHT OUTER JOIN LR_Groups ON 
                        LR_GroupOwners.GroupId = LR_Groups.GroupId
        WHERE	LR_Groups.GroupType=@EntityTypeId AND COALESCE(LR_Groups.IsActive, 'Y') = 'Y'
        ORDER BY LR_Groups.GroupName

        -- For Year Groups, re-order based on NCYear
        IF @EntityTypeId='Y'
        BEGIN
            UPDATE  #Entities
            SET     SortOrder = NCYear,
                    EntityName = NCAbbrDesc
            FROM    NCYears
            WHERE   EntityName = NCDesc
        END
    END
END

IF @PersonType='T'
BEGIN
    IF @EntityTypeId='ALL'
    BEGIN
        INSERT INTO #Entities
        (EntityId, EntityName)
        SELECT 'ALL', ''
    END
    ELSE IF @EntityTypeId='TYPE'
    BEGIN
        INSERT INTO #Entities
        (EntityId, EntityName)
        SELECT 'Y', 'Teaching Staff'

        INSERT INTO #Entities
        (EntityId, EntityName)
        SELECT 'N', 'Support Staff'        
    END
    ELSE IF @EntityTypeId='ACCESSMETHOD'
    BEGIN
        INSERT INTO #Entities
        (EntityId, EntityName, SortOrder)
        SELECT  '', 'Default (' + AccessDescription + ')', -1
        FROM    AccessMethods
        WHERE   EXISTS (SELECT  1
                        FROM    SystemVariables
                        WHERE   Parameter='DefStaffIPinReg' AND
                                AccessCode = COALESCE(sValue, 'N'))

        INSERT INTO #Entities
        (EntityId, EntityName, SortOrder)
        SELECT  AccessCode, AccessDescription, DisplayOrder
        FROM    AccessMethods
        ORDER BY DisplayOrder
    END    
    ELSE
    BEGIN
        INSERT INTO #Entities
        (EntityId, EntityName)
        SELECT  GroupId, GroupName
        FROM    LR_Groups
        WHERE   COALESCE(IsActive, 'Y') = 'Y' AND GroupType = @EntityTypeId
        ORDER BY GroupName
    END    
END

IF @PersonType='V'
BEGIN
    IF @EntityTypeId='ALL'
    BEGIN
        INSERT INTO #Entities
        (EntityId, EntityName)
        SELECT 'ALL', ''
    END
    ELSE IF @EntityTypeId='TYPE'
    BEGIN
        INSERT INTO #Entities
        (EntityId, EntityName, SortOrder)
        SELECT  VisitorTypeId, TypeDescription, DisplayOrder
        FROM    VisitorTypes
        ORDER BY DisplayOrder
    END
    ELSE IF @EntityTypeId='ORG'
    BEGIN
        INSERT INTO #Entities
        (EntityId, EntityName)
        SELECT	DISTINCT Organisation AS EntityId, Organisation AS EntityName
        FROM	dbo.ResolvedVisitors(@Today)
        WHERE	ResolvedActive = 'Y' AND
                LEN(COALESCE(Organisation, ''))>0
        ORDER BY Organisation
    END
    ELSE IF @EntityTypeId='ACCESSMETHOD'
    BEGIN
        INSERT INTO #Entities
        (EntityId, EntityName, SortOrder)
        SELECT  '', 'Default (' + AccessDescription + ')', -1
        FROM    AccessMethods
        WHERE   EXISTS (SELECT  1
                        FROM    SystemVariables
                        WHERE   Parameter='DefVisitorIPinReg' AND
                                AccessCode = COALESCE(sValue, 'N'))

        INSERT INTO #Entities
        (EntityId, EntityName, SortOrder)
        SELECT  AccessCode, AccessDescription, DisplayOrder
        FROM    AccessMethods
        ORDER BY DisplayOrder
    END        
END

SELECT  EntityId, EntityName, COALESCE(SortOrder, SortIdentity) AS SortOrder
FROM    #Entities
ORDER BY COALESCE(SortOrder, SortIdentity)

DROP TABLE #Entities
DROP TABLE #StaffCodes";
            }
            else if (SProcName.Equals("UM_EnrolmentSettings", StringComparison.CurrentCultureIgnoreCase))
            {
                // Takes no parameters; the batch only executes the server procedure
                // WA_EnrolmentSettings, so the result shape is whatever that procedure returns.
                // The leading comment names the server procedure, not the UM_ name used to request
                // it.
                retVal.CommandText = @"-- StoredProcedure[WA_EnrolmentSettings]
EXEC WA_EnrolmentSettings";
            }
            else if (SProcName.Equals("UM_EnrolmentLicenceDetails", StringComparison.CurrentCultureIgnoreCase))
            {
                // Hardware identifier passed through to the server procedure, sized to 50
                // characters.
                retVal.Parameters.Add("@HWID", SqlDbType.NVarChar, 50);

                // The named-argument form @HWID=@HWID binds the client parameter to the
                // procedure's argument by name, so the procedure's argument order does not matter.
                retVal.CommandText = @"-- StoredProcedure[WA_EnrolmentLicenceDetails]
EXEC WA_EnrolmentLicenceDetails @HWID=@HWID";
            }
            else if (SProcName.Equals("UM_EnrolmentSecurityLevels", StringComparison.CurrentCultureIgnoreCase))
            {
                // Lists every biometric security level in DisplayOrder, with CaptureTimeout fixed
                // at 8000 on every row. IsDefault is 'Y' for the level whose SecId equals
                // DefSecLevel, read as an int with 3 used when sValue is NULL. With no DefSecLevel
                // row the comparison is NULL and every row reads 'N'. A non-numeric value makes
                // the CAST fail the query.
                retVal.CommandText = @"-- PseudoProcedure[UM_EnrolmentSecurityLevels]
SELECT	SecId, [Description], ImageQuality, EnrolSecLevel, VerifySecLevel, NTThreshold, IVSimilarity, 8000 AS CaptureTimeout,
        CASE WHEN (SELECT CAST(COALESCE(sValue, '3') AS int) FROM SystemVariables WHERE Parameter='DefSecLevel')=SecId THEN 'Y' ELSE 'N' END AS IsDefault
FROM	LR_SecurityLevels
ORDER BY DisplayOrder";
            }
            else if (SProcName.Equals("UM_SaveVerifyDetails", StringComparison.CurrentCultureIgnoreCase))
            {
                // Key of the person whose verification result is saved. With @PersonType it
                // selects the Students, LR_Staff or ACCESS_Visitor row and the BiometricTemplates
                // row.
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);
                // S, T or V. Any other value updates no person table, but if @Consent comes back
                // 'Y' the BiometricTemplates update still runs with that code.
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                // Two-character template type code, used here only to pick which
                // BiometricTemplates row receives the score.
                retVal.Parameters.Add("@TemplateType", SqlDbType.NVarChar, 2);
                // @VerifyLevel and @ImageQuality are written to the person row's VerifySecurity
                // and RegQuality columns.
                retVal.Parameters.Add("@VerifyLevel", SqlDbType.Int);
                retVal.Parameters.Add("@ImageQuality", SqlDbType.Int);
                // A score of 0 is turned into NULL by the batch, so 0 cannot be stored as a real
                // score.
                retVal.Parameters.Add("@Score", SqlDbType.Int);

                // Writes a verification result only when PFA_BioConsent reports consent. That
                // procedure returns @Consent through an OUTPUT argument; any value other than 'Y',
                // NULL included, skips every update, and the batch returns no rows. With consent,
                // the person table chosen by @PersonType gets the verify level and quality, and
                // the template of @TemplateType gets the score. Nothing is inserted, so a missing
                // person or template row makes the UPDATE affect zero rows without error.
                retVal.CommandText = @"-- PsuedoProcedure[UM_SaveVerifyDetails]
DECLARE @Consent char(1)

EXEC PFA_BioConsent @PersonId=@PersonId, @PersonType=@PersonType, @Consent=@Consent OUTPUT

IF @Score=0
BEGIN
    SET @Score = NULL    
END

IF @Consent='Y'
BEGIN
	IF @PersonType='S'
		UPDATE	Students
		SET		VerifySecurity = @VerifyLevel,
				RegQuality = @ImageQuality
		WHERE	StudentId = @PersonId
	ELSE IF @PersonType='T'
		UPDATE	LR_Staff
		SET		VerifySecurity = @VerifyLevel,
				RegQuality = @ImageQuality
		WHERE	StaffId = @PersonId
	ELSE IF @PersonType='V'
		UPDATE	ACCESS_Visitor
		SET		VerifySecurity = @VerifyLevel,
				RegQuality = @ImageQuality
		WHERE	VisitorId = @PersonId

    UPDATE  BiometricTemplates
    SET     VerifyScore = @Score
    WHERE   PersonId = @PersonId AND
            PersonType = @PersonType AND
            [Type] = @TemplateType
END
";
            }
            else if (SProcName.Equals("UM_SaveEnrolDetails", StringComparison.CurrentCultureIgnoreCase))
            {
                // PersonId, PersonType and TemplateType together key the BiometricTemplates row
                // that is inserted or overwritten. PersonId also keys the per-type person and
                // template tables.
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                retVal.Parameters.Add("@TemplateType", SqlDbType.NVarChar, 2);
                // @EnrolLevel, @ImageQuality, @EnrolledDigit and @EnrolmentDate go onto the person
                // row as RegSecurity, RegQuality, EnrolledDigit and LastEnrolment. The digit and
                // date also go onto the template row.
                retVal.Parameters.Add("@EnrolLevel", SqlDbType.Int);
                retVal.Parameters.Add("@ImageQuality", SqlDbType.Int);
                retVal.Parameters.Add("@EnrolledDigit", SqlDbType.Int);
                retVal.Parameters.Add("@EnrolmentDate", SqlDbType.DateTime);
                retVal.Parameters.Add("@FPrintSize", SqlDbType.Int);
                // Raw template bytes, declared with room for 5000. @FPrintSize is stored beside it
                // as given, not worked out from the byte array.
                retVal.Parameters.Add("@FPrint", SqlDbType.VarBinary, 5000);
                // 'Y' runs the reload block, which still does nothing unless MFT_ReloadOnEnrol is
                // 'Y'. It picks scanners whose single mode (not 'D' or 'M'), or any
                // MFTMultipleModes entry, loads templates for this person type. They qualify while
                // TemplatesLastLoaded plus 65 minutes is still after now: loaded at 10:00, a
                // scanner qualifies until 11:05. Each distinct MFTId gets one LRP_CreateExCmd call
                // with @ExCmdTypeId 2, so a scanner found by both queries is queued once.
                retVal.Parameters.Add("@CheckForReload", SqlDbType.Char, 1);

                // Saves a fresh enrolment, again only when PFA_BioConsent returns 'Y'. Each upsert
                // is an INSERT guarded by NOT EXISTS followed by an UPDATE, so the row exists
                // afterwards and carries the new values either way. Students and staff also keep
                // VF and FC templates in StudentTemplates or StaffTemplates, touching only that
                // type's column pair; visitors skip this. BiometricTemplates, keyed by person and
                // type, then receives the template with VerifyScore reset to NULL. This way a
                // score saved by UM_SaveVerifyDetails never stays on a template it did not
                // measure.
                retVal.CommandText = @"-- PseudoProcedure[UM_SaveEnrolDetails]
DECLARE @Consent char(1)

EXEC PFA_BioConsent @PersonId=@PersonId, @PersonType=@PersonType, @Consent=@Consent OUTPUT

IF @Consent='Y'
BEGIN
    IF @PersonType='S'
	BEGIN
		UPDATE 	Students 
		SET 	RegQuality = @ImageQuality,
				RegSecurity= @EnrolLevel,
				EnrolledDigit= @EnrolledDigit,
				LastEnrolment = @EnrolmentDate
		WHERE 	StudentId= @PersonId	

        IF @TemplateType='VF'
	    BEGIN
			INSERT INTO StudentTemplates
			(StudentId, FPrintVF, FPrintVFSize)
			SELECT @PersonId, @FPrint, @FPrintSize
			WHERE NOT EXISTS (SELECT 1
								FROM StudentTemplates
								WHERE StudentId = @PersonId)
								

			UPDATE	StudentTemplates
			SET		FPrintVF = @FPrint,
					FPrintVFSize = @FPrintSize
			WHERE	StudentId = @PersonId
		END
		ELSE IF @TemplateType='FC'
		BEGIN
			INSERT INTO StudentTemplates
			(StudentId, FPrintFC, FPrintFCSize)
			SELECT @PersonId, @FPrint, @FPrintSize
			WHERE NOT EXISTS (SELECT 1
								FROM StudentTemplates
								WHERE StudentId = @PersonId)
								

			UPDATE	StudentTemplates
			SET		FPrintFC = @FPrint,
					FPrintFCSize = @FPrintSize
			WHERE	StudentId = @PersonId
		END
	END
	ELSE IF @PersonType='T'
	BEGIN
		UPDATE 	LR_Staff
		SET 	RegQuality = @ImageQuality,
				RegSecurity= @EnrolLevel,
				EnrolledDigit= @EnrolledDigit,
				LastEnrolment = @EnrolmentDate
		WHERE 	StaffId = @PersonId		

        IF @TemplateType='VF'
        BEGIN
            INSERT INTO StaffTemplates
			(StaffId, FPrintVF, FPrintVFSize)
			SELECT @PersonId, @FPrint, @FPrintSize
			WHERE NOT EXISTS (SELECT 1
								FROM StaffTemplates
								WHERE StaffId = @PersonId)
								

			UPDATE	StaffTemplates
			SET		FPrintVF = @FPrint,
					FPrintVFSize = @FPrintSize
			WHERE	StaffId = @PersonId
        END
        ELSE IF @TemplateType='FC'
        BEGIN
            INSERT INTO StaffTemplates
			(StaffId, FPrintFC, FPrintFCSize)
			SELECT @PersonId, @FPrint, @FPrintSize
			WHERE NOT EXISTS (SELECT 1
								FROM StaffTemplates
								WHERE StaffId = @PersonId)
								

			UPDATE	StaffTemplates
			SET		FPrintFC = @FPrint,
					FPrintFCSize = @FPrintSize
			WHERE	StaffId = @PersonId
        END
	END
	ELSE IF @PersonType='V'
	BEGIN
		UPDATE 	ACCESS_Visitor
		SET 	RegQuality = @ImageQuality,
				RegSecurity= @EnrolLevel,
				EnrolledDigit= @EnrolledDigit,
				LastEnrolment = @EnrolmentDate
		WHERE 	VisitorId = @PersonId		
	END

    INSERT INTO BiometricTemplates
    (PersonId, PersonType, EnrolledOn, [Type], [Size], Template, Digit)
    SELECT	@PersonId, @PersonType, @EnrolmentDate, @TemplateType, @FPrintSize, @FPrint, @EnrolledDigit
    WHERE NOT EXISTS (SELECT	1
                        FROM	BiometricTemplates
                        WHERE	PersonId = @PersonId AND
                                PersonType = @PersonType AND
                                [Type] = @TemplateType)
                                
    UPDATE	BiometricTemplates
    SET		[Size] = @FPrintSize,
            Template = @FPrint,
            EnrolledOn = @EnrolmentDate,
            Digit = @EnrolledDigit,
            VerifyScore = NULL
    WHERE	PersonId = @PersonId AND
            PersonType = @PersonType AND
            [Type] = @TemplateType

    IF @CheckForReload='Y'
    BEGIN
        -- Generate ExCmd for MFTs to reload templates if configured
        CREATE TABLE #ReloadMFTs(MFTId int)
        DECLARE @ReloadMFTId int

        IF EXISTS (SELECT 1 
                    FROM SystemVariables
                    WHERE Parameter='MFT_ReloadOnEnrol' AND
                            COALESCE(sValue, 'N') = 'Y')
        BEGIN
            INSERT INTO #ReloadMFTs
            (MFTId)
            SELECT	MFTId
            FROM
            (SELECT	MFTId, TemplatesLastLoaded, Mode
            FROM	MFT
            WHERE	Mode <> 'D' AND Mode <> 'M') StandardModes INNER JOIN ScannerModes ON StandardModes.Mode = ScannerModes.SModeId
            WHERE	((@PersonType='S' AND StudentTemplates<>'N') OR
                    (@PersonType='T' AND StaffTemplates<>'N') OR
                    (@PersonType='V' AND VisitorTemplates<>'N')) AND
                    DATEADD(n, 65, TemplatesLastLoaded) > GETDATE()
                    
            INSERT INTO #ReloadMFTs
            (MFTId)
            SELECT	MFT.MFTId
            FROM	MFT INNER JOIN MFTMultipleModes ON
                        MFT.Mode = 'M' AND
                        MFT.MFTId = MFTMultipleModes.MFTId INNER JOIN ScannerModes ON MFTMultipleModes.Mode = ScannerModes.SModeId
            WHERE	((@PersonType='S' AND StudentTemplates<>'N') OR
                    (@PersonType='T' AND StaffTemplates<>'N') OR
                    (@PersonType='V' AND VisitorTemplates<>'N')) AND
                    DATEADD(n, 65, TemplatesLastLoaded) > GETDATE()
        END

        DECLARE ReloadCursor CURSOR FOR SELECT DISTINCT MFTId FROM #ReloadMFTs

        OPEN ReloadCursor

        FETCH NEXT FROM ReloadCursor INTO @ReloadMFTId

        WHILE @@FETCH_STATUS=0
        BEGIN
            EXEC LRP_CreateExCmd @MFTId=@ReloadMFTId, @ExCmdTypeId=2
            
            FETCH NEXT FROM ReloadCursor INTO @ReloadMFTId
        END

        CLOSE ReloadCursor

        DEALLOCATE ReloadCursor

        DROP TABLE #ReloadMFTs
    END      
END";
            }
            else if (SProcName.Equals("UM_DeleteBiometrics", StringComparison.CurrentCultureIgnoreCase))
            {
                // Both values are bound by name to WA_DeletePersonTemplates, so that server
                // procedure alone decides what is deleted.
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);

                retVal.CommandText = @"-- StoredProcedure[WA_DeletePersonTemplates]
EXEC WA_DeletePersonTemplates @PersonId=@PersonId, @PersonType=@PersonType";
            }
            else if (SProcName.Equals("UM_LoadBiometricDatabase", StringComparison.CurrentCultureIgnoreCase))
            {
                // Template type code; only BiometricTemplates rows of exactly this [Type] are
                // returned.
                retVal.Parameters.Add("@TemplateType", SqlDbType.NVarChar, 2);

                // Returns every template of one type for people a scanner should recognise today.
                // Students qualify if on roll, lesson-active, or cashless-active while
                // CashlessCatering is 'Y'; when PFA_Enabled is 'Y' they also need BioConsent 'Y'.
                // Staff qualify if active or cashless-active the same way, and visitors if
                // ResolvedVisitors marks them active. The person's access method must have
                // BioEnabled = 1; a NULL student or staff method uses that type's default. A
                // missing PFA_Enabled row leaves @PFAEnabled NULL, so the 'N' test fails and
                // consent is required. Digit NULL becomes -1.
                retVal.CommandText = @"-- PseudoProcedure[UM_LoadBiometricDatabase]
SET DATEFORMAT DMY

DECLARE @Today nvarchar(15)
SET @Today = CONVERT(nvarchar, GetDate(), 103)

DECLARE @PFAEnabled char(1)
DECLARE @CashlessEnabled char(1)
SELECT	@PFAEnabled = COALESCE(sValue, 'N')
FROM	SystemVariables
WHERE	Parameter = 'PFA_Enabled'

SELECT	@CashlessEnabled = COALESCE(sValue, 'N')
FROM	SystemVariables
WHERE	Parameter='CashlessCatering'

CREATE TABLE #PersonDetails (PersonId int, PersonType char(1) COLLATE DATABASE_DEFAULT)

DECLARE @DefaultAccessMethod char(1)
SELECT  @DefaultAccessMethod = sValue
FROM    SystemVariables
WHERE   Parameter = 'DefIPinReg'

INSERT INTO #PersonDetails
(PersonId, PersonType)
SELECT  StudentId, PersonType
FROM 
(SELECT  StudentId, 'S' AS PersonType, COALESCE(IPinRegistration, @DefaultAccessMethod) AS AccessMethod
FROM    Students
WHERE   (IsActive='Y' OR COALESCE(LessonActive, IsActive)='Y' OR (COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y')) AND
        (@PFAEnabled='N' OR COALESCE(BioConsent, 'N')='Y')) People INNER JOIN AccessMethods ON
            People.AccessMethod = AccessMethods.AccessCode
WHERE   BioEnabled = 1

SELECT  @DefaultAccessMethod = sValue
FROM    SystemVariables
WHERE   Parameter = 'DefStaffIPinReg'

INSERT INTO #PersonDetails
(PersonId, PersonType)
SELECT  StaffId, PersonType
FROM
(SELECT  StaffId, 'T' AS PersonType, COALESCE(IPinRegistration, @DefaultAccessMethod) AS AccessMethod
FROM    LR_Staff
WHERE   IsActive='Y' OR (COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y')) People INNER JOIN AccessMethods ON
            People.AccessMethod = AccessMethods.AccessCode
WHERE   BioEnabled = 1

INSERT INTO #PersonDetails
(PersonId, PersonType)
SELECT  VisitorId, PersonType
FROM
(SELECT  VisitorId, 'V' AS PersonType, IPinEnabled
FROM    dbo.ResolvedVisitors(@Today)
WHERE   ResolvedActive='Y') People INNER JOIN AccessMethods ON
            People.IPinEnabled = AccessMethods.AccessCode
WHERE   BioEnabled = 1

SELECT  BiometricTemplates.PersonId, BiometricTemplates.PersonType, EnrolledOn, [Type], Size, Template, COALESCE(Digit, -1) AS Digit
FROM    #PersonDetails INNER JOIN BiometricTemplates ON
            #PersonDetails.PersonId = BiometricTemplates.PersonId AND
            #PersonDetails.PersonType = BiometricTemplates.PersonType AND
            BiometricTemplates.[Type] = @TemplateType

DROP TABLE #PersonDetails";
            }
            else if (SProcName.Equals("UM_FilterSearch", StringComparison.CurrentCultureIgnoreCase))
            {
                // Chooses the branch that fills #PersonDetails. Students get NCYear and
                // registration group, staff get Title, and visitors get Organisation in GroupName
                // plus a type description defaulting to 'Unspecified'. Any other code fills
                // nothing, and an empty set is returned. Source shows the import origin in
                // brackets. With one MIS_System row an MIS import reads '[MIS]'; with several it
                // reads '[' plus that system's Abbrev plus ']'. CSV and manual imports read
                // '[CSV]' and '[MANUAL]'.
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                // ID loads one person whose id is @EntityId, and ALL loads everyone of the type.
                // ACCESSMETHOD filters by access code. TYPE (staff and visitors) filters by staff
                // category or visitor type, and ORG (visitors) by organisation. For students and
                // staff any other value is a group type whose GroupId is @EntityId.
                retVal.Parameters.Add("@EntityTypeId", SqlDbType.NVarChar, 50);
                // Read according to @EntityTypeId. It is cast to int for ID, groups and visitor
                // types, so a non-numeric value fails the conversion. It is compared with
                // TeachingStaff (NULL counts as 'Y') for staff TYPE. It is compared with
                // COALESCE(IPinRegistration, '') for ACCESSMETHOD, so '' finds people left on the
                // default method. It is matched case-insensitively with Organisation for ORG.
                retVal.Parameters.Add("@EntityId", SqlDbType.NVarChar, 50);
                // 'N' returns everyone; any other value keeps only active people. For students
                // that means on roll, lesson-active or cashless-active, whatever CashlessCatering
                // says. For staff it means active or cashless-active, and for visitors
                // ResolvedActive 'Y'. The ID branches ignore this flag. The Active column labels
                // students On Roll, Guest, Cashless, Future or Left, and staff Active, Cashless,
                // Future or Left; the first matching case wins, and Cashless requires
                // CashlessCatering 'Y'.
                retVal.Parameters.Add("@ActiveOnly", SqlDbType.Char, 1);

                // Builds the person grid in stages. It first loads the default import source ('M'
                // once an ImportSources table exists, else 'X'), then a per-staff FutureStaff flag
                // read through dynamic SQL (NULL on older schemas), then the matching mode worked
                // out as in UM_IdentDetails. One branch inserts the people, and shared UPDATEs
                // then set PIN, card, photo and biometric flags. A status is 'Y' when present and
                // enabled for the person's access method, 'D' when present but disabled and 'N'
                // when absent. Students without consent under PFA get 'X', and in mixed mode 'Y'
                // becomes 'U' when a template of the upgraded type exists.
                retVal.CommandText = @"-- PseudoProcedure[dbo].[UM_FilterSearch]
/*
DECLARE @PersonType char(1)
DECLARE @EntityTypeId nvarchar(50)
DECLARE @EntityId nvarchar(50)
DECLARE @ActiveOnly char(1)
SET @PersonType='S'
SET @EntityTypeId='ALL'
SET @EntityId=''
SET @ActiveOnly='Y'
*/

SET DATEFORMAT DMY

DECLARE @DefaultImportSource char(1)
SET @DefaultImportSource = 'X'

IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='ImportSources')
BEGIN
    -- From this DB version we assume MIS by default
    SET @DefaultImportSource = 'M'
END

CREATE TABLE #StaffDetails (UMStaffId int, UMFutureStaff char(1) COLLATE DATABASE_DEFAULT)

DECLARE @SQL nvarchar(4000)
SET @SQL = 'SELECT StaffId, '+
                CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='LR_Staff' AND COLUMN_NAME='FutureStaff') THEN 'FutureStaff' ELSE 'NULL' END +
                ' FROM LR_Staff'

INSERT INTO #StaffDetails
EXEC(@SQL)

DECLARE @IPinRegistration AS char(1)
DECLARE @MatchingMode nvarchar(10)
DECLARE @MatchingModes int
DECLARE @PFAEnabled char(1)
DECLARE @CashlessEnabled char(1)

SELECT	@PFAEnabled = COALESCE(sValue, 'N')
FROM	SystemVariables
WHERE	Parameter = 'PFA_Enabled'

SELECT	@CashlessEnabled = COALESCE(sValue, 'N')
FROM	SystemVariables
WHERE	Parameter='CashlessCatering'

SELECT	@MatchingMode = sValue
FROM	SystemVariables
WHERE	Parameter = 'MatchingMode'

SELECT	@MatchingModes = CAST(sValue AS int)
FROM	SystemVariables
WHERE	Parameter = 'MatchingMode_Enrol'

DECLARE @MixedMode char(1)
SET		@MixedMode = 'N'

IF @MatchingMode = 'SG'
BEGIN
	-- Check for EnrolNTinSGMode
	SELECT	@MixedMode = sValue
	FROM	SystemVariables
	WHERE	Parameter = 'EnrolNTinSGMode'
	
	-- If we are enrolling NT in SG mode return information based on NT
	IF @MixedMode = 'Y'
		SET @MatchingMode = 'NT'
END

IF @MixedMode = 'N'
BEGIN
	-- Check for highest upgraded matching mode
	SELECT	@MatchingMode = Code
	FROM	BiometricTemplateTypes
	WHERE	EXISTS (SELECT	1
					FROM
					(SELECT	MAX(@MatchingModes & TypeId) AS UpperMatchingMode
					FROM	BiometricTemplateTypes) Upgraded
					WHERE	TypeId = UpperMatchingMode)

	-- Check for UpgradedMatchingMode				
	SELECT	@MixedMode = sValue
	FROM	SystemVariables
	WHERE	Parameter = 'UpgradedMatchingMode'
END

DECLARE @Today nvarchar(15)
SET		@Today = CONVERT(nvarchar, GetDate(), 103)

CREATE TABLE #PersonDetails (   PersonId int,
                                PersonType char(1) COLLATE DATABASE_DEFAULT,
                                LastName nvarchar(40) COLLATE DATABASE_DEFAULT,
                                FirstName nvarchar(40) COLLATE DATABASE_DEFAULT,
                                Active nvarchar(15) COLLATE DATABASE_DEFAULT,                                
                                Title nvarchar(15) COLLATE DATABASE_DEFAULT,
                                Username nvarchar(25) COLLATE DATABASE_DEFAULT,
                                NCYear nvarchar(15) COLLATE DATABASE_DEFAULT,
                                GroupName nvarchar(50) COLLATE DATABASE_DEFAULT,
                                VisitorType nvarchar(50) COLLATE DATABASE_DEFAULT,
                                Source nvarchar(15) COLLATE DATABASE_DEFAULT,
                                MISId nvarchar(40) COLLATE DATABASE_DEFAULT,
                                AccessMethod char(1) COLLATE DATABASE_DEFAULT,
                                PhotoStatus char(1) COLLATE DATABASE_DEFAULT,
                                BioExists bit,
                                BioStatus nvarchar(1) COLLATE DATABASE_DEFAULT,
                                CardExists bit,
                                CardStatus nvarchar(1) COLLATE DATABASE_DEFAULT,                                
                                PinExists bit,
                                PinStatus nvarchar(1) COLLATE DATABASE_DEFAULT                                
                            )

IF @PersonType='S'
BEGIN
    SELECT 	@IPinRegistration = sValue
    FROM	SystemVariables
    WHERE	Parameter = 'DefIPinReg'

	IF @EntityTypeId='ID'
	BEGIN
		-- load single student
		INSERT INTO #PersonDetails
        (PersonId, PersonType, LastName, FirstName, Active, Username, NCYear, Source, MISId)
        SELECT  Students.StudentId, 'S', RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, '')), 
				CASE	WHEN IsActive='Y' THEN 'On Roll' 
							WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='Y' THEN 'Guest'
							WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN 'Cashless'
							WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(PreAdmission, 'N')='Y' THEN 'Future'
							ELSE 'Left'
				END,
				COALESCE(Username, ''), CASE WHEN [Year] IS NULL THEN '' ELSE CAST([Year] AS nvarchar) END, 				
				CASE WHEN COALESCE(ImportSource, @DefaultImportSource)='M' THEN CASE WHEN (SELECT COUNT(*) FROM MIS_System)=1 THEN '[MIS]' ELSE '[' + (SELECT Abbrev FROM MIS_System WHERE MIS_System.MISSystemId=COALESCE(Students.MISSystemId, 1)) +']' END ELSE CASE COALESCE(ImportSource, @DefaultImportSource) WHEN 'B' THEN '[TALSATIX]' WHEN 'C' THEN '[CSV]' WHEN 'M' THEN '[MIS]' WHEN 'X' THEN '[MANUAL]' ELSE '[MIS]' END END AS Source, 
				COALESCE(MISId, '')
        FROM    Students
        WHERE   StudentId = CAST(@EntityId AS int)
	END
    ELSE IF @EntityTypeId='ALL'
    BEGIN
        -- load up all students
        INSERT INTO #PersonDetails
        (PersonId, PersonType, LastName, FirstName, Active, Username, NCYear, Source, MISId)
        SELECT  Students.StudentId, 'S', RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, '')), 
				CASE	WHEN IsActive='Y' THEN 'On Roll' 
							WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='Y' THEN 'Guest'
							WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN 'Cashless'
							WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(PreAdmission, 'N')='Y' THEN 'Future'
							ELSE 'Left'
				END,
				COALESCE(Username, ''), CASE WHEN [Year] IS NULL THEN '' ELSE CAST([Year] AS nvarchar) END, 				
				CASE WHEN COALESCE(ImportSource, @DefaultImportSource)='M' THEN CASE WHEN (SELECT COUNT(*) FROM MIS_System)=1 THEN '[MIS]' ELSE '[' + (SELECT Abbrev FROM MIS_System WHERE MIS_System.MISSystemId=COALESCE(Students.MISSystemId, 1)) +']' END ELSE CASE COALESCE(ImportSource, @DefaultImportSource) WHEN 'B' THEN '[TALSATIX]' WHEN 'C' THEN '[CSV]' WHEN 'M' THEN '[MIS]' WHEN 'X' THEN '[MANUAL]' ELSE '[MIS]' END END AS Source, 
				COALESCE(MISId, '')
        FROM    Students
        WHERE   (IsActive='Y' OR COALESCE(LessonActive, IsActive)='Y' OR COALESCE(CashlessActive, 'N')='Y') OR
                @ActiveOnly='N'
    END
    ELSE IF @EntityTypeId='ACCESSMETHOD'
    BEGIN
        -- access method
        INSERT INTO #PersonDetails
        (PersonId, PersonType, LastName, FirstName, Active, Username, NCYear, Source, MISId)
        SELECT  Students.StudentId, 'S', RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, '')), 
				CASE	WHEN IsActive='Y' THEN 'On Roll' 
							WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='Y' THEN 'Guest'
							WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN 'Cashless'
							WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(PreAdmission, 'N')='Y' THEN 'Future'
							ELSE 'Left'
				END,
				COALESCE(Username, ''), CASE WHEN [Year] IS NULL THEN '' ELSE CAST([Year] AS nvarchar) END, 				
				CASE WHEN COALESCE(ImportSource, @DefaultImportSource)='M' THEN CASE WHEN (SELECT COUNT(*) FROM MIS_System)=1 THEN '[MIS]' ELSE '[' + (SELECT Abbrev FROM MIS_System WHERE MIS_System.MISSystemId=COALESCE(Students.MISSystemId, 1)) +']' END ELSE CASE COALESCE(ImportSource, @DefaultImportSource) WHEN 'B' THEN '[TALSATIX]' WHEN 'C' THEN '[CSV]' WHEN 'M' THEN '[MIS]' WHEN 'X' THEN '[MANUAL]' ELSE '[MIS]' END END AS Source, 
				COALESCE(MISId, '')
        FROM    Students
        WHERE   ((IsActive='Y' OR COALESCE(LessonActive, IsActive)='Y' OR COALESCE(CashlessActive, 'N')='Y') OR
                @ActiveOnly='N') AND
                COALESCE(IPinRegistration, '') = @EntityId
    END
    ELSE
    BEGIN
        -- just load up the group members
        INSERT INTO #PersonDetails
        (PersonId, PersonType, LastName, FirstName, Active, Username, NCYear, Source, MISId)
        SELECT  Students.StudentId, 'S', RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, '')), 
				CASE	WHEN IsActive='Y' THEN 'On Roll' 
							WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='Y' THEN 'Guest'
							WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN 'Cashless'
							WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(PreAdmission, 'N')='Y' THEN 'Future'
							ELSE 'Left'
				END,
				COALESCE(Username, ''), CASE WHEN [Year] IS NULL THEN '' ELSE CAST([Year] AS nvarchar) END, 				
				CASE WHEN COALESCE(ImportSource, @DefaultImportSource)='M' THEN CASE WHEN (SELECT COUNT(*) FROM MIS_System)=1 THEN '[MIS]' ELSE '[' + (SELECT Abbrev FROM MIS_System WHERE MIS_System.MISSystemId=COALESCE(Students.MISSystemId, 1)) +']' END ELSE CASE COALESCE(ImportSource, @DefaultImportSource) WHEN 'B' THEN '[TALSATIX]' WHEN 'C' THEN '[CSV]' WHEN 'M' THEN '[MIS]' WHEN 'X' THEN '[MANUAL]' ELSE '[MIS]' END END AS Source, 
				COALESCE(MISId, '')
        FROM    (SELECT  DISTINCT StudentId
                FROM    LR_GroupMembers
                WHERE   GroupId = CAST(@EntityId AS int) AND COALESCE(PersonType, 'S')='S') Ids INNER JOIN Students ON
                    Ids.StudentId=Students.StudentId
        WHERE   (IsActive='Y' OR COALESCE(LessonActive, IsActive)='Y' OR COALESCE(CashlessActive, 'N')='Y') OR
                @ActiveOnly='N'
    END

    -- Load up group details
    UPDATE  #PersonDetails
    SET     #PersonDetails.GroupName = RegGroups.GroupName
    FROM    (SELECT  StudentId, GroupName
            FROM    LR_Groups INNER JOIN LR_GroupMembers ON
                        GroupType='R' AND
                        LR_Groups.GroupId = LR_GroupMembers.GroupId AND
                        COALESCE(PersonType, 'S')='S') RegGroups
    WHERE   PersonId = StudentId
END

IF @PersonType='T'
BEGIN
    SELECT 	@IPinRegistration = sValue
    FROM	SystemVariables
    WHERE	Parameter = 'DefStaffIPinReg'
    
	IF @EntityTypeId='ID'
	BEGIN
		-- Load single staff
		INSERT INTO #PersonDetails
        (PersonId, PersonType, LastName, FirstName, Active, Title, Username, Source, MISId)
        SELECT  StaffId, 'T', RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, '')),				
				CASE	WHEN COALESCE(IsActive, 'N')='Y' THEN 'Active'
						WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN 'Cashless'
						WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(UMFutureStaff, 'N')='Y' THEN 'Future'
						ELSE 'Left'
				END, 
				COALESCE(Title, ''), COALESCE(Username, ''), 				
				CASE WHEN COALESCE(ImportSource, @DefaultImportSource)='M' THEN CASE WHEN (SELECT COUNT(*) FROM MIS_System)=1 THEN '[MIS]' ELSE '[' + (SELECT Abbrev FROM MIS_System WHERE MIS_System.MISSystemId=COALESCE(LR_Staff.MISSystemId, 1)) +']' END ELSE CASE COALESCE(ImportSource, @DefaultImportSource) WHEN 'B' THEN '[TALSATIX]' WHEN 'C' THEN '[CSV]' WHEN 'M' THEN '[MIS]' WHEN 'X' THEN '[MANUAL]' ELSE '[MIS]' END END AS Source, 
				COALESCE(MISStaffId, '')
        FROM    LR_Staff INNER JOIN #StaffDetails ON LR_Staff.StaffId = #StaffDetails.UMStaffId
        WHERE   StaffId = CAST(@EntityId AS int)
	END
    ELSE IF @EntityTypeId='ALL'
    BEGIN
        -- All
        INSERT INTO #PersonDetails
        (PersonId, PersonType, LastName, FirstName, Active, Title, Username, Source, MISId)
        SELECT  StaffId, 'T', RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, '')),				
				CASE	WHEN COALESCE(IsActive, 'N')='Y' THEN 'Active'
						WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN 'Cashless'
						WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(UMFutureStaff, 'N')='Y' THEN 'Future'
						ELSE 'Left'
				END, 
				COALESCE(Title, ''), COALESCE(Username, ''), 				
				CASE WHEN COALESCE(ImportSource, @DefaultImportSource)='M' THEN CASE WHEN (SELECT COUNT(*) FROM MIS_System)=1 THEN '[MIS]' ELSE '[' + (SELECT Abbrev FROM MIS_System WHERE MIS_System.MISSystemId=COALESCE(LR_Staff.MISSystemId, 1)) +']' END ELSE CASE COALESCE(ImportSource, @DefaultImportSource) WHEN 'B' THEN '[TALSATIX]' WHEN 'C' THEN '[CSV]' WHEN 'M' THEN '[MIS]' WHEN 'X' THEN '[MANUAL]' ELSE '[MIS]' END END AS Source, 
				COALESCE(MISStaffId, '')
        FROM    LR_Staff INNER JOIN #StaffDetails ON LR_Staff.StaffId = #StaffDetails.UMStaffId
        WHERE   IsActive = 'Y' OR COALESCE(CashlessActive, 'N') = 'Y' OR
                @ActiveOnly = 'N'
    END
    ELSE IF @EntityTypeId='TYPE'
    BEGIN
        -- teaching/support staff
        INSERT INTO #PersonDetails
        (PersonId, PersonType, LastName, FirstName, Active, Title, Username, Source, MISId)
        SELECT  StaffId, 'T', RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, '')),				
				CASE	WHEN COALESCE(IsActive, 'N')='Y' THEN 'Active'
						WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN 'Cashless'
						WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(UMFutureStaff, 'N')='Y' THEN 'Future'
						ELSE 'Left'
				END, 
				COALESCE(Title, ''), COALESCE(Username, ''), 				
				CASE WHEN COALESCE(ImportSource, @DefaultImportSource)='M' THEN CASE WHEN (SELECT COUNT(*) FROM MIS_System)=1 THEN '[MIS]' ELSE '[' + (SELECT Abbrev FROM MIS_System WHERE MIS_System.MISSystemId=COALESCE(LR_Staff.MISSystemId, 1)) +']' END ELSE CASE COALESCE(ImportSource, @DefaultImportSource) WHEN 'B' THEN '[TALSATIX]' WHEN 'C' THEN '[CSV]' WHEN 'M' THEN '[MIS]' WHEN 'X' THEN '[MANUAL]' ELSE '[MIS]' END END AS Source, 
				COALESCE(MISStaffId, '')
        FROM    LR_Staff INNER JOIN #StaffDetails ON LR_Staff.StaffId = #StaffDetails.UMStaffId
        WHERE   COALESCE(TeachingStaff, 'Y')=@EntityId AND
                (IsActive = 'Y' OR COALESCE(CashlessActive, 'N') = 'Y' OR
                @ActiveOnly = 'N')
    END
    ELSE IF @EntityTypeId='ACCESSMETHOD'
    BEGIN
        -- access method
        INSERT INTO #PersonDetails
        (PersonId, PersonType, LastName, FirstName, Active, Title, Username, Source, MISId)
        SELECT  StaffId, 'T', RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, '')),				
				CASE	WHEN COALESCE(IsActive, 'N')='Y' THEN 'Active'
						WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN 'Cashless'
						WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(UMFutureStaff, 'N')='Y' THEN 'Future'
						ELSE 'Left'
				END, 
				COALESCE(Title, ''), COALESCE(Username, ''), 				
				CASE WHEN COALESCE(ImportSource, @DefaultImportSource)='M' THEN CASE WHEN (SELECT COUNT(*) FROM MIS_System)=1 THEN '[MIS]' ELSE '[' + (SELECT Abbrev FROM MIS_System WHERE MIS_System.MISSystemId=COALESCE(LR_Staff.MISSystemId, 1)) +']' END ELSE CASE COALESCE(ImportSource, @DefaultImportSource) WHEN 'B' THEN '[TALSATIX]' WHEN 'C' THEN '[CSV]' WHEN 'M' THEN '[MIS]' WHEN 'X' THEN '[MANUAL]' ELSE '[MIS]' END END AS Source, 
				COALESCE(MISStaffId, '')
        FROM    LR_Staff INNER JOIN #StaffDetails ON LR_Staff.StaffId = #StaffDetails.UMStaffId
        WHERE   (IsActive = 'Y' OR COALESCE(CashlessActive, 'N') = 'Y' OR
                @ActiveOnly = 'N') AND
                COALESCE(IPinRegistration, '') = @EntityId
    END
    ELSE
    BEGIN
        -- load up the group members
        INSERT INTO #PersonDetails
        (PersonId, PersonType, LastName, FirstName, Active, Title, Username, Source, MISId)
        SELECT  StaffId, 'T', RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, '')),				
				CASE	WHEN COALESCE(IsActive, 'N')='Y' THEN 'Active'
						WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN 'Cashless'
						WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(UMFutureStaff, 'N')='Y' THEN 'Future'
						ELSE 'Left'
				END, 
				COALESCE(Title, ''), COALESCE(Username, ''), 				
				CASE WHEN COALESCE(ImportSource, @DefaultImportSource)='M' THEN CASE WHEN (SELECT COUNT(*) FROM MIS_System)=1 THEN '[MIS]' ELSE '[' + (SELECT Abbrev FROM MIS_System WHERE MIS_System.MISSystemId=COALESCE(LR_Staff.MISSystemId, 1)) +']' END ELSE CASE COALESCE(ImportSource, @DefaultImportSource) WHEN 'B' THEN '[TALSATIX]' WHEN 'C' THEN '[CSV]' WHEN 'M' THEN '[MIS]' WHEN 'X' THEN '[MANUAL]' ELSE '[MIS]' END END AS Source, 
				COALESCE(MISStaffId, '')
        FROM    (SELECT  DISTINCT StudentId
                FROM    LR_GroupMembers
                WHERE   GroupId = CAST(@EntityId AS int) AND COALESCE(PersonType, 'S')='T') Ids INNER JOIN LR_Staff ON
                    StudentId = StaffId INNER JOIN #StaffDetails ON LR_Staff.StaffId = #StaffDetails.UMStaffId
        WHERE   IsActive = 'Y' OR COALESCE(CashlessActive, 'N') = 'Y' OR
                @ActiveOnly = 'N'
    END
END

IF @PersonType='V'
BEGIN
    SELECT 	@IPinRegistration = sValue
    FROM	SystemVariables
    WHERE	Parameter = 'DefVisitorIPinReg'

	IF @EntityTypeId='ID'
	BEGIN
		-- load single visitor
		INSERT INTO #PersonDetails
        (PersonId, PersonType, LastName, FirstName, Active, Title, GroupName, VisitorType)
        SELECT  VisitorId, 'V', RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, '')), 
				CASE WHEN ResolvedActive='Y' THEN 'Active' ELSE 'Inactive' END, 
				COALESCE(Title, ''), COALESCE(Organisation, ''), COALESCE(TypeDescription, 'Unspecified')
        FROM    dbo.ResolvedVisitors(@Today) Visitors LEFT OUTER JOIN VisitorTypes ON
                    COALESCE(VisitorType, 0)=VisitorTypes.VisitorTypeId
        WHERE   Visitors.VisitorId = CAST(@EntityId AS int)
	END
    ELSE IF @EntityTypeId='ALL'
    BEGIN
        -- all
        INSERT INTO #PersonDetails
        (PersonId, PersonType, LastName, FirstName, Active, Title, GroupName, VisitorType)
        SELECT  VisitorId, 'V', RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, '')), 
				CASE WHEN ResolvedActive='Y' THEN 'Active' ELSE 'Inactive' END, 
				COALESCE(Title, ''), COALESCE(Organisation, ''), COALESCE(TypeDescription, 'Unspecified')
        FROM    dbo.ResolvedVisitors(@Today) Visitors LEFT OUTER JOIN VisitorTypes ON
                    COALESCE(VisitorType, 0)=VisitorTypes.VisitorTypeId
        WHERE   ResolvedActive='Y' OR
                @ActiveOnly='N'
    END
    ELSE IF @EntityTypeId='TYPE'
    BEGIN
        -- visitor type
        INSERT INTO #PersonDetails
        (PersonId, PersonType, LastName, FirstName, Active, Title, GroupName, VisitorType)
        SELECT  VisitorId, 'V', RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, '')), 
				CASE WHEN ResolvedActive='Y' THEN 'Active' ELSE 'Inactive' END, 
				COALESCE(Title, ''), COALESCE(Organisation, ''), COALESCE(TypeDescription, 'Unspecified')
        FROM    dbo.ResolvedVisitors(@Today) Visitors LEFT OUTER JOIN VisitorTypes ON
                    COALESCE(VisitorType, 0)=VisitorTypes.VisitorTypeId
        WHERE   COALESCE(VisitorType, 0) = CAST(@EntityId AS int) AND
                (ResolvedActive='Y' OR
                @ActiveOnly='N')
    END
    ELSE IF @EntityTypeId='ORG'
    BEGIN
        -- organisation
        INSERT INTO #PersonDetails
        (PersonId, PersonType, LastName, FirstName, Active, Title, GroupName, VisitorType)
        SELECT  VisitorId, 'V', RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, '')), 
				CASE WHEN ResolvedActive='Y' THEN 'Active' ELSE 'Inactive' END, 
				COALESCE(Title, ''), COALESCE(Organisation, ''), COALESCE(TypeDescription, 'Unspecified')
        FROM    dbo.ResolvedVisitors(@Today) Visitors LEFT OUTER JOIN VisitorTypes ON
                    COALESCE(VisitorType, 0)=VisitorTypes.VisitorTypeId
        WHERE   UPPER(COALESCE(Organisation, '')) = UPPER(@EntityId) AND
                (ResolvedActive='Y' OR
                @ActiveOnly='N')
    END
    ELSE IF @EntityTypeId='ACCESSMETHOD'
    BEGIN
        -- access method
        INSERT INTO #PersonDetails
        (PersonId, PersonType, LastName, FirstName, Active, Title, GroupName, VisitorType)
        SELECT  Visitors.VisitorId, 'V', RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, '')), 
				CASE WHEN ResolvedActive='Y' THEN 'Active' ELSE 'Inactive' END, 
				COALESCE(Title, ''), COALESCE(Organisation, ''), COALESCE(TypeDescription, 'Unspecified')
        FROM    dbo.ResolvedVisitors(@Today) Visitors INNER JOIN (SELECT VisitorId, IPinEnabled AS IPinRegistration FROM ACCESS_Visitor) AV ON Visitors.VisitorId=AV.VisitorId LEFT OUTER JOIN VisitorTypes ON
                    COALESCE(VisitorType, 0)=VisitorTypes.VisitorTypeId
        WHERE   (ResolvedActive='Y' OR
                @ActiveOnly='N') AND
                COALESCE(IPinRegistration, '') = @EntityId
    END
END

-- Update any bio details
UPDATE  #PersonDetails
SET     BioExists = CASE WHEN EXISTS (SELECT 1 FROM BiometricTemplates WHERE #PersonDetails.PersonType=BiometricTemplates.PersonType AND #PersonDetails.PersonId=BiometricTemplates.PersonId) THEN 1 ELSE 0 END

-- Update Student details about Pins/Card/Bio/Photo
UPDATE  #PersonDetails
SET     #PersonDetails.PinExists = CASE WHEN NULLIF(IPin, '') IS NULL THEN 0 ELSE 1 END,
        --#PersonDetails.CardExists = CASE WHEN COALESCE(NULLIF(CardSerialNb, ''), NULLIF(CardSerialNb2, '')) IS NULL THEN 0 ELSE 1 END,
        #PersonDetails.BioStatus = CASE WHEN @PFAEnabled='Y' AND COALESCE(Students.BioConsent, 'N')='N' THEN 'X' ELSE NULL END,
        #PersonDetails.AccessMethod = COALESCE(IPinRegistration, @IPinRegistration),
        #PersonDetails.PhotoStatus = CASE WHEN Photo IS NULL THEN 'N' ELSE 'Y' END
FROM    Students
WHERE   PersonType='S' AND PersonId=StudentId

SET @SQL = 'UPDATE  #PersonDetails SET #PersonDetails.CardExists = CASE WHEN COALESCE(NULLIF(CardSerialNb, ''''), ' +
        CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Students' AND COLUMN_NAME='CardSerialNb2') THEN 'NULLIF(CardSerialNb2, '''')' ELSE 'NULL' END +
        ') IS NULL THEN 0 ELSE 1 END FROM Students WHERE PersonType=''S'' AND PersonId=StudentId'
EXEC(@SQL)

-- Update Staff details about Pins/Card/Bio/Photo
UPDATE  #PersonDetails
SET     #PersonDetails.PinExists = CASE WHEN NULLIF(IPin, '') IS NULL THEN 0 ELSE 1 END,
        --#PersonDetails.CardExists = CASE WHEN COALESCE(NULLIF(CardSerialNb, ''), NULLIF(CardSerialNb2, '')) IS NULL THEN 0 ELSE 1 END,
        #PersonDetails.AccessMethod = COALESCE(IPinRegistration, @IPinRegistration),
        #PersonDetails.PhotoStatus = CASE WHEN Photo IS NULL THEN 'N' ELSE 'Y' END
FROM    LR_Staff
WHERE   PersonType='T' AND PersonId=StaffId

SET @SQL = 'UPDATE  #PersonDetails SET #PersonDetails.CardExists = CASE WHEN COALESCE(NULLIF(CardSerialNb, ''''), ' +
        CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='LR_Staff' AND COLUMN_NAME='CardSerialNb2') THEN 'NULLIF(CardSerialNb2, '''')' ELSE 'NULL' END +
        ') IS NULL THEN 0 ELSE 1 END FROM LR_Staff WHERE PersonType=''T'' AND PersonId=StaffId'
EXEC(@SQL)

-- Update Visitor details about Pins/Card/Bio/Photo
UPDATE  #PersonDetails
SET     #PersonDetails.PinExists = CASE WHEN NULLIF(IPin, '') IS NULL THEN 0 ELSE 1 END,
        --#PersonDetails.CardExists = CASE WHEN COALESCE(NULLIF(CardSerialNb, ''), NULLIF(CardSerialNb2, '')) IS NULL THEN 0 ELSE 1 END,
        #PersonDetails.AccessMethod = COALESCE(IPinEnabled, @IPinRegistration),
        #PersonDetails.PhotoStatus = CASE WHEN Photo IS NULL THEN 'N' ELSE 'Y' END
FROM    ACCESS_Visitor
WHERE   PersonType='V' AND PersonId=VisitorId

SET @SQL = 'UPDATE  #PersonDetails SET #PersonDetails.CardExists = CASE WHEN COALESCE(NULLIF(CardSerialNb, ''''), ' +
        CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ACCESS_Visitor' AND COLUMN_NAME='CardSerialNb2') THEN 'NULLIF(CardSerialNb2, '''')' ELSE 'NULL' END +
        ') IS NULL THEN 0 ELSE 1 END FROM ACCESS_Visitor WHERE PersonType=''V'' AND PersonId=VisitorId'
EXEC(@SQL)

-- Set statuses
UPDATE  #PersonDetails
SET     PinStatus = CASE WHEN PinExists=1 THEN CASE WHEN PinEnabled=1 THEN 'Y' ELSE 'D' END ELSE 'N' END,
        CardStatus = CASE WHEN CardExists=1 THEN CASE WHEN CardEnabled=1 THEN 'Y' ELSE 'D' END ELSE 'N' END,
        BioStatus = COALESCE(BioStatus, CASE WHEN BioExists=1 THEN CASE WHEN BioEnabled=1 THEN 'Y' ELSE 'D' END ELSE 'N' END)
FROM    AccessMethods
WHERE   #PersonDetails.AccessMethod = AccessMethods.AccessCode

-- Set upgraded matching mode if configured
IF @MixedMode='Y'
BEGIN
    UPDATE  #PersonDetails
    SET     BioStatus = 'U'
    FROM    
    (SELECT PersonId AS tPersonId, PersonType AS tPersonType
    FROM    BiometricTemplates
    WHERE   [Type] = @MatchingMode) NewTemplates
    WHERE   BioStatus = 'Y' AND
            PersonId = tPersonId AND
            PersonType = tPersonType
END

SELECT  PersonId,
        PersonType,
        COALESCE(LastName, '') AS LastName,
        COALESCE(FirstName, '') AS FirstName,
        COALESCE(Active, '') AS Active,
        COALESCE(Title, '') AS Title,
        COALESCE(Username, '') AS Username,
        COALESCE(NCYear, '') AS NCYear,
        COALESCE(GroupName, '') AS GroupName,
        COALESCE(VisitorType, '') AS VisitorType,
        COALESCE(Source, '') AS Source,
        COALESCE(MISId, '') AS MISId,
        COALESCE(PhotoStatus, 'N') AS PhotoStatus,
        COALESCE(BioStatus, 'N') AS BioStatus,        
        COALESCE(CardStatus, 'N') AS CardStatus,
        COALESCE(PinStatus, 'N') AS PinStatus
FROM    #PersonDetails
ORDER BY LastName, FirstName

DROP TABLE #PersonDetails
DROP TABLE #StaffDetails";
            }
            else if (SProcName.Equals("UM_AccessDetails", StringComparison.CurrentCultureIgnoreCase))
            {
                // S, T or V; any other code returns no result set, since every SELECT sits inside
                // a type branch.
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                // 0 asks for defaults to seed a new-person form; a non-zero id that matches no row
                // returns zero rows.
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);
                // Returns the identification settings for one person. PinLength comes from the
                // per-type setting, falling back to 4, 4 or 6 when sValue is NULL. CardLength is
                // the declared maximum length of that table's CardSerialNb column, and Card2 reads
                // CardSerialNb2 through dynamic SQL only where the column exists. For students
                // Active is 'Y', 'G' (off roll but lesson-active) or 'N', the same codes
                // UM_SaveStudentDetails accepts. Staff get the stored IsActive and visitors
                // IsActive defaulting to 'N'. BioConsent is 'Y' except for students under PFA,
                // where a new student starts at 'N'.
                retVal.CommandText = @"-- PseudoProcedure [dbo].[UM_AccessDetails] 
/*
DECLARE @PersonType char(1)
DECLARE @PersonId int

SET @PersonType='S'
SET @PersonId=12802
*/
SET DATEFORMAT DMY
DECLARE @Today nvarchar(10)
SET @Today = CONVERT(nvarchar, GetDate(), 103)

DECLARE @IPinLength INT
DECLARE @CardLength INT
DECLARE @DefAccessMethod char(1)

DECLARE @PFAEnabled char(1)
DECLARE @CashlessEnabled char(1)

SELECT	@PFAEnabled = COALESCE(sValue, 'N')
FROM	SystemVariables
WHERE	Parameter = 'PFA_Enabled'

SELECT	@CashlessEnabled = COALESCE(sValue, 'N')
FROM	SystemVariables
WHERE	Parameter='CashlessCatering'

DECLARE @SQL nvarchar(4000)
CREATE TABLE #UMDetails (UMPersonId int, UMCardSerialNb2 nvarchar(20) COLLATE DATABASE_DEFAULT, UMFutureStaff char(1) COLLATE DATABASE_DEFAULT)

IF @PersonType='S'
BEGIN
    SELECT @CardLength = CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Students' AND COLUMN_NAME='CardSerialNb'

    SET @SQL = 'SELECT StudentId, ' +
                    CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Students' AND COLUMN_NAME='CardSerialNb2') THEN 'CardSerialNb2' ELSE 'NULL' END +
                    ', NULL FROM Students'

    INSERT INTO #UMDetails
    EXEC(@SQL)

    SELECT  @IPinLength = CAST(COALESCE(sValue, '4') AS int)
    FROM    SystemVariables
    WHERE   Parameter = 'StudentIPinLength'

    SELECT  @DefAccessMethod = sValue
    FROM    SystemVariables
    WHERE   Parameter = 'DefIPinReg'    

	IF @PersonId=0
	BEGIN
		-- Return defaults for new student
		SELECT  @PersonType AS PersonType, @PersonId AS PersonId, CASE WHEN @PFAEnabled='Y' THEN 'N' ELSE 'Y' END AS BioConsent, '' AS Pin, '' AS Card1, '' AS Card2, '' AS Username,
				'Y' AS Active, 
				NULL AS [Status],
				NULL AS AccessMethod, @IPinLength AS PinLength, @CardLength AS CardLength, @DefAccessMethod AS DefaultAccessMethod, NULL AS Photo
	END
	ELSE
	BEGIN
		SELECT  @PersonType AS PersonType, @PersonId AS PersonId, CASE WHEN @PFAEnabled='Y' THEN COALESCE(BioConsent, 'N') ELSE 'Y' END AS BioConsent, COALESCE(IPin, '') AS Pin, COALESCE(CardSerialNb, '') AS Card1, COALESCE(UMCardSerialNb2, '') AS Card2, COALESCE(Username, '') AS Username,
				CASE WHEN COALESCE(IsActive, 'N')='Y' THEN 'Y' WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(LessonActive, IsActive)='Y' THEN 'G' ELSE 'N' END AS Active, 
				CASE	WHEN IsActive='Y' THEN NULL 
						WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='Y' THEN NULL
						WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN 'Cashless'
						WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(PreAdmission, 'N')='Y' THEN 'Future'
						ELSE 'Left'
				END AS [Status],
				IPinRegistration AS AccessMethod, @IPinLength AS PinLength, @CardLength AS CardLength, @DefAccessMethod AS DefaultAccessMethod, Photo
		FROM    Students INNER JOIN #UMDetails ON StudentId = UMPersonId
		WHERE   @PersonId=StudentId    
	END
END
ELSE IF @PersonType='T'
BEGIN
    SELECT @CardLength = CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='LR_Staff' AND COLUMN_NAME='CardSerialNb'

    SET @SQL = 'SELECT StaffId, ' +
                    CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='LR_Staff' AND COLUMN_NAME='CardSerialNb2') THEN 'CardSerialNb2' ELSE 'NULL' END +
                    ', ' +
                    CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='LR_Staff' AND COLUMN_NAME='FutureStaff') THEN 'FutureStaff' ELSE 'NULL' END +
                    ' FROM LR_Staff'

    INSERT INTO #UMDetails
    EXEC(@SQL)

    SELECT  @IPinLength = CAST(COALESCE(sValue, '4') AS int)
    FROM    SystemVariables
    WHERE   Parameter = 'StaffIPinLength'

    SELECT  @DefAccessMethod = sValue
    FROM    SystemVariables
    WHERE   Parameter = 'DefStaffIPinReg'

	IF @PersonId=0
	BEGIN
		-- Return defaults for new staff
		SELECT  @PersonType AS PersonType, @PersonId AS PersonId, 'Y' AS BioConsent, '' AS Pin, '' AS Card1, '' AS Card2, '' AS Username,
				'Y' AS Active,
				NULL AS [Status],
				NULL AS AccessMethod, @IPinLength AS PinLength, @CardLength AS CardLength, @DefAccessMethod AS DefaultAccessMethod, NULL AS Photo
	END
	ELSE
	BEGIN
		SELECT  @PersonType AS PersonType, @PersonId AS PersonId, 'Y' AS BioConsent, COALESCE(IPin, '') AS Pin, COALESCE(CardSerialNb, '') AS Card1, COALESCE(UMCardSerialNb2, '') AS Card2, COALESCE(Username, '') AS Username,
				IsActive AS Active,
				CASE	WHEN COALESCE(IsActive, 'N')='Y' THEN NULL
						WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN 'Cashless'
						WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(UMFutureStaff, 'N')='Y' THEN 'Future'
						ELSE 'Left'
				END AS [Status],
				IPinRegistration AS AccessMethod, @IPinLength AS PinLength, @CardLength AS CardLength, @DefAccessMethod AS DefaultAccessMethod, Photo
		FROM    LR_Staff INNER JOIN #UMDetails ON StaffId = UMPersonId
		WHERE   @PersonId=StaffId    
	END
END
ELSE IF @PersonType='V'
BEGIN
    SELECT @CardLength = CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ACCESS_Visitor' AND COLUMN_NAME='CardSerialNb'

    SET @SQL = 'SELECT VisitorId, ' +
                    CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ACCESS_Visitor' AND COLUMN_NAME='CardSerialNb2') THEN 'CardSerialNb2' ELSE 'NULL' END +
                    ', NULL FROM ACCESS_Visitor'

    INSERT INTO #UMDetails
    EXEC(@SQL)

    SELECT  @IPinLength = CAST(COALESCE(sValue, '6') AS int)
    FROM    SystemVariables
    WHERE   Parameter = 'VisitorIPinLength'

    SELECT  @DefAccessMethod = sValue
    FROM    SystemVariables
    WHERE   Parameter = 'DefVisitorIPinReg'    

	IF @PersonId=0
	BEGIN
		-- Return defaults for new visitor
		SELECT  @PersonType AS PersonType, @PersonId AS PersonId, 'Y' AS BioConsent, '' AS Pin, '' AS Card1, '' AS Card2, '' AS Username, 
				'Y' AS Active, 
				NULL AS [Status],
				NULL AS AccessMethod, @IPinLength AS PinLength, @CardLength AS CardLength, @DefAccessMethod AS DefaultAccessMethod, NULL AS Photo    
	END
	ELSE
	BEGIN
		SELECT  @PersonType AS PersonType, @PersonId AS PersonId, 'Y' AS BioConsent, COALESCE(IPin, '') AS Pin, COALESCE(CardSerialNb, '') AS Card1, COALESCE(UMCardSerialNb2, '') AS Card2, '' AS Username, 
				COALESCE(IsActive, 'N') AS Active, 
				CASE WHEN ResolvedActive='Y' THEN NULL ELSE 'Inactive' END AS [Status],
				IPinEnabled AS AccessMethod, @IPinLength AS PinLength, @CardLength AS CardLength, @DefAccessMethod AS DefaultAccessMethod, Photo    
		FROM    (SELECT  VisitorId, ResolvedActive
				FROM    dbo.ResolvedVisitors(@Today)
				WHERE   @PersonId=VisitorId) Visitor INNER JOIN ACCESS_Visitor ON 
					Visitor.VisitorId=ACCESS_Visitor.VisitorId INNER JOIN #UMDetails ON ACCESS_Visitor.VisitorId = UMPersonId
	END
END

DROP TABLE #UMDetails";
            }
            else if (SProcName.Equals("UM_IdentDetails", StringComparison.CurrentCultureIgnoreCase))
            {
                // S, T or V; the code selects both the default access-method setting and the
                // person table consulted.
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                // 0 reports statuses for a person not yet saved. No person row matches, so the
                // exists flags stay 0, and under PFA a new student's BioStatus is 'X'.
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);
                // Returns one row of BioStatus, CardStatus and PinStatus using the UM_FilterSearch
                // codes. With MatchingMode 'SG' and EnrolNTinSGMode 'Y', mixed mode is on with
                // mode 'NT'. Otherwise the Code whose TypeId equals the largest
                // (MatchingMode_Enrol AND TypeId) is chosen: a mask of 6 over TypeIds 1, 2 and 4
                // gives 0, 2 and 4, so TypeId 4 is picked. UpgradedMatchingMode then decides mixed
                // mode. The seed row is inserted only if the type's default access setting exists,
                // so without it the result is empty. CardExists also checks CardSerialNb2 where
                // that column exists.
                retVal.CommandText = @"-- PseudoProcedure [dbo].[UM_IdentDetails] 
/*
DECLARE @PersonType char(1)
DECLARE @PersonId int

SET @PersonType='S'
SET @PersonId=12802
*/
DECLARE @PFAEnabled char(1)
DECLARE @CashlessEnabled char(1)

SELECT	@PFAEnabled = COALESCE(sValue, 'N')
FROM	SystemVariables
WHERE	Parameter = 'PFA_Enabled'

SELECT	@CashlessEnabled = COALESCE(sValue, 'N')
FROM	SystemVariables
WHERE	Parameter='CashlessCatering'

DECLARE @MatchingMode nvarchar(10)
DECLARE @MatchingModes int

SELECT	@MatchingMode = sValue
FROM	SystemVariables
WHERE	Parameter = 'MatchingMode'

SELECT	@MatchingModes = CAST(sValue AS int)
FROM	SystemVariables
WHERE	Parameter = 'MatchingMode_Enrol'

DECLARE @MixedMode char(1)
SET		@MixedMode = 'N'

IF @MatchingMode = 'SG'
BEGIN
	-- Check for EnrolNTinSGMode
	SELECT	@MixedMode = sValue
	FROM	SystemVariables
	WHERE	Parameter = 'EnrolNTinSGMode'
	
	-- If we are enrolling NT in SG mode return information based on NT
	IF @MixedMode = 'Y'
		SET @MatchingMode = 'NT'
END

IF @MixedMode = 'N'
BEGIN
	-- Check for highest upgraded matching mode
	SELECT	@MatchingMode = Code
	FROM	BiometricTemplateTypes
	WHERE	EXISTS (SELECT	1
					FROM
					(SELECT	MAX(@MatchingModes & TypeId) AS UpperMatchingMode
					FROM	BiometricTemplateTypes) Upgraded
					WHERE	TypeId = UpperMatchingMode)

	-- Check for UpgradedMatchingMode				
	SELECT	@MixedMode = sValue
	FROM	SystemVariables
	WHERE	Parameter = 'UpgradedMatchingMode'
END

DECLARE @SQL nvarchar(4000)

-- Work out ident statuses
CREATE TABLE #PersonDetails (   PersonId int,
                                PersonType char(1) COLLATE DATABASE_DEFAULT,
                                AccessMethod char(1) COLLATE DATABASE_DEFAULT,
                                BioExists bit,
                                BioStatus nvarchar(1) COLLATE DATABASE_DEFAULT,
                                CardExists bit,
                                CardStatus nvarchar(1) COLLATE DATABASE_DEFAULT,                                
                                PinExists bit,
                                PinStatus nvarchar(1) COLLATE DATABASE_DEFAULT                                
                            )

INSERT INTO #PersonDetails
(PersonId, PersonType, AccessMethod, BioExists, CardExists, PinExists, BioStatus)
SELECT  @PersonId, @PersonType, sValue, 0, 0, 0, CASE WHEN @PersonType='S' AND @PersonId=0 AND @PFAEnabled='Y' THEN 'X' ELSE NULL END
FROM    SystemVariables
WHERE   (@PersonType='S' AND Parameter='DefIPinReg') OR
        (@PersonType='T' AND Parameter='DefStaffIPinReg') OR
        (@PersonType='V' AND Parameter='DefVisitorIPinReg')

-- Update any bio details
UPDATE  #PersonDetails
SET     BioExists = CASE WHEN EXISTS (SELECT 1 FROM BiometricTemplates WHERE #PersonDetails.PersonType=BiometricTemplates.PersonType AND #PersonDetails.PersonId=BiometricTemplates.PersonId) THEN 1 ELSE 0 END

IF @PersonType='S'
BEGIN
    -- Update Student details about Pins/Card/Bio
    UPDATE  #PersonDetails
    SET     #PersonDetails.PinExists = CASE WHEN NULLIF(IPin, '') IS NULL THEN 0 ELSE 1 END,        
            #PersonDetails.BioStatus = CASE WHEN @PFAEnabled='Y' AND COALESCE(Students.BioConsent, 'N')='N' THEN 'X' ELSE NULL END,
            #PersonDetails.AccessMethod = COALESCE(IPinRegistration, AccessMethod)
    FROM    Students
    WHERE   PersonType='S' AND PersonId=StudentId

    SET @SQL = 'UPDATE  #PersonDetails SET #PersonDetails.CardExists = CASE WHEN COALESCE(NULLIF(CardSerialNb, ''''), ' +
            CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Students' AND COLUMN_NAME='CardSerialNb2') THEN 'NULLIF(CardSerialNb2, '''')' ELSE 'NULL' END +
            ') IS NULL THEN 0 ELSE 1 END FROM Students WHERE PersonType=''S'' AND PersonId=StudentId'
    EXEC(@SQL)
END
ELSE IF @PersonType='T'
BEGIN
    -- Update Staff details about Pins/Card/Bio
    UPDATE  #PersonDetails
    SET     #PersonDetails.PinExists = CASE WHEN NULLIF(IPin, '') IS NULL THEN 0 ELSE 1 END,
            #PersonDetails.AccessMethod = COALESCE(IPinRegistration, AccessMethod)            
    FROM    LR_Staff
    WHERE   PersonType='T' AND PersonId=StaffId

    SET @SQL = 'UPDATE  #PersonDetails SET #PersonDetails.CardExists = CASE WHEN COALESCE(NULLIF(CardSerialNb, ''''), ' +
            CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='LR_Staff' AND COLUMN_NAME='CardSerialNb2') THEN 'NULLIF(CardSerialNb2, '''')' ELSE 'NULL' END +
            ') IS NULL THEN 0 ELSE 1 END FROM LR_Staff WHERE PersonType=''T'' AND PersonId=StaffId'
    EXEC(@SQL)
END
ELSE IF @PersonType='V'
BEGIN
    -- Update Visitor details about Pins/Card/Bio
    UPDATE  #PersonDetails
    SET     #PersonDetails.PinExists = CASE WHEN NULLIF(IPin, '') IS NULL THEN 0 ELSE 1 END,            
            #PersonDetails.AccessMethod = COALESCE(IPinEnabled, AccessMethod)
    FROM    ACCESS_Visitor
    WHERE   PersonType='V' AND PersonId=VisitorId

    SET @SQL = 'UPDATE  #PersonDetails SET #PersonDetails.CardExists = CASE WHEN COALESCE(NULLIF(CardSerialNb, ''''), ' +
            CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ACCESS_Visitor' AND COLUMN_NAME='CardSerialNb2') THEN 'NULLIF(CardSerialNb2, '''')' ELSE 'NULL' END +
            ') IS NULL THEN 0 ELSE 1 END FROM ACCESS_Visitor WHERE PersonType=''V'' AND PersonId=VisitorId'
    EXEC(@SQL)
END

-- Set statuses
UPDATE  #PersonDetails
SET     PinStatus = CASE WHEN PinExists=1 THEN CASE WHEN PinEnabled=1 THEN 'Y' ELSE 'D' END ELSE 'N' END,
        CardStatus = CASE WHEN CardExists=1 THEN CASE WHEN CardEnabled=1 THEN 'Y' ELSE 'D' END ELSE 'N' END,
        BioStatus = COALESCE(BioStatus, CASE WHEN BioExists=1 THEN CASE WHEN BioEnabled=1 THEN 'Y' ELSE 'D' END ELSE 'N' END)
FROM    AccessMethods
WHERE   #PersonDetails.AccessMethod = AccessMethods.AccessCode

-- Set upgraded matching mode if configured
IF @MixedMode='Y'
BEGIN
    UPDATE  #PersonDetails
    SET     BioStatus = 'U'
    FROM    
    (SELECT PersonId AS tPersonId, PersonType AS tPersonType
    FROM    BiometricTemplates
    WHERE   [Type] = @MatchingMode) NewTemplates
    WHERE   BioStatus = 'Y' AND
            PersonId = tPersonId AND
            PersonType = tPersonType
END

SELECT  BioStatus, CardStatus, PinStatus
FROM    #PersonDetails

DROP TABLE #PersonDetails";
            }
            else if (SProcName.Equals("UM_UDFDetails", StringComparison.CurrentCultureIgnoreCase))
            {
                // Chooses the UDFField definitions to list; only those with Visible 'Y' and this
                // PersonType appear.
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                // Whose values are read; a person with no stored values still gets every visible
                // label, with an empty value.
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);
                // Lists user-defined fields for one person, one row per visible definition,
                // ordered by label. For each field a statement is built with the field name as a
                // column name wrapped by QUOTENAME, because a column name cannot be a parameter.
                // The person id, type and field name travel as sp_executesql parameters. The
                // column value is cast to nvarchar(255) and copied into the working table, and a
                // NULL or missing value comes back as ''. The cursor is declared LOCAL, so its
                // name is scoped to this batch.
                retVal.CommandText = @"-- PseudoProcedure[UM_UDFDetails] 
/*
DECLARE @PersonType char(1)
DECLARE @PersonId int
SET @PersonType='T'
SET @PersonId=1
*/
CREATE TABLE #UDFValues (UDFLabel nvarchar(50) COLLATE DATABASE_DEFAULT, UDFField nvarchar(25) COLLATE DATABASE_DEFAULT, UDFValue nvarchar(255) COLLATE DATABASE_DEFAULT)

INSERT INTO #UDFValues
(UDFLabel, UDFField)
SELECT	UDFLabel, UDFField
FROM	UDFField
WHERE	Visible = 'Y' AND PersonType = @PersonType

DECLARE @UDFField nvarchar(25)
DECLARE @SQL nvarchar(4000)

DECLARE UDFCURSOR CURSOR LOCAL FOR SELECT	UDFField
								   FROM		#UDFValues

OPEN UDFCURSOR

FETCH NEXT FROM UDFCURSOR INTO @UDFField

WHILE @@FETCH_STATUS=0
BEGIN
	SET @SQL = 'UPDATE #UDFValues SET UDFValue = CAST(' + QUOTENAME(@UDFField) + ' AS nvarchar(255)) FROM UDFValue WHERE PersonId=@PersonId AND PersonType=@PersonType AND UDFField=@UDFField'
	EXEC sp_executesql @SQL, N'@PersonId int, @PersonType char(1), @UDFField nvarchar(25)', @PersonId=@PersonId, @PersonType=@PersonType, @UDFField=@UDFField

	FETCH NEXT FROM UDFCURSOR INTO @UDFField
END

CLOSE UDFCURSOR

DEALLOCATE UDFCURSOR

SELECT	UDFLabel, COALESCE(UDFValue, '') AS UDFValue
FROM	#UDFValues
ORDER BY UDFLabel

DROP TABLE #UDFValues";
            }
            else if (SProcName.Equals("UM_BiometricDetails", StringComparison.CurrentCultureIgnoreCase))
            {
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);
                // Returns the stored templates for one person, highest TypeId first. Under PFA a
                // student's BioConsent gates the query: anything but 'Y' (NULL counts as 'N')
                // empties the derived table, so no templates come back even if they exist. Staff,
                // visitors, students with PFA off, and unknown student ids keep the preset 'Y';
                // for unknown ids, the assignment SELECT finds no row. Template types missing from
                // BiometricTemplateTypes are kept by the LEFT JOIN with TypeId 0 and sort last. A
                // NULL Digit is returned as -1.
                retVal.CommandText = @"-- PseudoProcedure[UM_BiometricDetails] 
/*
DECLARE @PersonType char(1)
DECLARE @PersonId int
SET @PersonType='T'
SET @PersonId=1
*/

DECLARE @PFAEnabled char(1)
DECLARE @BioConsent char(1)

SELECT	@PFAEnabled = COALESCE(sValue, 'N')
FROM	SystemVariables
WHERE	Parameter = 'PFA_Enabled'

SET @BioConsent = 'Y'

IF @PFAEnabled='Y' AND
    @PersonType='S'
BEGIN
    SELECT  @BioConsent = COALESCE(BioConsent, 'N')
    FROM    Students
    WHERE   StudentId = @PersonId
END

SELECT  [Type], COALESCE(TypeId, 0) AS TypeId, COALESCE(Digit, -1) AS Digit, EnrolledOn, [Size], Template
FROM
(SELECT  * 
FROM    BiometricTemplates
WHERE   PersonType = @PersonType AND
        PersonId = @PersonId AND
        @BioConsent='Y') Templates LEFT OUTER JOIN BiometricTemplateTypes ON
            Templates.[Type] = BiometricTemplateTypes.Code
ORDER BY COALESCE(TypeId, 0) DESC";
            }
            else if (SProcName.Equals("UM_StaffDetails", StringComparison.CurrentCultureIgnoreCase))
            {
                // 0 returns a blank form for a new staff member. The id is embedded in the dynamic
                // SQL through CAST to nvarchar, so only its integer text reaches that statement.
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);

                // Returns one staff member's editable details, or defaults when @PersonId is 0.
                // The default user-module level is DefStaffLRMCLevel, but it becomes 999 whenever
                // UserSecurity holds a 999 level. StaffCode and OnlinePaymentId are read through
                // dynamic SQL, so missing columns come back ''. Source is spelled out: an MIS
                // import reads 'MIS' with one MIS_System row and 'MIS: ' plus the Abbrev with
                // several, while 'X' reads 'Manually Created'. DefaultGroup is NULL when it names
                // no LR_Groups row. The level columns map to @UMAccess, @MealsAccess, @StaffAccess
                // and @TaskAccess in UM_SaveStaffDetails.
                retVal.CommandText = @"-- PseudoProcedure[UM_StaffDetails]
/*
DECLARE @PersonId int
SET @PersonId=0
*/
DECLARE @DefaultSecurityLevel INT
DECLARE @DefaultImportSource char(1)

SELECT  @DefaultSecurityLevel = CAST(sValue AS int)
FROM    SystemVariables
WHERE   Parameter='DefStaffLRMCLevel'

IF EXISTS (SELECT 1 FROM UserSecurity WHERE SecLevel=999)
BEGIN
    -- Db has No Access
    SET @DefaultSecurityLevel=999
END

SET @DefaultImportSource = 'X'

IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='ImportSources')
BEGIN
    -- From this DB version we assume MIS by default
    SET @DefaultImportSource = 'M'
END

CREATE TABLE #UMDetails (UMPersonId int, UMStaffCode nvarchar(10) COLLATE DATABASE_DEFAULT, UMOnlinePaymentId nvarchar(40) COLLATE DATABASE_DEFAULT)
DECLARE @SQL nvarchar(4000)
SET @SQL = 'SELECT StaffId, ' +
                CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='LR_Staff' AND COLUMN_NAME='StaffCode') THEN 'StaffCode' ELSE 'NULL' END +
                ', ' +
                CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='LR_Staff' AND COLUMN_NAME='OnlinePaymentId') THEN 'OnlinePaymentId' ELSE 'NULL' END +
                ' FROM LR_Staff WHERE StaffId=' + CAST(@PersonId AS nvarchar(10))

INSERT INTO #UMDetails
EXEC(@SQL)

IF @PersonId=0
BEGIN
	-- Return basic details for creation
		SELECT  '' AS LastName, '' AS FirstName, '' AS Title, '' AS Initials,
			'' AS MISStaffId, 
			'Manually Created' AS Source, 
			'' AS StaffCode, '' AS MISStaffId2,
			'' AS EmailAddress, 'Y' AS TeachingStaff, NULL AS DefaultGroup, '' AS OnlinePaymentId,
			@DefaultSecurityLevel AS UserModuleLevel, 'N' AS MealModuleLevel, 0 AS StaffModuleLevel, 'N' AS TaskSchedulerLevel
END
ELSE
BEGIN
	SELECT  COALESCE(RTRIM(LastName), '') AS LastName, COALESCE(RTRIM(FirstName), '') AS FirstName, COALESCE(Title, '') AS Title, COALESCE(Initials, '') AS Initials,
			COALESCE(MISStaffId, '') AS MISStaffId, 
			CASE WHEN COALESCE(ImportSource, @DefaultImportSource)='M' THEN CASE WHEN (SELECT COUNT(*) FROM MIS_System)=1 THEN CASE COALESCE(ImportSource, @DefaultImportSource) WHEN 'B' THEN 'TalsaTix' WHEN 'C' THEN 'CSV' WHEN 'M' THEN 'MIS' WHEN 'X' THEN 'Manually Created' ELSE 'MIS' END ELSE CASE COALESCE(ImportSource, @DefaultImportSource) WHEN 'B' THEN 'TalsaTix' WHEN 'C' THEN 'CSV' WHEN 'M' THEN 'MIS' WHEN 'X' THEN 'Manually Created' ELSE 'MIS' END + ': ' + (SELECT Abbrev FROM MIS_System WHERE MIS_System.MISSystemId=COALESCE(LR_Staff.MISSystemId, 1)) END ELSE CASE COALESCE(ImportSource, @DefaultImportSource) WHEN 'B' THEN 'TalsaTix' WHEN 'C' THEN 'CSV' WHEN 'M' THEN 'MIS' WHEN 'X' THEN 'Manually Created' ELSE 'MIS' END END AS Source, 
			COALESCE(UMStaffCode, '') AS StaffCode, COALESCE(MISStaffId2, '') AS MISStaffId2,
			COALESCE(EmailAddress, '') AS EmailAddress, COALESCE(TeachingStaff, 'Y') AS TeachingStaff, CASE WHEN NOT EXISTS (SELECT 1 FROM LR_Groups WHERE GroupId = COALESCE(DefaultGroup, 0)) THEN NULL ELSE DefaultGroup END AS DefaultGroup, COALESCE(UMOnlinePaymentId, '') AS OnlinePaymentId,
			COALESCE(SecurityLevel, @DefaultSecurityLevel) AS UserModuleLevel, COALESCE(AllowLunches, 'N') AS MealModuleLevel, COALESCE(StaffRegistration, 0) AS StaffModuleLevel, COALESCE(AllowTaskScheduler, 'N') AS TaskSchedulerLevel
	FROM    LR_Staff INNER JOIN #UMDetails ON StaffId=UMPersonId
	WHERE   StaffId = @PersonId
END

DROP TABLE #UMDetails";
            }
            else if (SProcName.Equals("UM_StudentDetails", StringComparison.CurrentCultureIgnoreCase))
            {
                // 0 returns a blank form for a new student; any other id is embedded in the
                // dynamic SQL through CAST, as in UM_StaffDetails.
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);

                // Returns one student's details, or defaults for 0. EnrolmentStatus and
                // FreeBreakfast come through dynamic SQL, so they read '' and 'N' where the
                // columns are absent. RegGroup is one registration GroupId (TOP 1). Age,
                // fractional years, becomes text. For 11.5, the whole years floor to 11 and
                // FLOOR(0.5*12) = 6 months, giving '11 years, 6 months'. 1.0 gives '1 year', 0.75
                // gives '9 months' with no comma because the whole years are 0, and NULL gives ''.
                retVal.CommandText = @"-- PseudoProcedure[UM_StudentDetails]
/*
DECLARE @PersonId int
SET @PersonId=0
*/
DECLARE @DefaultImportSource char(1)
SET @DefaultImportSource = 'X'

IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='ImportSources')
BEGIN
    -- From this DB version we assume MIS by default
    SET @DefaultImportSource = 'M'
END

CREATE TABLE #UMDetails (UMPersonId int, UMEnrolmentStatus char(1) COLLATE DATABASE_DEFAULT, UMFreeBreakfast char(1) COLLATE DATABASE_DEFAULT)
DECLARE @SQL nvarchar(4000)

SET @SQL = 'SELECT StudentId, ' +
                CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Students' AND COLUMN_NAME='EnrolmentStatus') THEN 'EnrolmentStatus' ELSE 'NULL' END +
                ', ' +
                CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Students' AND COLUMN_NAME='FreeBreakfast') THEN 'FreeBreakfast' ELSE 'NULL' END +
                ' FROM Students WHERE StudentId=' + CAST(@PersonId AS nvarchar(10))

INSERT INTO #UMDetails
EXEC(@SQL)

IF @PersonId=0
BEGIN
	-- return basic details for creation
	SELECT  '' AS LastName, '' AS FirstName, NULL AS [Year], 
			NULL AS RegGroup,
			'U' AS Gender, '' AS EnrolmentStatus, 
			'' AS MISId, 
			'Manually Created' AS Source, 
			'' AS UPN, '' AS AdmissionNo, NULL AS DateOfBirth,
			'' AS Age,
			'N' AS FSM, 'N' AS FSB
END
ELSE
BEGIN
	SELECT  COALESCE(RTRIM(LastName), '') AS LastName, COALESCE(RTRIM(FirstName), '') AS FirstName, [Year], 
			(SELECT  TOP 1 LR_GroupMembers.GroupId
			FROM    LR_GroupMembers INNER JOIN LR_Groups ON
						COALESCE(PersonType, 'S')='S' AND
						StudentId = @PersonId AND
						LR_Groups.GroupType='R' AND
						LR_Groups.GroupId = LR_GroupMembers.GroupId) AS RegGroup,
			COALESCE(Gender, 'U') AS Gender, COALESCE(UMEnrolmentStatus, '') AS EnrolmentStatus, 
			COALESCE(MISId, '') AS MISId, 
			CASE WHEN COALESCE(ImportSource, @DefaultImportSource)='M' THEN CASE WHEN (SELECT COUNT(*) FROM MIS_System)=1 THEN CASE COALESCE(ImportSource, @DefaultImportSource) WHEN 'B' THEN 'TalsaTix' WHEN 'C' THEN 'CSV' WHEN 'M' THEN 'MIS' WHEN 'X' THEN 'Manually Created' ELSE 'MIS' END ELSE CASE COALESCE(ImportSource, @DefaultImportSource) WHEN 'B' THEN 'TalsaTix' WHEN 'C' THEN 'CSV' WHEN 'M' THEN 'MIS' WHEN 'X' THEN 'Manually Created' ELSE 'MIS' END + ': ' + (SELECT Abbrev FROM MIS_System WHERE MIS_System.MISSystemId=COALESCE(Students.MISSystemId, 1)) END ELSE CASE COALESCE(ImportSource, @DefaultImportSource) WHEN 'B' THEN 'TalsaTix' WHEN 'C' THEN 'CSV' WHEN 'M' THEN 'MIS' WHEN 'X' THEN 'Manually Created' ELSE 'MIS' END END AS Source, 
			COALESCE(UPN, '') AS UPN, COALESCE(MISId2, '') AS AdmissionNo, DOB AS DateOfBirth,
			COALESCE(CASE FLOOR(Age) WHEN 0 THEN '' WHEN 1 THEN CAST(FLOOR(Age) AS nvarchar(10)) + ' year' ELSE CAST(FLOOR(Age) AS nvarchar(10)) + ' years' END+CASE WHEN FLOOR((Age - FLOOR(Age))*12)=0 OR FLOOR(Age)=0 THEN '' ELSE ', ' END + CASE FLOOR((Age - FLOOR(Age))*12) WHEN 0 THEN '' WHEN 1 THEN CAST(FLOOR((Age - FLOOR(Age))*12) AS nvarchar(10)) + ' month' ELSE CAST(FLOOR((Age - FLOOR(Age))*12) AS nvarchar(10)) + ' months' END, '') AS Age,
			COALESCE(FreeLunch, 'N') AS FSM, COALESCE(UMFreeBreakfast, 'N') AS FSB
	FROM    Students INNER JOIN #UMDetails ON StudentId = UMPersonId
	WHERE   StudentId = @PersonId
END

DROP TABLE #UMDetails";
            }
            else if (SProcName.Equals("UM_VisitorDetails", StringComparison.CurrentCultureIgnoreCase))
            {
                // 0 returns a blank visitor form (VisitorType 0, Gender 'U', DBSChecked 'N'); an
                // id matching no ACCESS_Visitor row returns zero rows.
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);
                // DBSChecked is read from the CRBChecked column, the same column
                // UM_SaveVisitorDetails writes it back to. Text fields are right-trimmed, while
                // ValidFrom and ValidTo are returned as stored and may be NULL.
                retVal.CommandText = @"-- PseudoProcedure[UM_VisitorDetails]
/*
DECLARE @PersonId int
SET @PersonId=0
*/
IF @PersonId=0
BEGIN
	-- return basic details for creation
	SELECT  '' AS LastName, '' AS FirstName, '' AS Title,
			NULL AS ValidFrom, NULL AS ValidTo, 0 AS VisitorType, 'U' AS Gender, 'N' AS DBSChecked, '' AS Organisation
END
ELSE
BEGIN
	SELECT  RTRIM(COALESCE(LastName, '')) AS LastName, RTRIM(COALESCE(FirstName, '')) AS FirstName, RTRIM(COALESCE(Title, '')) AS Title,
			ValidFrom, ValidTo, COALESCE(VisitorType, 0) AS VisitorType, COALESCE(Gender, 'U') AS Gender, COALESCE(CRBChecked, 'N') AS DBSChecked, COALESCE(Organisation, '') AS Organisation
	FROM    ACCESS_Visitor
	WHERE   VisitorId=@PersonId
END";
            }
            else if (SProcName.Equals("UM_PersonDisplayName", StringComparison.CurrentCultureIgnoreCase))
            {
                // S, T or V. It also sets the fallback text, so an unknown code or a missing
                // person yields 'Unknown Student', 'Unknown Staff', 'Unknown Visitor' or 'Unknown
                // Person'.
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);

                // Builds one display string. A student gets first and last name plus a bracketed
                // Future or Left, or, when the student counts as current, the registration group
                // name, e.g. '<first> <last> (7B)'. Staff get an optional title, names and
                // (Cashless), (Future) or (Left), e.g. 'Mr <first> <last> (Left)'. Visitors follow
                // the same shape with ' (Inactive)' when ResolvedActive is not 'Y'. Each
                // assignment SELECT replaces the fallback only when a row is found. A student in
                // several registration groups produces several rows, and the variable keeps one of
                // them.
                retVal.CommandText = @"-- PseudoProcedure[UM_PersonDisplayName]
/*
DECLARE @PersonType char(1)
DECLARE @PersonId int
SET @PersonType='T'
SET @PersonId=1
*/
SET DATEFORMAT DMY

DECLARE @Today nvarchar(15)
SET @Today = CONVERT(nvarchar, GetDate(), 103)

DECLARE @CashlessEnabled char(1)
SELECT	@CashlessEnabled = COALESCE(sValue, 'N')
FROM	SystemVariables
WHERE	Parameter='CashlessCatering'

DECLARE @DisplayName nvarchar(200)
SET @DisplayName = 'Unknown ' + CASE @PersonType WHEN 'S' THEN 'Student' WHEN 'T' THEN 'Staff' WHEN 'V' THEN 'Visitor' ELSE 'Person' END

IF @PersonType='S'
BEGIN
    SELECT	@DisplayName = FirstName + ' ' + LastName + CASE WHEN COALESCE([Status], GroupName) IS NULL THEN '' ELSE ' (' + COALESCE([Status], GroupName) + ')' END
    FROM	(SELECT	StudentId, RTRIM(COALESCE(LastName, '')) AS LastName, RTRIM(COALESCE(FirstName, '')) AS FirstName,
                    IsActive, LessonActive, CashlessActive, PreAdmission,
                    CASE	WHEN IsActive='Y' THEN NULL 
                            WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='Y' THEN NULL
                            WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN NULL
                            WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(PreAdmission, 'N')='Y' THEN 'Future'
                            ELSE 'Left'
                    END AS [Status]
            FROM	Students
            WHERE	StudentId=@PersonId) Student LEFT OUTER JOIN
                    (SELECT	StudentId, GroupName
                    FROM	(SELECT GroupId, StudentId
                            FROM	LR_GroupMembers 
                            WHERE	StudentId=@PersonId AND 
                                    COALESCE(PersonType, 'S')='S') StudentGroups INNER JOIN LR_Groups ON 
                                        LR_Groups.GroupId=StudentGroups.GroupId AND
                                        LR_Groups.GroupType='R') RegGroups ON Student.StudentId=RegGroups.StudentId
END
ELSE IF @PersonType='T'
BEGIN
    CREATE TABLE #UMDetails (UMPersonId int, UMFutureStaff char(1) COLLATE DATABASE_DEFAULT)
    DECLARE @SQL nvarchar(4000)
    SET @SQL = 'SELECT StaffId, ' +
                    CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='LR_Staff' AND COLUMN_NAME='FutureStaff') THEN 'FutureStaff' ELSE 'NULL' END +
                    ' FROM LR_Staff WHERE StaffId=' + CAST(@PersonId AS nvarchar(10))

    INSERT INTO #UMDetails
    EXEC(@SQL)

    SELECT	@DisplayName = CASE WHEN COALESCE(Title, '')='' THEN '' ELSE RTRIM(Title) + ' ' END + RTRIM(COALESCE(FirstName, '')) + ' ' + RTRIM(COALESCE(LastName, '')) +
            CASE	WHEN COALESCE(IsActive, 'N')='Y' THEN ''
                    WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN ' (Cashless)'
                    WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(UMFutureStaff, 'N')='Y' THEN ' (Future)'
                    ELSE ' (Left)' END
    FROM	LR_Staff INNER JOIN #UMDetails ON StaffId = UMPersonId
    WHERE	StaffId = @PersonId

    DROP TABLE #UMDetails
END
ELSE IF @PersonType='V'
BEGIN
    SELECT	@DisplayName = CASE WHEN COALESCE(Title, '')='' THEN '' ELSE RTRIM(Title) + ' ' END + RTRIM(COALESCE(FirstName, '')) + ' ' + RTRIM(COALESCE(LastName, '')) + CASE WHEN ResolvedActive='Y' THEN '' ELSE ' (Inactive)' END
    FROM	dbo.ResolvedVisitors(@Today)
    WHERE	VisitorId = @PersonId
END

SELECT @DisplayName AS DisplayName";
            }
            else if (SProcName.Equals("UM_BiometricAudit", StringComparison.CurrentCultureIgnoreCase))
            {
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);

                // Merges one person's biometric audit trail, newest first. Template entries come
                // from AUDIT_BiometricTemplates only if that table exists. Action 'U' on type VF
                // reads 'Enrolled VF Template', and any other action reads 'Deleted VF Template'.
                // For students, each HIST_BioConsent row adds 'Consent Provided' at AddedOn, plus
                // 'Consent Removed' at RemovedOn once EndDate is set. Other person types get no
                // consent entries because of the @PersonType='S' test.
                retVal.CommandText = @"-- PseudoProcedure[UM_BiometricAudit]
/*
DECLARE @PersonType char(1)
DECLARE @PersonId int

SET @PersonType='T'
SET @PersonId=36
*/

CREATE TABLE #AuditDetails (ModifiedOn datetime, [Action] nvarchar(100) COLLATE DATABASE_DEFAULT, ActionedBy nvarchar(50) COLLATE DATABASE_DEFAULT)

IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AUDIT_BiometricTemplates')
BEGIN
    -- Bio template details
    INSERT INTO #AuditDetails
    (ModifiedOn, [Action], ActionedBy)
    SELECT  ModifiedOn, CASE WHEN [Action] = 'U' THEN 'Enrolled ' ELSE 'Deleted ' END + TemplateType + ' Template', ModifiedByUser
    FROM    AUDIT_BiometricTemplates
    WHERE   PersonType=@PersonType AND
            PersonId=@PersonId
END

-- Consent
INSERT INTO #AuditDetails
(ModifiedOn, [Action], ActionedBy)
SELECT  AddedOn, 'Consent Provided', AddedBy
FROM    HIST_BioConsent
WHERE   @PersonType='S' AND
        StudentId = @PersonId

INSERT INTO #AuditDetails
(ModifiedOn, [Action], ActionedBy)
SELECT  RemovedOn, 'Consent Removed', RemovedBy
FROM    HIST_BioConsent
WHERE   @PersonType='S' AND
        StudentId = @PersonId AND EndDate IS NOT NULL

SELECT  ModifiedOn, [Action], ActionedBy
FROM    #AuditDetails
ORDER BY ModifiedOn DESC

DROP TABLE #AuditDetails";
            }
            else if (SProcName.Equals("UM_ChangeBioConsent", StringComparison.CurrentCultureIgnoreCase))
            {
                // Only 'S' makes the batch act; any other value leaves data untouched and returns
                // no result set.
                retVal.Parameters.Add("@PersonType", SqlDbType.NVarChar, 2);
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);
                retVal.Parameters.Add("@BioConsent", SqlDbType.Char, 1);
                // Passed to HIST_GenerateBioConsent as its @ModifiedBy argument.
                retVal.Parameters.Add("@ModifiedBy", SqlDbType.NVarChar, 25);

                // Sets a student's BioConsent, then calls HIST_GenerateBioConsent after the
                // update, so the history call runs against the newly stored value. No test is made
                // for an actual change, so repeating the same consent still calls the history
                // procedure.
                retVal.CommandText = @"-- PseudoProcedure[UM_ChangeBioConsent]
/*
DECLARE @PersonType char(1)
DECLARE @PersonId int
DECLARE @BioConsent char(1)
DECLARE @ModifiedBy nvarchar(25)
SET @PersonType='S'
SET @PersonId=1
SET @BioConsent='Y'
SET @ModifiedBy='jdoe'
*/
IF @PersonType='S'
BEGIN
	-- Make the change
	UPDATE	Students
	SET		BioConsent = @BioConsent
	WHERE	StudentId = @PersonId

	-- Generate the history
	EXEC HIST_GenerateBioConsent @ModifiedBy=@ModifiedBy, @StudentId=@PersonId
END";
            }
            else if (SProcName.Equals("UM_ValidatePin", StringComparison.CurrentCultureIgnoreCase))
            {
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);
                // Up to six characters, the same width used for IPin elsewhere here; '' or NULL
                // means no PIN and always validates.
                retVal.Parameters.Add("@Pin", SqlDbType.NVarChar, 6);

                // Returns '' when the PIN is free, otherwise a message such as "Pin '1234' is not
                // unique". Uniqueness is checked only within the person's own table, so a student
                // and a staff member may share a PIN. The person's own row is excluded, so
                // re-saving an unchanged PIN passes. A new person passes id 0, which excludes only
                // a row whose id is 0. An empty or NULL PIN, or an unknown person type, returns
                // ''.
                retVal.CommandText = @"-- PseudoProcedure[UM_ValidatePin]
/*
DECLARE @PersonType char(1)
DECLARE @PersonId int
DECLARE @Pin nvarchar(6)
SET @PersonType='T'
SET @PersonId=1
SET @Pin='1234'
*/
DECLARE @ValidationResult nvarchar(200)
SET @ValidationResult=''

IF LEN(@Pin)>0
BEGIN
    IF @PersonType='S'
    BEGIN
        IF EXISTS (SELECT   1
                    FROM    Students
                    WHERE   COALESCE(IPin, '') = @Pin AND
                            StudentId <> @PersonId)
        BEGIN
            SET @ValidationResult = 'Pin ''' + @Pin + ''' is not unique'
        END
    END
    ELSE IF @PersonType='T'
    BEGIN
        IF EXISTS (SELECT   1
                    FROM    LR_Staff
                    WHERE   COALESCE(IPin, '') = @Pin AND
                            StaffId <> @PersonId)
        BEGIN
            SET @ValidationResult = 'Pin ''' + @Pin + ''' is not unique'
        END
    END
    ELSE IF @PersonType='V'
    BEGIN
        IF EXISTS (SELECT   1
                    FROM    ACCESS_Visitor
                    WHERE   COALESCE(IPin, '') = @Pin AND
                            VisitorId <> @PersonId)
        BEGIN
            SET @ValidationResult = 'Pin ''' + @Pin + ''' is not unique'
        END
    END
END

SELECT COALESCE(@ValidationResult, '') AS ValidationResult";
            }
            else if (SProcName.Equals("UM_ValidateCards", StringComparison.CurrentCultureIgnoreCase))
            {
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                // Row to ignore in the fallback count, matched only in @PersonType's table; -1
                // ignores nobody.
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);
                // Main card number; in the fallback path it is the only number checked, and an
                // empty or NULL value passes.
                retVal.Parameters.Add("@CardSerialNb1", SqlDbType.NVarChar, 20);
                // Used only when CTRL_ValidateCardSerialNbs exists, which receives both numbers.
                retVal.Parameters.Add("@CardSerialNb2", SqlDbType.NVarChar, 20);
                // Returns '' when the cards are acceptable, otherwise a conflict message. If
                // CTRL_ValidateCardSerialNbs exists it decides, and its message is cut at the
                // '&nbsp;' marker to drop the HTML that follows. Otherwise card 1 is counted
                // across active students, staff, and visitors active today, skipping the person's
                // own row. If 'ABCD' is held by one active staff member and a student is
                // validated, the count is 1 and the result is "Card Number 'ABCD' is not unique".
                // Inactive holders do not count.
                retVal.CommandText = @"-- PseudoProcedure[UM_ValidateCards]
/*
DECLARE @PersonType char(1)
DECLARE @PersonId int
DECLARE @CardSerialNb1 nvarchar(20)
DECLARE @CardSerialNb2 nvarchar(20)
SET @PersonType='T'
SET @PersonId=1
SET @CardSerialNb1='ABCD'
SET @CardSerialNb2='ABCD2'
*/
SET DATEFORMAT DMY

DECLARE @Today nvarchar(10)
SET @Today = CONVERT(nvarchar, GetDate(), 103)

DECLARE @ValidationResult nvarchar(200)
SET @ValidationResult=''

IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME='CTRL_ValidateCardSerialNbs')
BEGIN
    -- Two card numbers exist - use sproc
    EXEC CTRL_ValidateCardSerialNbs @CardSerialNb1=@CardSerialNb1, @CardSerialNb2=@CardSerialNb2, @PersonId=@PersonId, @PersonType=@PersonType, @ConflictMsg=@ValidationResult OUTPUT

    -- Strip out the html response
    IF CHARINDEX('&nbsp', @ValidationResult)>0
    BEGIN
        SET @ValidationResult = LEFT(@ValidationResult, CHARINDEX('&nbsp;', @ValidationResult)-1)
    END
END
ELSE
BEGIN
    -- One card number - check ourselves
    DECLARE @Count int
	IF LEN(COALESCE(@CardSerialNb1, ''))>0
	BEGIN
		-- Check @CardSerialNb1
		SET @Count = 0
		
		SELECT	@Count = @Count + COUNT(*)
		FROM	Students
		WHERE	(COALESCE(CardSerialNb, '') = @CardSerialNb1) AND
				(@PersonId = -1 OR @PersonType <> 'S' OR StudentId <> @PersonId) AND
				(IsActive = 'Y' OR COALESCE(LessonActive, 'N') = 'Y' OR COALESCE(CashlessActive, 'N') = 'Y')

		SELECT	@Count = @Count + COUNT(*)
		FROM	LR_Staff
		WHERE	(COALESCE(CardSerialNb, '') = @CardSerialNb1) AND
				(@PersonId = -1 OR @PersonType <> 'T' OR StaffId <> @PersonId) AND
				(IsActive = 'Y' OR COALESCE(CashlessActive, 'N') = 'Y')

		SELECT	@Count = @Count + Count(*)
		FROM	dbo.ResolvedVisitors(@Today)
		WHERE	(COALESCE(CardSerialNb, '') = @CardSerialNb1) AND
				(@PersonId = -1 OR @PersonType <> 'V' OR VisitorId <> @PersonId) AND
				ResolvedActive = 'Y'

		IF @Count>0
		BEGIN
			SET @ValidationResult = 'Card Number ''' + @CardSerialNb1 + ''' is not unique'
		END
	END
END

SELECT COALESCE(@ValidationResult, '') AS ValidationResult";
            }
            else if (SProcName.Equals("UM_ValidateUsername", StringComparison.CurrentCultureIgnoreCase))
            {
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                // Excludes the person's own row only within their own table; pass 0 for someone
                // not yet saved.
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);
                retVal.Parameters.Add("@Username", SqlDbType.NVarChar, 25);

                // Returns '' or "Username 'jdoe' is not unique". The comparison ignores case
                // through UPPER, and students and staff share one namespace. The person's own
                // table excludes their own row, but any match in the other table always conflicts,
                // so saving staff 2 as 'jdoe' fails if a student holds 'JDOE'. Visitors, empty
                // names and NULL names always return ''.
                retVal.CommandText = @"-- PseudoProcedure[UM_ValidateUsername]
/*
DECLARE @PersonType char(1)
DECLARE @PersonId int
DECLARE @Username nvarchar(25)
SET @PersonType='T'
SET @PersonId=2
SET @Username='jdoe'
*/
DECLARE @ValidationResult nvarchar(200)
SET @ValidationResult=''

IF LEN(@Username)>0
BEGIN
    IF @PersonType='S'
    BEGIN
        IF EXISTS (SELECT   1
                    FROM    Students
                    WHERE   UPPER(COALESCE(Username, '')) = UPPER(@Username) AND
                            StudentId <> @PersonId)
		OR EXISTS (SELECT   1
                    FROM    LR_Staff
                    WHERE   UPPER(COALESCE(Username, '')) = UPPER(@Username))
        BEGIN
            SET @ValidationResult = 'Username ''' + @Username + ''' is not unique'
        END
    END
    ELSE IF @PersonType='T'
    BEGIN
        IF EXISTS (SELECT   1
                    FROM    LR_Staff
                    WHERE   UPPER(COALESCE(Username, '')) = UPPER(@Username) AND
                            StaffId <> @PersonId)
		OR EXISTS (SELECT   1
                    FROM    Students
                    WHERE   UPPER(COALESCE(Username, '')) = UPPER(@Username))
        BEGIN
            SET @ValidationResult = 'Username ''' + @Username + ''' is not unique'
        END
    END
    -- no visitor username so that is valid
END

SELECT COALESCE(@ValidationResult, '') AS ValidationResult";
            }
            else if (SProcName.Equals("UM_ValidateMISId", StringComparison.CurrentCultureIgnoreCase))
            {
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);
                // Compared case-insensitively with MISId for students and MISStaffId for staff.
                retVal.Parameters.Add("@MISId", SqlDbType.NVarChar, 40);

                // Returns '' or "MIS Id '1' is not unique". The check is scoped to the MIS system
                // of the person's existing row, with a NULL system counting as 1. A new person has
                // no row, so @MISSystemId stays 0 and every system is searched. Two students in
                // different MIS systems may both hold '1001', but a student in system 1 conflicts
                // with another in system 1 or with one whose system is NULL. Visitors always pass.
                retVal.CommandText = @"-- PseudoProcedure[UM_ValidateMISId]
/*
DECLARE @PersonType char(1)
DECLARE @PersonId int
DECLARE @MISId nvarchar(40)
SET @PersonType='T'
SET @PersonId=1
SET @MISId='1'
*/
DECLARE @ValidationResult nvarchar(200)
DECLARE @MISSystemId int
SET @ValidationResult=''
SET @MISSystemId=0

IF LEN(@MISId)>0
BEGIN
    IF @PersonType='S'
    BEGIN
		SELECT	@MISSystemId = COALESCE(MISSystemId, 1)
		FROM	Students
		WHERE	StudentId = @PersonId
		
        IF EXISTS (SELECT   1
                    FROM    Students
                    WHERE   UPPER(COALESCE(MISId, '')) = UPPER(@MISId) AND
							(COALESCE(MISSystemId, 1) = @MISSystemId OR @MISSystemId=0) AND
                            StudentId <> @PersonId)
        BEGIN
            SET @ValidationResult = 'MIS Id ''' + @MISId + ''' is not unique'
        END
    END
    ELSE IF @PersonType='T'
    BEGIN
		SELECT	@MISSystemId = COALESCE(MISSystemId, 1)
		FROM	LR_Staff
		WHERE	StaffId = @PersonId

        IF EXISTS (SELECT   1
                    FROM    LR_Staff
                    WHERE   UPPER(COALESCE(MISStaffId, '')) = UPPER(@MISId) AND
							(COALESCE(MISSystemId, 1) = @MISSystemId OR @MISSystemId=0) AND
                            StaffId <> @PersonId)
        BEGIN
            SET @ValidationResult = 'MIS Id ''' + @MISId + ''' is not unique'
        END
    END
    -- no MISId for visitors so that is valid
END

SELECT COALESCE(@ValidationResult, '') AS ValidationResult";
            }
            else if (SProcName.Equals("UM_NewPin", StringComparison.CurrentCultureIgnoreCase))
            {
                // S, T or V, choosing the length setting and the table whose PINs count as used;
                // any other code loads no used PINs and leaves the length unset.
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                // Proposes a random unused PIN. Unless CTRL_ManageIPins is 'Y' it returns 'Pins
                // are being managed by another system'; a NULL sValue counts as 'Y', a missing row
                // does not. Used PINs are stored ones of exactly the configured length, cast to
                // int. A free number from 1 to 10^n−1 is taken in NEWID order, from LRSEQ_Number
                // if that table exists, else from GenRows, and zero-padded: n = 4 and 42 give
                // '0042'. 0 is never offered. A result whose length is not n becomes 'There are no
                // free Pins available', so the same column carries either a PIN or a message.
                retVal.CommandText = @"-- PseuodProcedure[UM_NewPin]
/*
DECLARE @PersonType char(1)
SET @PersonType='T'
*/

DECLARE @Result nvarchar(100)
DECLARE @NewPin nvarchar(6)

DECLARE @ManageIPins char(1)

SELECT	@ManageIPins = COALESCE(sValue, 'Y')
FROM	SystemVariables
WHERE	Parameter='CTRL_ManageIPins'

IF @ManageIPins='Y'
BEGIN		
	CREATE TABLE #UsedIPins ( IPin int )
	
	DECLARE @IPinLength int

	IF @PersonType = 'S'
	BEGIN
		SELECT 	@IPinLength = CAST(sValue AS int)
		FROM 	SystemVariables
		WHERE	Parameter = 'StudentIPinLength'
		
		INSERT INTO #UsedIPins
		SELECT	CAST(IPin AS int)
		FROM	Students
		WHERE	LEN(COALESCE(IPin, '')) = @IPinLength
	END
	ELSE IF @PersonType = 'T'
	BEGIN
		SELECT 	@IPinLength = CAST(sValue AS int)
		FROM 	SystemVariables
		WHERE	Parameter = 'StaffIPinLength'
		
		INSERT INTO #UsedIPins
		SELECT	CAST(IPin AS int)
		FROM	LR_Staff
		WHERE	LEN(COALESCE(IPin, '')) = @IPinLength		
	END
	ELSE IF @PersonType = 'V'
	BEGIN
		SELECT 	@IPinLength = CAST(sValue AS int)
		FROM 	SystemVariables
		WHERE	Parameter = 'VisitorIPinLength'

		INSERT INTO #UsedIPins
		SELECT	CAST(IPin AS int)
		FROM	ACCESS_Visitor
		WHERE	LEN(COALESCE(IPin, '')) = @IPinLength
	END

	SET @NewPin=''

    IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='LRSEQ_Number')
    BEGIN
        -- New speedy way of generating PINs
        ;WITH FreeIPin(IPin) AS (
        SELECT	TOP 1 N
        FROM	LRSEQ_Number
        WHERE	N>=1 AND N<=POWER(10, @IPinLength)-1 AND NOT EXISTS (SELECT 1 FROM #UsedIPins WHERE IPin=N)
        ORDER BY NEWID()
        )
        SELECT @NewPin = RIGHT('000000' + CAST(IPin AS nvarchar), @IPinLength)
        FROM FreeIPin
    END
    ELSE
    BEGIN
        -- Old slower way of generating PINs
        CREATE TABLE #IPins ( IPin int, RandomOrdering nvarchar(50) COLLATE DATABASE_DEFAULT )

        DECLARE @Loop int
        DECLARE @MaxIPin int
        DECLARE @Padding nvarchar(6)
        
        SET @MaxIPin = 1
        SET @Loop = 1
        SET @Padding = ''

        WHILE @Loop <= @IPinLength
        BEGIN
            SET @MaxIPin = @MaxIPin * 10
            SET @Padding = @Padding + '0'

            SET @Loop = @Loop + 1
        END

        SET @MaxIPin = @MaxIPin - 1	
        
        INSERT INTO #IPins
        (IPin, RandomOrdering)
        SELECT	RowNum, NewId()
        FROM	dbo.GenRows(@MaxIPin) NewPins
        WHERE NOT EXISTS (SELECT	1
                        FROM		#UsedIPins
                        WHERE		#UsedIPins.IPin = RowNum)
        
        SELECT	@NewPin = RIGHT({fn CONCAT(@Padding, CAST(IPin AS nvarchar(6)))}, @IPinLength)
        FROM	#IPins	
        ORDER BY RandomOrdering

        DROP TABLE #IPins
    END
	
	IF LEN(@NewPin)=@IPinLength
	BEGIN
		-- This is success
		SET @Result = @NewPin
	END
	ELSE
	BEGIN
		-- Not free pin was found
		SET @Result = 'There are no free Pins available'
	END
	
	DROP TABLE #UsedIPins
END
ELSE
BEGIN
	SET @Result = 'Pins are being managed by another system'
END

SELECT @Result AS Result";
            }
            else if (SProcName.Equals("UM_FindId", StringComparison.CurrentCultureIgnoreCase))
            {
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                // 'Username', 'Pin', 'Card' or 'MIS Id'; any other value leaves the result empty.
                retVal.Parameters.Add("@FindIdType", SqlDbType.NVarChar, 50);
                // Stored fields are compared after COALESCE to '', so an empty value is rejected
                // up front; without that test it would match every blank field.
                retVal.Parameters.Add("@FindId", SqlDbType.NVarChar, 50);
                // Finds every person holding an identifier, matched case-insensitively through
                // UPPER. Usernames and MIS ids are searched in students and staff, and PINs and
                // cards in visitors too. When Students has a CardSerialNb2 column, the second card
                // field is searched in all three tables through dynamic SQL that embeds @FindId
                // with single quotes doubled. Display names are built as in UM_PersonDisplayName,
                // with 'Unknown ...' where none is set. Output is ordered by last then first name,
                // and a person matching on both card fields appears twice.
                retVal.CommandText = @"-- PseudoProcedure[UM_FindId] 
/*
DECLARE @PersonType char(1)
DECLARE @FindIdType nvarchar(50)
DECLARE @FindId nvarchar(50)
SET @PersonType='S'
SET @FindIdType='Card'
SET @FindId='ABCDDCBA'
*/
SET DATEFORMAT DMY

DECLARE @Today nvarchar(15)
SET @Today = CONVERT(nvarchar, GetDate(), 103)

DECLARE @CashlessEnabled char(1)
SELECT	@CashlessEnabled = COALESCE(sValue, 'N')
FROM	SystemVariables
WHERE	Parameter='CashlessCatering'

DECLARE @SQL nvarchar(4000)

CREATE TABLE #Entities (PersonType char(1) COLLATE DATABASE_DEFAULT,
						PersonId int,
						LastName nvarchar(40) COLLATE DATABASE_DEFAULT,
						FirstName nvarchar(40) COLLATE DATABASE_DEFAULT,
                        DisplayName nvarchar(400) COLLATE DATABASE_DEFAULT)

IF LEN(COALESCE(@FindId, ''))>0
BEGIN
	IF @FindIdType='Username'
	BEGIN
		INSERT INTO #Entities
		(PersonType, PersonId, LastName, FirstName)
		SELECT	'S', StudentId, RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, ''))
		FROM	Students
		WHERE	UPPER(COALESCE(UserName, ''))=UPPER(@FindId)

		INSERT INTO #Entities
		(PersonType, PersonId, LastName, FirstName)
		SELECT	'T', StaffId, RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, ''))
		FROM	LR_Staff
		WHERE	UPPER(COALESCE(UserName, ''))=UPPER(@FindId)
	END
	ELSE IF @FindIdType='Pin'
	BEGIN
		INSERT INTO #Entities
		(PersonType, PersonId, LastName, FirstName)
		SELECT	'S', StudentId, RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, ''))
		FROM	Students
		WHERE	UPPER(COALESCE(IPin, ''))=UPPER(@FindId)

		INSERT INTO #Entities
		(PersonType, PersonId, LastName, FirstName)
		SELECT	'T', StaffId, RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, ''))
		FROM	LR_Staff
		WHERE	UPPER(COALESCE(IPin, ''))=UPPER(@FindId)
		
		INSERT INTO #Entities
		(PersonType, PersonId, LastName, FirstName)
		SELECT	'V', VisitorId, RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, ''))
		FROM	ACCESS_Visitor
		WHERE	UPPER(COALESCE(IPin, ''))=UPPER(@FindId)
	END
    ELSE IF @FindIdType='Card'
    BEGIN
        INSERT INTO #Entities
		(PersonType, PersonId, LastName, FirstName)
		SELECT	'S', StudentId, RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, ''))
		FROM	Students
		WHERE	UPPER(COALESCE(CardSerialNb, ''))=UPPER(@FindId)

		INSERT INTO #Entities
		(PersonType, PersonId, LastName, FirstName)
		SELECT	'T', StaffId, RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, ''))
		FROM	LR_Staff
		WHERE	UPPER(COALESCE(CardSerialNb, ''))=UPPER(@FindId)
		
		INSERT INTO #Entities
		(PersonType, PersonId, LastName, FirstName)
		SELECT	'V', VisitorId, RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, ''))
		FROM	ACCESS_Visitor
		WHERE	UPPER(COALESCE(CardSerialNb, ''))=UPPER(@FindId)

        IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Students' AND COLUMN_NAME='CardSerialNb2')
        BEGIN
            -- CardSerialNb2 exists so search for it
            SET @SQL = 'INSERT INTO #Entities (PersonType, PersonId, LastName, FirstName) SELECT ''S'', StudentId, RTRIM(COALESCE(LastName, '''')), RTRIM(COALESCE(FirstName, '''')) FROM Students WHERE UPPER(COALESCE(CardSerialNb2, ''''))=UPPER(''' + REPLACE(@FindId, '''', '''''') + ''')'
            EXEC(@SQL)

            SET @SQL = 'INSERT INTO #Entities (PersonType, PersonId, LastName, FirstName) SELECT ''T'', StaffId, RTRIM(COALESCE(LastName, '''')), RTRIM(COALESCE(FirstName, '''')) FROM LR_Staff WHERE UPPER(COALESCE(CardSerialNb2, ''''))=UPPER(''' + REPLACE(@FindId, '''', '''''') + ''')'
            EXEC(@SQL)

            SET @SQL = 'INSERT INTO #Entities (PersonType, PersonId, LastName, FirstName) SELECT ''V'', VisitorId, RTRIM(COALESCE(LastName, '''')), RTRIM(COALESCE(FirstName, '''')) FROM ACCESS_Visitor WHERE UPPER(COALESCE(CardSerialNb2, ''''))=UPPER(''' + REPLACE(@FindId, '''', '''''') + ''')'
            EXEC(@SQL)
        END
    END
	ELSE IF @FindIdType='MIS Id'
	BEGIN
		INSERT INTO #Entities
		(PersonType, PersonId, LastName, FirstName)
		SELECT	'S', StudentId, RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, ''))
		FROM	Students
		WHERE	UPPER(COALESCE(MISId, ''))=UPPER(@FindId)

		INSERT INTO #Entities
		(PersonType, PersonId, LastName, FirstName)
		SELECT	'T', StaffId, RTRIM(COALESCE(LastName, '')), RTRIM(COALESCE(FirstName, ''))
		FROM	LR_Staff
		WHERE	UPPER(COALESCE(MISStaffId, ''))=UPPER(@FindId)
	END
END

-- Update DisplayNames
UPDATE  #Entities
SET     DisplayName = tDisplayName
FROM
(SELECT	Student.StudentId, FirstName + ' ' + LastName + CASE WHEN COALESCE([Status], GroupName) IS NULL THEN '' ELSE ' (' + COALESCE([Status], GroupName) + ')' END AS tDisplayName
FROM	(SELECT	StudentId, RTRIM(COALESCE(Students.LastName, '')) AS LastName, RTRIM(COALESCE(Students.FirstName, '')) AS FirstName,
                IsActive, LessonActive, CashlessActive, PreAdmission,
                CASE	WHEN IsActive='Y' THEN NULL 
                        WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='Y' THEN NULL
                        WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN NULL
                        WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(PreAdmission, 'N')='Y' THEN 'Future'
                        ELSE 'Left'
                END AS [Status]
        FROM	#Entities INNER JOIN Students ON 
                PersonType='S' AND PersonId=StudentId) Student LEFT OUTER JOIN
                (SELECT	StudentId, GroupName
                FROM	(SELECT GroupId, StudentId
                        FROM	LR_GroupMembers 
                        WHERE	COALESCE(PersonType, 'S')='S') StudentGroups INNER JOIN LR_Groups ON 
                                    LR_Groups.GroupId=StudentGroups.GroupId AND
                                    LR_Groups.GroupType='R') RegGroups ON Student.StudentId=RegGroups.StudentId) Studs
WHERE   PersonType='S' AND
        PersonId = StudentId

CREATE TABLE #UMDetails (UMPersonId int, UMFutureStaff char(1) COLLATE DATABASE_DEFAULT)

SET @SQL = 'SELECT StaffId, ' +
                CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='LR_Staff' AND COLUMN_NAME='FutureStaff') THEN 'FutureStaff' ELSE 'NULL' END +
                ' FROM LR_Staff INNER JOIN #Entities ON PersonId = StaffId AND PersonType=''T'''

INSERT INTO #UMDetails
EXEC(@SQL)

UPDATE  #Entities
SET     DisplayName = tDisplayName
FROM
(SELECT	StaffId, CASE WHEN COALESCE(Title, '')='' THEN '' ELSE RTRIM(Title) + ' ' END + RTRIM(COALESCE(FirstName, '')) + ' ' + RTRIM(COALESCE(LastName, '')) +
        CASE	WHEN COALESCE(IsActive, 'N')='Y' THEN ''
                WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN ' (Cashless)'
                WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(UMFutureStaff, 'N')='Y' THEN ' (Future)'
                ELSE ' (Left)' END AS tDisplayName
FROM	LR_Staff INNER JOIN #UMDetails ON StaffId = UMPersonId) Staff
WHERE   PersonType='T' AND
        PersonId = StaffId

DROP TABLE #UMDetails

UPDATE  #Entities
SET     DisplayName = tDisplayName
FROM
(SELECT	VisitorId, CASE WHEN COALESCE(Title, '')='' THEN '' ELSE RTRIM(Title) + ' ' END + RTRIM(COALESCE(Visitors.FirstName, '')) + ' ' + RTRIM(COALESCE(Visitors.LastName, '')) + CASE WHEN ResolvedActive='Y' THEN '' ELSE ' (Inactive)' END AS tDisplayName
FROM	dbo.ResolvedVisitors(@Today) Visitors INNER JOIN #Entities ON 
            Visitors.VisitorId = #Entities.PersonId AND
            PersonType='V') Visitors
WHERE   PersonType='V' AND
        PersonId = VisitorId

SELECT	PersonType, PersonId, COALESCE(DisplayName, 'Unknown ' + CASE PersonType WHEN 'S' THEN 'Student' WHEN 'T' THEN 'Staff' WHEN 'V' THEN 'Visitor' ELSE 'Person' END) AS DisplayName
FROM	#Entities
ORDER BY LastName, FirstName

DROP TABLE #Entities";
            }
            else if (SProcName.Equals("UM_SaveVisitorDetails", StringComparison.CurrentCultureIgnoreCase))
            {
                // 0 inserts a new visitor and returns its new identity; any other value updates
                // that row and is returned unchanged, even if no row matched.
                retVal.Parameters.Add("@VisitorId", SqlDbType.Int);
                retVal.Parameters.Add("@Title", SqlDbType.NVarChar, 15);
                retVal.Parameters.Add("@FirstName", SqlDbType.NVarChar, 40);
                retVal.Parameters.Add("@LastName", SqlDbType.NVarChar, 40);
                retVal.Parameters.Add("@IsActive", SqlDbType.Char, 1);
                retVal.Parameters.Add("@IPin", SqlDbType.NVarChar, 6);
                // Stored in ACCESS_Visitor.IPinEnabled, the column the other scripts read as a
                // visitor's access method.
                retVal.Parameters.Add("@AccessMethod", SqlDbType.Char, 1);
                retVal.Parameters.Add("@ValidFrom", SqlDbType.DateTime);
                retVal.Parameters.Add("@ValidTo", SqlDbType.DateTime);
                retVal.Parameters.Add("@VisitorType", SqlDbType.Int);
                retVal.Parameters.Add("@Gender", SqlDbType.Char, 1);
                // Stored in the CRBChecked column, which UM_VisitorDetails reports as DBSChecked.
                retVal.Parameters.Add("@DBSChecked", SqlDbType.Char, 1);
                // Normalised by dbo.ParseCardSerialNb before saving when that function exists;
                // otherwise stored as given.
                retVal.Parameters.Add("@CardSerialNb", SqlDbType.NVarChar, 20);
                retVal.Parameters.Add("@Organisation", SqlDbType.NVarChar, 50);
                retVal.Parameters.Add("@ActionUsername", SqlDbType.NVarChar, 50);

                // Creates or updates one visitor from the full field set. The update overwrites
                // every listed column, so callers send current values even for unchanged fields.
                // SCOPE_IDENTITY returns the id generated by this INSERT, not one generated by
                // triggers on the table, and the id is returned as VisitorId. PIN and card
                // uniqueness are not checked in this batch; UM_ValidatePin and UM_ValidateCards do
                // that.
                retVal.CommandText = @"-- PseudoProcedure[UM_SaveVisitorDetails]
/*
DECLARE @VisitorId int
DECLARE @Title nvarchar(15)
DECLARE @FirstName nvarchar(40)
DECLARE @LastName nvarchar(40)
DECLARE @IsActive char(1)
DECLARE @IPin nvarchar(6)
DECLARE @AccessMethod char(1)
DECLARE @ValidFrom DateTime
DECLARE @ValidTo DateTime
DECLARE @VisitorType int
DECLARE @Gender char(1)
DECLARE @DBSChecked char(1)
DECLARE @CardSerialNb nvarchar(20)
DECLARE @Organisation nvarchar(50)
DECLARE @ActionUsername nvarchar(50)
*/

IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME='ParseCardSerialNb')
BEGIN
    SET @CardSerialNb = dbo.ParseCardSerialNb(@CardSerialNb)
END

IF @VisitorId=0
BEGIN
    -- Create Visitor
    INSERT INTO ACCESS_Visitor
    (Title, FirstName, LastName, IsActive, IPin, IPinEnabled, ValidFrom, ValidTo, VisitorType, Gender, CRBChecked, CardSerialNb, Organisation)
    VALUES (@Title, @FirstName, @LastName, @IsActive, @IPin, @AccessMethod, @ValidFrom, @ValidTo, @VisitorType, @Gender, @DBSChecked, @CardSerialNb, @Organisation)

    -- Load up the VisitorId so we can return it
    SELECT @VisitorId = SCOPE_IDENTITY()
END
ELSE
BEGIN
    -- Update Visitor
	UPDATE	ACCESS_Visitor
	SET		Title = @Title,
			FirstName = @FirstName,
			LastName = @LastName,
			IsActive = @IsActive,
			IPin = @IPin,
			IPinEnabled = @AccessMethod,
			ValidFrom = @ValidFrom,
			ValidTo = @ValidTo,
			VisitorType = @VisitorType,
			Gender = @Gender,
			CRBChecked = @DBSChecked,
			CardSerialNb = @CardSerialNb,
			Organisation = @Organisation
	WHERE	VisitorId = @VisitorId
END

SELECT @VisitorId AS VisitorId";
            }
            else if (SProcName.Equals("UM_SaveStaffDetails", StringComparison.CurrentCultureIgnoreCase))
            {
                // 0 creates a staff row and any other value updates that row; the resulting id is
                // returned as StaffId.
                retVal.Parameters.Add("@StaffId", SqlDbType.Int);
                retVal.Parameters.Add("@Title", SqlDbType.NVarChar, 15);
                retVal.Parameters.Add("@FirstName", SqlDbType.NVarChar, 40);
                retVal.Parameters.Add("@LastName", SqlDbType.NVarChar, 40);
                retVal.Parameters.Add("@Initials", SqlDbType.NVarChar, 15);
                // 'Y' or 'N', the values UM_FilterSearch's TYPE filter compares, where NULL is
                // read as 'Y'.
                retVal.Parameters.Add("@TeachingStaff", SqlDbType.Char, 1);
                retVal.Parameters.Add("@MISId", SqlDbType.NVarChar, 40);
                retVal.Parameters.Add("@IsActive", SqlDbType.Char, 1);
                // Not checked for uniqueness in this batch; UM_ValidateUsername performs that
                // check.
                retVal.Parameters.Add("@UserName", SqlDbType.NVarChar, 25);
                retVal.Parameters.Add("@IPin", SqlDbType.NVarChar, 6);
                retVal.Parameters.Add("@CardSerialNb", SqlDbType.NVarChar, 20);
                // Stored in IPinRegistration; NULL leaves the person on the type default that the
                // search scripts fall back to.
                retVal.Parameters.Add("@AccessMethod", SqlDbType.Char, 1);
                // @UMAccess, @StaffAccess, @MealsAccess and @TaskAccess fill SecurityLevel,
                // StaffRegistration, AllowLunches and AllowTaskScheduler. UM_StaffDetails returns
                // these as UserModuleLevel, StaffModuleLevel, MealModuleLevel and
                // TaskSchedulerLevel. UM_UserSecurity checks the first two against UserSecurity
                // and UserSecurityStaff.
                retVal.Parameters.Add("@UMAccess", SqlDbType.Int);
                retVal.Parameters.Add("@StaffAccess", SqlDbType.Int);
                retVal.Parameters.Add("@MealsAccess", SqlDbType.Char, 1);
                retVal.Parameters.Add("@TaskAccess", SqlDbType.Char, 1);
                // Stored in DefaultGroup; UM_StaffDetails reports NULL when this id names no
                // LR_Groups row.
                retVal.Parameters.Add("@DefaultGroupId", SqlDbType.Int);
                retVal.Parameters.Add("@ActionUsername", SqlDbType.NVarChar, 50);

                // Creates or updates a staff member. Inserts mark ImportSource 'X', shown by the
                // detail scripts as manually created. When LR_Staff has a LunchEntitlement column,
                // an insert also sets it from INT_DefLunchSEntitle (NULL sValue gives 'N') through
                // dynamic SQL. It then adds a meal type 1 LUNCH_Entitlement row if that table
                // exists and none is present, and calls HIST_GenerateLunchEntitlement when that
                // accepts @PersonType. Updates overwrite every listed column but leave
                // ImportSource and entitlements alone. Card numbers pass through
                // dbo.ParseCardSerialNb when that function exists.
                retVal.CommandText = @"-- PseudoProcedure[UM_SaveStaffDetails]
/*
DECLARE @StaffId int
DECLARE @Title nvarchar(15)
DECLARE @FirstName nvarchar(40)
DECLARE @LastName nvarchar(40)
DECLARE @Initials nvarchar(15)
DECLARE @TeachingStaff char(1)
DECLARE @MISId nvarchar(40)
DECLARE @IsActive nvarchar(1)
DECLARE @UserName nvarchar(25)
DECLARE @IPin nvarchar(6)
DECLARE @CardSerialNb nvarchar(20)
DECLARE @AccessMethod char(1)
DECLARE @UMAccess int
DECLARE @StaffAccess int
DECLARE @MealsAccess char(1)
DECLARE @TaskAccess char(1)
DECLARE @DefaultGroupId int
DECLARE @ActionUsername nvarchar(50)
*/

IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME='ParseCardSerialNb')
BEGIN
    SET @CardSerialNb = dbo.ParseCardSerialNb(@CardSerialNb)
END

IF @StaffId=0
BEGIN
    -- Create Staff
    INSERT INTO LR_Staff
    (Title, FirstName, LastName, Initials, TeachingStaff, MISStaffId, IsActive, UserName, IPin, CardSerialNb, IPinRegistration, SecurityLevel, StaffRegistration, AllowLunches, AllowTaskScheduler, DefaultGroup, ImportSource)
    VALUES (@Title, @FirstName, @LastName, @Initials, @TeachingStaff, @MISId, @IsActive, @UserName, @IPin, @CardSerialNb, @AccessMethod, @UMAccess, @StaffAccess, @MealsAccess, @TaskAccess, @DefaultGroupId,'X')

    -- Grab StaffId
    SET @StaffId = SCOPE_IDENTITY()

    IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='LR_Staff' AND COLUMN_NAME='LunchEntitlement')
    BEGIN
	    DECLARE @Entitlement char(1)
	    SELECT	@Entitlement =  COALESCE(sValue, 'N')
	    FROM	SystemVariables
	    WHERE	Parameter='INT_DefLunchSEntitle'
	
	    DECLARE @SQL nvarchar(4000)
	    SET @SQL = 'UPDATE LR_Staff SET LunchEntitlement=''' + @Entitlement +''' WHERE StaffId=' + CAST(@StaffId AS nvarchar(10))
	    EXEC(@SQL)

	    IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='LUNCH_Entitlement')
        BEGIN
            -- Create Lunch Entitlement 
            INSERT INTO LUNCH_Entitlement
            (PersonId, PersonType, MealTypeId, LunchEntitlement)
            SELECT	@StaffId, 'T', 1, @Entitlement
            WHERE NOT EXISTS (SELECT	1
                                FROM	LUNCH_Entitlement
                                WHERE	LUNCH_Entitlement.PersonId = @StaffId AND
                                        LUNCH_Entitlement.PersonType = 'T' AND
                                        LUNCH_Entitlement.MealTypeId = 1)
        END

	    IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.PARAMETERS WHERE SPECIFIC_NAME='HIST_GenerateLunchEntitlement' AND PARAMETER_NAME='@PersonType')
	    BEGIN
		    -- call history generation - this will also create other meal entitelments if the DB supports this
		    EXEC HIST_GenerateLunchEntitlement @StudentId=@StaffId, @PersonType='T'
	    END
    END
END
ELSE
BEGIN
    -- Update Staff
	UPDATE	LR_Staff
	SET		Title = @Title,
			FirstName = @FirstName,
			LastName = @LastName,
            Initials = @Initials,
            TeachingStaff = @TeachingStaff,
			MISStaffId = @MISId,
			IsActive = @IsActive,            
			UserName = @UserName,
            IPin = @IPin,
            CardSerialNb = @CardSerialNb,
            IPinRegistration = @AccessMethod,
			SecurityLevel = @UMAccess,
            StaffRegistration = @StaffAccess,
            AllowLunches = @MealsAccess,
            AllowTaskScheduler = @TaskAccess,
            DefaultGroup = @DefaultGroupId
	WHERE	StaffId = @StaffId
END
	
SELECT @StaffId AS StaffId";
            }
            else if (SProcName.Equals("UM_SaveStudentDetails", StringComparison.CurrentCultureIgnoreCase))
            {
                // 0 creates a student and any other value updates that row. Either way the id then
                // drives entitlements, group memberships and the final WA_AssignStudentGroupPin
                // call, and is returned as StudentId.
                retVal.Parameters.Add("@StudentId", SqlDbType.Int);
                retVal.Parameters.Add("@FirstName", SqlDbType.NVarChar, 40);
                retVal.Parameters.Add("@LastName", SqlDbType.NVarChar, 40);
                retVal.Parameters.Add("@Year", SqlDbType.Int);
                // Registration group to join. NULL leaves the student in no registration group,
                // because existing registration memberships are always deleted first.
                retVal.Parameters.Add("@GroupId", SqlDbType.Int);
                // 'U' is stored as NULL, matching UM_StudentDetails, which reports a NULL gender
                // as 'U'.
                retVal.Parameters.Add("@Gender", SqlDbType.Char, 1);
                // Stored in MISId; UM_ValidateMISId checks uniqueness within the student's MIS
                // system.
                retVal.Parameters.Add("@MISId", SqlDbType.NVarChar, 40);
                // @FSM and @FSB are compared with the stored FreeLunch and FreeBreakfast values,
                // and the CASH_CCM procedures run only when they differ. On insert @FSM also goes
                // straight into FreeLunch; @FSB reaches the database only through the breakfast
                // procedure.
                retVal.Parameters.Add("@FSM", SqlDbType.Char, 1);
                retVal.Parameters.Add("@FSB", SqlDbType.Char, 1);
                // 'Y' (on roll), 'G' (guest) or anything else (off roll), the codes
                // UM_AccessDetails returns. 'G' saves IsActive 'N' with LessonActive 'Y'.
                retVal.Parameters.Add("@IsActive", SqlDbType.Char, 1);
                retVal.Parameters.Add("@IPin", SqlDbType.NVarChar, 6);
                retVal.Parameters.Add("@CardSerialNb", SqlDbType.NVarChar, 20);
                retVal.Parameters.Add("@Username", SqlDbType.NVarChar, 25);
                retVal.Parameters.Add("@AccessMethod", SqlDbType.Char, 1);
                retVal.Parameters.Add("@ActionUsername", SqlDbType.NVarChar, 50);

                // Creates or updates a student and keeps related data in step. Current FSM, FSB
                // and year are read first; a new student has no row, so they stay 'N', 'N' and
                // NULL. New students get ImportSource 'X', the INT_DefLunchEntitle default, a meal
                // type 1 LUNCH_Entitlement row where that table exists, and a history call. FSM or
                // FSB 'Y' clears duty meal data. If the year changes (NULL compared as -999) and
                // year groups exist, the student moves to the group named by the new year's
                // NCDesc, created if needed. Moving from 7 to 8 deletes the year 7 group once it
                // is empty.
                retVal.CommandText = @"-- PseudoProcedure[UM_SaveStudentDetails] 
/*
DECLARE @StudentId int
DECLARE @FirstName nvarchar(40)
DECLARE @LastName nvarchar(40)
DECLARE @Year int
DECLARE @GroupId int
DECLARE @Gender char(1)
DECLARE @MISId nvarchar(40)
DECLARE @FSM nvarchar(1)
DECLARE @FSB nvarchar(1)
DECLARE @IsActive nvarchar(1)
DECLARE @IPin nvarchar(6)
DECLARE @CardSerialNb nvarchar(20)
DECLARE @Username nvarchar(25)
DECLARE @AccessMethod nvarchar(1)
DECLARE @ActionUsername nvarchar(50)
*/

IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME='ParseCardSerialNb')
BEGIN
    -- ParseCardSerialNb exists so use it
    SET @CardSerialNb = dbo.ParseCardSerialNb(@CardSerialNb)
END

DECLARE @LessonActive char(1)
DECLARE @CurrentFSM char(1)
DECLARE @CurrentFSB char(1)
DECLARE @CurrentYear int
SET @LessonActive = CASE @IsActive WHEN 'Y' THEN 'Y' WHEN 'G' THEN 'Y' ELSE 'N' END
SET @IsActive = CASE @IsActive WHEN 'Y' THEN 'Y' WHEN 'G' THEN 'N' ELSE 'N' END
SET @CurrentFSM = 'N'
SET @CurrentFSB = 'N'
SET @CurrentYear = NULL

CREATE TABLE #StudentDetails (Year int, FSM char(1) COLLATE DATABASE_DEFAULT, FSB char(1) COLLATE DATABASE_DEFAULT)

DECLARE @SQL nvarchar(4000)
SET @SQL = 'SELECT Year, COALESCE(FreeLunch, ''N''), '+
                CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Students' AND COLUMN_NAME='FreeBreakfast') THEN 'COALESCE(FreeBreakfast, ''N'')' ELSE '''N''' END +
                ' FROM Students WHERE StudentId=' + CAST(@StudentId AS nvarchar(10))

INSERT INTO #StudentDetails
EXEC(@SQL)

IF EXISTS (SELECT 1 FROM #StudentDetails)
BEGIN
    SELECT  @CurrentFSM = FSM,
            @CurrentFSB = FSB,
            @CurrentYear = [Year]
    FROM    #StudentDetails
END

DROP TABLE #StudentDetails

IF @StudentId=0
BEGIN
    -- Create Student
    DECLARE @DefaultLunchEntitlement char(1)

    SELECT	@DefaultLunchEntitlement = COALESCE(sValue, 'N')
    FROM	SystemVariables
    WHERE	Parameter = 'INT_DefLunchEntitle'

    INSERT INTO Students
    (LastName, FirstName, MISId, Year, IsActive, LessonActive, FreeLunch, IPin, CardSerialNb, Gender, IPinRegistration, Username, ImportSource, LunchEntitlement)
    VALUES (@LastName, @FirstName, @MISId, @Year, @IsActive, @LessonActive, @FSM, @IPin, @CardSerialNb, CASE WHEN @Gender='U' THEN NULL ELSE @Gender END, @AccessMethod, @Username, 'X', @DefaultLunchEntitlement)

    -- Load up new ID
    SET @StudentId = SCOPE_IDENTITY()

    IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='LUNCH_Entitlement')
    BEGIN
        -- Create Lunch Entitlement 
        INSERT INTO LUNCH_Entitlement
        (PersonId, PersonType, MealTypeId, LunchEntitlement)
        SELECT	@StudentId, 'S', 1, @DefaultLunchEntitlement
        WHERE NOT EXISTS (SELECT	1
                            FROM	LUNCH_Entitlement
                            WHERE	LUNCH_Entitlement.PersonId = @StudentId AND
                                    LUNCH_Entitlement.PersonType = 'S' AND
                                    LUNCH_Entitlement.MealTypeId = 1)
    END

    -- call history generation - this will also create other meal entitelments if the DB supports this
    EXEC HIST_GenerateLunchEntitlement @StudentId=@StudentId
END
ELSE
BEGIN
    -- Update Student
    UPDATE	Students
	SET		LastName = @LastName,
			FirstName = @FirstName,
			MISId = @MISId,
			Year = @Year,
			IsActive = @IsActive,
			LessonActive = @LessonActive,	
			IPin = @IPin,
			CardSerialNb = @CardSerialNb,
			Gender = CASE WHEN @Gender='U' THEN NULL ELSE @Gender END,
			IPinRegistration = @AccessMethod,
            Username = @Username
	WHERE	StudentId = @StudentId
END

-- Now we have @StudentId, carry on
IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME='CASH_CCM_UpdateFSLEntitlement')
BEGIN
    IF @CurrentFSM<>@FSM
    BEGIN
        -- Only need to update if different (will generate history and log)
        EXEC CASH_CCM_UpdateFSLEntitlement @StudentId, @FSM, @ActionUsername
    END
END

IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME='CASH_CCM_UpdateBreakfastEntitlement')
BEGIN
    IF @CurrentFSB<>@FSB
    BEGIN
        -- Only need to update if different (will generate history and log)
        EXEC CASH_CCM_UpdateBreakfastEntitlement @StudentId, @FSB, @ActionUsername
    END
END

-- remove any student duty entitlements if this student is flagged as FSM or FSB
IF @FSM = 'Y' OR @FSB = 'Y'
BEGIN
    UPDATE	CASH_Account
    SET		DutyMealValue = NULL
    WHERE	PersonId = @StudentId AND
            IsStudent = 'Y'
            
    DELETE FROM CASH_StudentDutyEntitlements
    WHERE	StudentId = @StudentId
END

-- Remove any reg group memberships
DELETE FROM LR_GroupMembers
WHERE   COALESCE(PersonType, 'S') = 'S' AND
        StudentId = @StudentId AND EXISTS (SELECT   1
                                            FROM    LR_Groups
                                            WHERE   LR_GroupMembers.GroupId = LR_Groups.GroupId AND 
                                                    GroupType='R')

IF @GroupId IS NOT NULL
BEGIN
    -- Create the new reg group membership
    INSERT INTO LR_GroupMembers
	(StudentId, GroupId, PersonType)
	VALUES (@StudentId, @GroupId, 'S')
END

IF COALESCE(@CurrentYear, -999) <> COALESCE(@Year, -999) AND
    EXISTS (SELECT 1 FROM LR_Groups WHERE GroupType='Y')
BEGIN
    -- Year group has changed and there are Year Groups so manage
    DELETE FROM LR_GroupMembers
    WHERE   COALESCE(PersonType, 'S') = 'S' AND
            StudentId = @StudentId AND EXISTS (SELECT   1
                                                FROM    LR_Groups
                                                WHERE   LR_GroupMembers.GroupId = LR_Groups.GroupId AND 
                                                        GroupType='Y')
    
    INSERT INTO LR_Groups
    (GroupName, GroupType, ImportSource, MISSystemId)
    SELECT  NCDesc, 'Y', 'M', 0
    FROM    NCYears
    WHERE   NCYear = @Year AND
            NOT EXISTS (SELECT 1 FROM LR_Groups WHERE GroupType='Y' AND GroupName = NCDesc)

    INSERT INTO LR_GroupMembers
    (GroupId, StudentId, PersonType)
    SELECT	GroupId, @StudentId, 'S'
    FROM    NCYears INNER JOIN LR_Groups ON
                NCYear = @Year AND
                NCDesc = GroupName AND
                GroupType='Y'

    -- Remove any year groups that no longer have members
    DELETE FROM LR_Groups
    WHERE   GroupType='Y' AND
            NOT EXISTS (SELECT  1
                        FROM    LR_GroupMembers
                        WHERE   LR_Groups.GroupId = LR_GroupMembers.GroupId)
END

--- Run the assign group pin stored proc so that matching groups are updated if necessary
EXEC WA_AssignStudentGroupPin @StudentId = @StudentId

SELECT @StudentId AS StudentId";
            }
            else if (SProcName.Equals("UM_CardHistory", StringComparison.CurrentCultureIgnoreCase))
            {
                // Set together with @PersonId for person mode; pass DBNull.Value for both to
                // search by card instead.
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                // Person mode needs both @PersonType and @PersonId non-NULL; if only one is set,
                // the batch falls through to card mode.
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);
                // Used only when person mode is not selected. It is normalised by
                // dbo.ParseCardSerialNb, when that function exists, before the case-insensitive
                // match.
                retVal.Parameters.Add("@CardSerialNb", SqlDbType.NVarChar, 20);

                // Returns card history in one of two modes, or nothing if HIST_CardSerialNb is
                // absent. Person mode lists the person's current cards (EndDate NULL) first, then
                // ended ones, each newest start first. The identity column Id records that
                // insertion order, and the final ORDER BY Id keeps it. Card mode lists who has
                // held the card, latest history entry first. Display names are built as in
                // UM_PersonDisplayName, with 'Unknown ...' wherever none is found.
                retVal.CommandText = @"-- PseudoProcedure[UM_CardHistory]
/*
DECLARE @PersonType char(1)
DECLARE @PersonId int
DECLARE @CardSerialNb nvarchar(20)
--SET @PersonType='S'
--SET @PersonId=12802
--SET @CardSerialNb=NULL
SET @CardSerialNb='5152'
*/

SET DATEFORMAT DMY
DECLARE @Today nvarchar(25)

SET @Today = CONVERT(nvarchar, GetDate(), 103)

DECLARE @CashlessEnabled char(1)
SELECT	@CashlessEnabled = COALESCE(sValue, 'N')
FROM	SystemVariables
WHERE	Parameter='CashlessCatering'

DECLARE @SQL nvarchar(4000)

CREATE TABLE #Results ( Id int identity(1, 1),
						PersonType char(1) COLLATE DATABASE_DEFAULT,
						PersonId int,
						DisplayName nvarchar(400) COLLATE DATABASE_DEFAULT,
						CardSerialNb nvarchar(20) COLLATE DATABASE_DEFAULT,
						StartDate datetime,
						EndDate datetime )

IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='HIST_CardSerialNb')
BEGIN
	-- History exists
	IF @PersonId IS NOT NULL AND @PersonType IS NOT NULL
	BEGIN
		-- Person Card History
		INSERT INTO #Results
		(CardSerialNb, StartDate, EndDate)
		SELECT	CardSerialNb, StartDate, EndDate
		FROM	HIST_CardSerialNb
		WHERE	PersonType = @PersonType AND
				PersonId = @PersonId AND
				EndDate IS NULL
		ORDER BY StartDate DESC

		INSERT INTO #Results
		(CardSerialNb, StartDate, EndDate)
		SELECT	CardSerialNb, StartDate, EndDate
		FROM	HIST_CardSerialNb
		WHERE	PersonType = @PersonType AND
				PersonId = @PersonId AND
				EndDate IS NOT NULL
		ORDER BY StartDate DESC
	END
	ELSE IF @CardSerialNb IS NOT NULL
	BEGIN
		-- Card History
		IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME='ParseCardSerialNb')
		BEGIN
			-- Exists so parse
			SET @CardSerialNb = dbo.ParseCardSerialNb(@CardSerialNb)
		END

		INSERT INTO #Results
		(PersonType, PersonId, StartDate, EndDate)
		SELECT	PersonType, PersonId, StartDate, EndDate
		FROM	HIST_CardSerialNb
		WHERE	UPPER(CardSerialNb) = UPPER(@CardSerialNb)
		ORDER BY Id DESC
	END
END

-- Update DisplayNames
UPDATE  #Results
SET     DisplayName = tDisplayName
FROM
(SELECT	Student.StudentId, FirstName + ' ' + LastName + CASE WHEN COALESCE([Status], GroupName) IS NULL THEN '' ELSE ' (' + COALESCE([Status], GroupName) + ')' END AS tDisplayName
FROM	(SELECT	StudentId, RTRIM(COALESCE(Students.LastName, '')) AS LastName, RTRIM(COALESCE(Students.FirstName, '')) AS FirstName,
                IsActive, LessonActive, CashlessActive, PreAdmission,
                CASE	WHEN IsActive='Y' THEN NULL 
                        WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='Y' THEN NULL
                        WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN NULL
                        WHEN IsActive='N' AND COALESCE(LessonActive, IsActive)='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(PreAdmission, 'N')='Y' THEN 'Future'
                        ELSE 'Left'
                END AS [Status]
        FROM	#Results INNER JOIN Students ON 
                PersonType='S' AND PersonId=StudentId) Student LEFT OUTER JOIN
                (SELECT	StudentId, GroupName
                FROM	(SELECT GroupId, StudentId
                        FROM	LR_GroupMembers 
                        WHERE	COALESCE(PersonType, 'S')='S') StudentGroups INNER JOIN LR_Groups ON 
                                    LR_Groups.GroupId=StudentGroups.GroupId AND
                                    LR_Groups.GroupType='R') RegGroups ON Student.StudentId=RegGroups.StudentId) Studs
WHERE   PersonType='S' AND
        PersonId = StudentId

CREATE TABLE #UMDetails (UMPersonId int, UMFutureStaff char(1) COLLATE DATABASE_DEFAULT)

SET @SQL = 'SELECT StaffId, ' +
                CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='LR_Staff' AND COLUMN_NAME='FutureStaff') THEN 'FutureStaff' ELSE 'NULL' END +
                ' FROM LR_Staff INNER JOIN #Results ON PersonId = StaffId AND PersonType=''T'''

INSERT INTO #UMDetails
EXEC(@SQL)

UPDATE  #Results
SET     DisplayName = tDisplayName
FROM
(SELECT	StaffId, CASE WHEN COALESCE(Title, '')='' THEN '' ELSE RTRIM(Title) + ' ' END + RTRIM(COALESCE(FirstName, '')) + ' ' + RTRIM(COALESCE(LastName, '')) +
        CASE	WHEN COALESCE(IsActive, 'N')='Y' THEN ''
                WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='Y' AND @CashlessEnabled='Y' THEN ' (Cashless)'
                WHEN COALESCE(IsActive, 'N')='N' AND COALESCE(CashlessActive, 'N')='N' AND COALESCE(UMFutureStaff, 'N')='Y' THEN ' (Future)'
                ELSE ' (Left)' END AS tDisplayName
FROM	LR_Staff INNER JOIN #UMDetails ON StaffId = UMPersonId) Staff
WHERE   PersonType='T' AND
        PersonId = StaffId

DROP TABLE #UMDetails

UPDATE  #Results
SET     DisplayName = tDisplayName
FROM
(SELECT	VisitorId, CASE WHEN COALESCE(Title, '')='' THEN '' ELSE RTRIM(Title) + ' ' END + RTRIM(COALESCE(Visitors.FirstName, '')) + ' ' + RTRIM(COALESCE(Visitors.LastName, '')) + CASE WHEN ResolvedActive='Y' THEN '' ELSE ' (Inactive)' END AS tDisplayName
FROM	dbo.ResolvedVisitors(@Today) Visitors INNER JOIN #Results ON 
            Visitors.VisitorId = #Results.PersonId AND
            PersonType='V') Visitors
WHERE   PersonType='V' AND
        PersonId = VisitorId

SELECT	PersonType, PersonId, COALESCE(DisplayName, 'Unknown ' + CASE PersonType WHEN 'S' THEN 'Student' WHEN 'T' THEN 'Staff' WHEN 'V' THEN 'Visitor' ELSE 'Person' END) AS DisplayName,
		CardSerialNb, StartDate, EndDate
FROM	#Results
ORDER BY Id

DROP TABLE #Results";
            }
            else if (SProcName.Equals("UM_VisitorTypeDetails", StringComparison.CurrentCultureIgnoreCase))
            {
                // 0 returns a blank form with SystemType 'N'; other ids return the stored row, or
                // nothing if the id is absent.
                retVal.Parameters.Add("@VisitorTypeId", SqlDbType.Int);

                // SystemType 1 is reported as 'Y' and any other value as 'N';
                // UM_SaveVisitorTypeDetails uses the same column to keep system types at the top
                // of the order.
                retVal.CommandText = @"-- PseudoProcedure[UM_VisitorTypeDetails]
/*
DECLARE @VisitorTypeId int
SET @VisitorTypeId=1
*/
IF @VisitorTypeId=0
BEGIN
	SELECT @VisitorTypeId AS VisitorTypeId, '' AS TypeDescription, 'N' AS SystemType
END
ELSE
BEGIN
	SELECT	VisitorTypeId, TypeDescription, CASE WHEN SystemType=1 THEN 'Y' ELSE 'N' END AS SystemType
	FROM	VisitorTypes
	WHERE	VisitorTypeId = @VisitorTypeId
END";
            }
            else if (SProcName.Equals("UM_SaveVisitorTypeDetails", StringComparison.CurrentCultureIgnoreCase))
            {
                // 0 creates a new type; any other value renames that type.
                retVal.Parameters.Add("@VisitorTypeId", SqlDbType.Int);
                // New or replacement description; it also decides the type's place in the
                // alphabetical renumbering.
                retVal.Parameters.Add("@TypeDescription", SqlDbType.NVarChar, 50);

                // Creates a type or renames one, then renumbers every type's DisplayOrder from 1:
                // system types first, then by description. A new type gets the id one above the
                // current maximum, is not a system type, and takes DisplayOrder 999 as a
                // placeholder. With a system type 'Unspecified', an existing 'Parent' and a new
                // 'Contractor', the order becomes Unspecified 1, Contractor 2, Parent 3. The
                // placeholder never survives because the renumbering covers every row. The id is
                // returned as VisitorTypeId.
                retVal.CommandText = @"-- PseudoProcedure[UM_SaveVisitorTypeDetails]
/*
DECLARE @VisitorTypeId int
DECLARE @TypeDescription nvarchar(50)
*/

IF @VisitorTypeId = 0
BEGIN
	DECLARE @NewVisitorTypeId int
	SELECT	@NewVisitorTypeId = MAX(VisitorTypeId)+1 FROM VisitorTypes

	INSERT INTO VisitorTypes
	(VisitorTypeId, TypeDescription, SystemType, DisplayOrder)
	VALUES (@NewVisitorTypeId, @TypeDescription, 0, 999)

	SET @VisitorTypeId = @NewVisitorTypeId
END
ELSE
BEGIN
	UPDATE	VisitorTypes
	SET		TypeDescription = @TypeDescription
	WHERE	VisitorTypeId = @VisitorTypeId
END

-- Now re-order the list of visitor types with unspecified at the top and the rest alphabetically

CREATE TABLE #VTypeOrder ( OrderId int identity(1, 1), VisitorTypeId int )

INSERT INTO #VTypeOrder
(VisitorTypeId)
SELECT	VisitorTypeId
FROM	VisitorTypes
ORDER BY SystemType DESC, TypeDescription

UPDATE	VisitorTypes
SET		DisplayOrder = OrderId
FROM	#VTypeOrder
WHERE	VisitorTypes.VisitorTypeId = #VTypeOrder.VisitorTypeId

DROP TABLE #VTypeOrder

SELECT @VisitorTypeId AS VisitorTypeId";
            }
            else if (SProcName.Equals("UM_DeletePerson", StringComparison.CurrentCultureIgnoreCase))
            {
                retVal.Parameters.Add("@PersonType", SqlDbType.Char, 1);
                retVal.Parameters.Add("@PersonId", SqlDbType.Int);
                // Hands deletion to WA_DeleteStudent or WA_DeleteStaff, whose output forms the
                // result. Visitors are never deleted: the batch returns a Result row saying so.
                // Any other code returns 'Unknown person type [X]' for code X.
                retVal.CommandText = @"-- PseudoProcedure[UM_DeletePerson]
/*
DECLARE @PersonType char(1)
DECLARE @PersonId int
*/
IF @PersonType='S'
BEGIN
	EXEC WA_DeleteStudent @StudentId=@PersonId
END
ELSE IF @PersonType='T'
BEGIN
	EXEC WA_DeleteStaff @StaffId=@PersonId
END
ELSE IF @PersonType='V'
BEGIN
	SELECT 'It is not possible to delete visitors' AS Result
END
ELSE
BEGIN
	SELECT 'Unknown person type [' + @PersonType + ']' AS Result
END";
            }
            else
            {
                // Unknown names return null rather than throwing, so a caller has to test the
                // result before using it.
                retVal = null;
            }

            return retVal;
        }
    }
}

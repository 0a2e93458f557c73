-- The plainest tables (and rows) with which AppConnection.Initialize starts on PostgreSQL and the query jobs run.
-- Load into a fresh database:  psql -h 127.0.0.1 -U dorravex -d dorravex -f schema.sql
-- The tables belong to the database owner, whoever loads the file (a superuser as well).
-- A table that a system entity schema class describes has all the class's columns (an entity save writes them all).
DO $$ BEGIN
	EXECUTE format('SET ROLE %I', (SELECT pg_get_userbyid(datdba) FROM pg_database WHERE datname = current_database()));
END $$;

-- System settings: the start reads the settings DefaultTimeZone (may be absent) and ConfigurationVersion; an entity
-- save of SysSettings writes the columns of its schema.
CREATE TABLE "SysSettings" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"Code" varchar(250) NOT NULL,
	"Description" text NOT NULL DEFAULT '',
	"ValueTypeName" varchar(250) NOT NULL,
	"IsPersonal" boolean NOT NULL DEFAULT false,
	"IsCacheable" boolean NOT NULL DEFAULT true,
	"IsSSPAvailable" boolean NOT NULL DEFAULT false,
	"ReferenceSchemaUId" uuid,
	"SysFolderId" uuid
);

-- Setting values, written with their audit columns; the value column is the base DB type name + "Value" (ShortText
-- reads TextValue).
CREATE TABLE "SysSettingsValue" (
	"Id" uuid PRIMARY KEY,
	"SysSettingsId" uuid NOT NULL REFERENCES "SysSettings"("Id"),
	"SysAdminUnitId" uuid,
	"Position" integer NOT NULL DEFAULT 0,
	"TextValue" text NOT NULL DEFAULT '',
	"IntegerValue" integer NOT NULL DEFAULT 0,
	"FloatValue" numeric(18,8) NOT NULL DEFAULT 0,
	"BooleanValue" boolean NOT NULL DEFAULT false,
	"DateTimeValue" timestamp,
	"GuidValue" uuid,
	"BinaryValue" bytea,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid
);

-- Cultures; Name is a .NET culture name (an unknown name fails the start).
CREATE TABLE "SysCulture" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL,
	"Description" varchar(250) NOT NULL DEFAULT '',
	"Active" boolean NOT NULL DEFAULT true
);

-- Contacts: joined as CreatedBy and ModifiedBy by entity fetches; the user's login reads the contact's account and
-- photo; an entity save of Contact writes the columns of its schema.
CREATE TABLE "Contact" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"AccountId" uuid,
	"PhotoId" uuid,
	"Description" varchar(250) NOT NULL DEFAULT '',
	"Email" varchar(250) NOT NULL DEFAULT ''
);

-- Administration units (users and groups): the example's and the tests' table.
CREATE TABLE "SysAdminUnit" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL,
	"Description" varchar(250) NOT NULL DEFAULT '',
	"ParentRoleId" uuid,
	"ContactId" uuid REFERENCES "Contact"("Id"),
	"AccountId" uuid,
	"IsDirectoryEntry" boolean NOT NULL DEFAULT false,
	"TimeZoneId" varchar(250) NOT NULL DEFAULT '',
	"UserPassword" varchar(250) NOT NULL DEFAULT '',
	"SysAdminUnitTypeValue" integer NOT NULL DEFAULT 0,
	"SysCultureId" uuid,
	"Active" boolean NOT NULL DEFAULT true,
	"LoggedIn" boolean NOT NULL DEFAULT false,
	"LoginAttemptCount" integer NOT NULL DEFAULT 0,
	"SourceControlLogin" varchar(250) NOT NULL DEFAULT '',
	"SourceControlPassword" varchar(250) NOT NULL DEFAULT '',
	"ConnectionType" integer NOT NULL DEFAULT 0,
	"UnblockTime" timestamp,
	"PasswordExpireDate" timestamp,
	"ForceChangePassword" boolean NOT NULL DEFAULT false,
	"DateTimeFormatId" uuid,
	"LDAPEntryDN" text NOT NULL DEFAULT '',
	"SynchronizeWithLDAP" boolean NOT NULL DEFAULT false,
	"Email" varchar(250) NOT NULL DEFAULT '',
	"OpenIDSub" varchar(250) NOT NULL DEFAULT ''
);

-- Workspaces: read by AppConnection.InitializeWorkspace.
CREATE TABLE "SysWorkspace" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL,
	"Description" varchar(250) NOT NULL DEFAULT '',
	"IsDefault" boolean NOT NULL DEFAULT false,
	"Number" integer NOT NULL DEFAULT 0,
	"Version" integer NOT NULL DEFAULT 0,
	"RepositoryUri" varchar(250) NOT NULL DEFAULT '',
	"WorkingCopyPath" varchar(250) NOT NULL DEFAULT '',
	"RepositoryRevisionNumber" integer NOT NULL DEFAULT 0,
	"BuildODataStartedId" uuid,
	"AssemblyData" bytea
);

INSERT INTO "SysCulture"("Id", "Name") VALUES ('a5420246-0a8e-e111-84a3-00155d054c03', 'en-US');
INSERT INTO "Contact"("Id", "Name") VALUES ('410006e1-ca4e-4502-a9ec-e54d922d2c00', 'Supervisor');
INSERT INTO "SysAdminUnit"("Id", "Name", "SysAdminUnitTypeValue", "ContactId", "SysCultureId") VALUES
	('a29a3ba5-4b0d-de11-9a51-005056c00008', 'All employees', 1, NULL, NULL),
	('7f3b869f-34f3-4f20-ab4d-7480a5fdf647', 'Supervisor', 4, '410006e1-ca4e-4502-a9ec-e54d922d2c00',
		'a5420246-0a8e-e111-84a3-00155d054c03');
INSERT INTO "SysWorkspace"("Id", "Name", "IsDefault") VALUES ('a00051f4-cde3-4f3f-b08e-c5ad1a5c735a', 'Default', true);

-- The start compares major.minor.build of this value with DorraVex.Core's version; default values are stored
-- against the general root group a29a3ba5-4b0d-de11-9a51-005056c00008.
INSERT INTO "SysSettings"("Id", "Name", "Code", "ValueTypeName") VALUES
	('2c8ff6a4-4a3f-4c8b-9a0e-0d3b5c2f7a01', 'Configuration version', 'ConfigurationVersion', 'ShortText');
INSERT INTO "SysSettingsValue"("Id", "SysSettingsId", "SysAdminUnitId", "TextValue") VALUES
	('6e1d0b7c-93a2-4f55-8c1e-5b7f2d4a9c02', '2c8ff6a4-4a3f-4c8b-9a0e-0d3b5c2f7a01',
		'a29a3ba5-4b0d-de11-9a51-005056c00008', '1.0.0.0');

-- System settings job: a user's value is the first, by Position,
-- of the rows of the user and of the roles it holds (SysAdminUnitInRole: the Supervisor holds the root group,
-- where default values are stored); Integer settings whose values the tests read and change (TestSettingsMaximum
-- has a Max rule in the tests' configuration file).
CREATE TABLE IF NOT EXISTS "SysAdminUnitInRole" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"SysAdminUnitId" uuid NOT NULL REFERENCES "SysAdminUnit"("Id") ON DELETE CASCADE,
	"SysAdminUnitRoleId" uuid NOT NULL REFERENCES "SysAdminUnit"("Id") ON DELETE CASCADE,
	"Source" integer,
	"SourceAdminUnitId" uuid
);
-- tsp_SetRecordPosition puts a row at a position among the rows that share its grouping columns (a negative or
-- too large position: last) and numbers the group's rows from 0 in their order.
CREATE OR REPLACE PROCEDURE "tsp_SetRecordPosition"("TableName" text, "PrimaryColumnName" text,
	"PrimaryColumnValue" uuid, "GrouppingColumnNames" text, "Position" integer)
LANGUAGE plpgsql AS $$
DECLARE
	group_condition text;
	others_count integer;
	new_position integer;
BEGIN
	SELECT string_agg(format('t.%1$I IS NOT DISTINCT FROM r.%1$I', trim(name)), ' AND ')
		INTO group_condition FROM unnest(string_to_array("GrouppingColumnNames", ',')) AS name;
	EXECUTE format('SELECT count(*) FROM %1$I AS t, %1$I AS r WHERE r.%2$I = $1 AND t.%2$I <> $1 AND %3$s',
		"TableName", "PrimaryColumnName", group_condition) INTO others_count USING "PrimaryColumnValue";
	new_position := CASE WHEN "Position" < 0 OR "Position" > others_count THEN others_count ELSE "Position" END;
	EXECUTE format('UPDATE %1$I AS u SET "Position" = o.n + CASE WHEN o.n >= $2 THEN 1 ELSE 0 END
		FROM (SELECT t.%2$I AS id, row_number() OVER (ORDER BY t."Position", t.%2$I) - 1 AS n
			FROM %1$I AS t, %1$I AS r WHERE r.%2$I = $1 AND t.%2$I <> $1 AND %3$s) AS o
		WHERE u.%2$I = o.id', "TableName", "PrimaryColumnName", group_condition)
		USING "PrimaryColumnValue", new_position;
	EXECUTE format('UPDATE %1$I SET "Position" = $2 WHERE %2$I = $1', "TableName", "PrimaryColumnName")
		USING "PrimaryColumnValue", new_position;
END $$;
INSERT INTO "SysAdminUnitInRole"("Id", "SysAdminUnitId", "SysAdminUnitRoleId") VALUES
	('5b0e7d3a-1c64-4f1e-9d2b-8a7c3e6f4b10', '7f3b869f-34f3-4f20-ab4d-7480a5fdf647',
		'a29a3ba5-4b0d-de11-9a51-005056c00008');
INSERT INTO "SysSettings"("Id", "Name", "Code", "ValueTypeName") VALUES
	('5b0e7d3a-1c64-4f1e-9d2b-8a7c3e6f4b11', 'Test settings integer', 'TestSettingsInteger', 'Integer'),
	('5b0e7d3a-1c64-4f1e-9d2b-8a7c3e6f4b13', 'Test settings maximum', 'TestSettingsMaximum', 'Integer');
INSERT INTO "SysSettingsValue"("Id", "SysSettingsId", "SysAdminUnitId", "IntegerValue") VALUES
	('5b0e7d3a-1c64-4f1e-9d2b-8a7c3e6f4b12', '5b0e7d3a-1c64-4f1e-9d2b-8a7c3e6f4b11',
		'a29a3ba5-4b0d-de11-9a51-005056c00008', 10),
	('5b0e7d3a-1c64-4f1e-9d2b-8a7c3e6f4b14', '5b0e7d3a-1c64-4f1e-9d2b-8a7c3e6f4b13',
		'a29a3ba5-4b0d-de11-9a51-005056c00008', 50);

-- Entities job: an entity save reads the number of licences (none: demo mode, whose record limit leaves system
-- schemas alone).
CREATE TABLE "SysLic" (
	"Id" uuid PRIMARY KEY,
	"SysLicPackageId" uuid,
	"LicVersion" varchar(250) NOT NULL DEFAULT '',
	"Count" integer NOT NULL DEFAULT 0,
	"StartDate" date,
	"DueDate" date,
	"Key" text NOT NULL DEFAULT '',
	"LicType" integer NOT NULL DEFAULT 0,
	"SSPSchemaCount" integer NOT NULL DEFAULT 0,
	"SSPAdministratedSchemaCount" integer NOT NULL DEFAULT 0
);

-- Entities job: lookups of SysAdminUnit that an entity fetch joins for their display values. An entity save of Account
-- writes the columns of its schema; LicManager reads the type of the customer's account (Account.TypeId); the
-- user's login reads the date format code of the user's language.
CREATE TABLE "Account" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"Description" varchar(250) NOT NULL DEFAULT '',
	"TypeId" uuid
);
CREATE TABLE "SysLanguage" (
	"Id" uuid PRIMARY KEY,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"Code" varchar(250) NOT NULL DEFAULT ''
);

-- Code generation job: packages and schema records that the process schema manager reads at its start (the entity
-- schema generator writes each entity's events process through that manager).
CREATE TABLE "SysPackage" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"UId" uuid NOT NULL,
	"Name" varchar(250) NOT NULL,
	"Description" text NOT NULL DEFAULT '',
	"Version" varchar(250) NOT NULL DEFAULT '',
	"Type" integer NOT NULL DEFAULT 0,
	"SysRepositoryId" uuid,
	"RepositoryRevisionNumber" integer NOT NULL DEFAULT 0,
	"IsLocked" boolean NOT NULL DEFAULT false,
	"IsChanged" boolean NOT NULL DEFAULT false,
	"Maintainer" varchar(250) NOT NULL DEFAULT '',
	"InstallType" integer NOT NULL DEFAULT 0,
	"Position" integer NOT NULL DEFAULT 0,
	"SysWorkspaceId" uuid REFERENCES "SysWorkspace"("Id")
);

CREATE TABLE "SysPackageDependency" (
	"Id" uuid PRIMARY KEY,
	"SysPackageId" uuid REFERENCES "SysPackage"("Id") ON DELETE CASCADE,
	"DependOnPackageId" uuid REFERENCES "SysPackage"("Id") ON DELETE CASCADE
);

CREATE TABLE "SysSchema" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"IsLocked" boolean NOT NULL DEFAULT false,
	"IsChanged" boolean NOT NULL DEFAULT false,
	"Description" text NOT NULL DEFAULT '',
	"LockedById" uuid,
	"ClientContentModifiedOn" timestamp,
	"StructureModifiedOn" timestamp,
	"LastError" text,
	"UId" uuid NOT NULL,
	"Name" varchar(250) NOT NULL,
	"Caption" varchar(250) NOT NULL DEFAULT '',
	"ManagerName" varchar(250) NOT NULL DEFAULT '',
	"ExtendParent" boolean NOT NULL DEFAULT false,
	"DenyExtending" boolean NOT NULL DEFAULT false,
	"IsNetStandard" boolean NOT NULL DEFAULT false,
	"Checksum" varchar(250) NOT NULL DEFAULT '',
	"MetaDataModifiedOn" timestamp,
	"Descriptor" bytea,
	"ParentId" uuid,
	"SysPackageId" uuid REFERENCES "SysPackage"("Id") ON DELETE CASCADE,
	"MetaData" bytea
);

CREATE TABLE "SysSchemaProperty" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysSchemaId" uuid REFERENCES "SysSchema"("Id"),
	"Name" varchar(250) NOT NULL,
	"Value" text NOT NULL DEFAULT ''
);

-- Resource texts: saving a schema writes them marked as changed (a workspace copy inserts them without Id).
CREATE TABLE "SysLocalizableValue" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysSchemaId" uuid REFERENCES "SysSchema"("Id"),
	"SysPackageId" uuid REFERENCES "SysPackage"("Id") ON DELETE CASCADE,
	"SysCultureId" uuid REFERENCES "SysCulture"("Id"),
	"Key" text NOT NULL DEFAULT '',
	"Value" text NOT NULL DEFAULT '',
	"ResourceType" integer NOT NULL DEFAULT 0,
	"ImageData" bytea,
	"ResourceManager" varchar(250) NOT NULL DEFAULT '',
	"IsChanged" boolean NOT NULL DEFAULT false
);

CREATE TABLE "SysSchemaUserProperty" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysSchemaId" uuid REFERENCES "SysSchema"("Id"),
	"Name" varchar(250) NOT NULL,
	"Value" varchar(250) NOT NULL DEFAULT ''
);

-- CRUD data service job: the portal security engine reads the schemas granted to the portal in the workspace; a
-- query on a schema that may not be read selects from SysEmpty, which has no rows.
CREATE TABLE "SysSSPEntitySchemaAccessList" (
	"Id" uuid PRIMARY KEY,
	"EntitySchemaUId" uuid NOT NULL,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"IsPreset" boolean NOT NULL DEFAULT false
);
CREATE TABLE "VwSysEntitySchemaInWorkspace" (
	"UId" uuid NOT NULL,
	"Name" varchar(250) NOT NULL,
	"SysWorkspaceId" uuid NOT NULL,
	"Id" uuid,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"ManagerName" varchar(250) NOT NULL DEFAULT '',
	"ParentId" uuid,
	"ExtendParent" boolean NOT NULL DEFAULT false,
	"IsChanged" boolean NOT NULL DEFAULT false,
	"NeedUpdateSourceCode" boolean NOT NULL DEFAULT false,
	"SysPackageId" uuid,
	"PackageUId" uuid,
	"NeedUpdateStructure" boolean NOT NULL DEFAULT false
);
CREATE TABLE "SysEmpty" (
	"Id" uuid PRIMARY KEY
);

-- Login job: the licence check of a login reads the user's licensed packages (SysLic, SysLicPackage, SysLicUser);
-- the tables hold no licence, so the check sees demo mode (no SysLic row) as the program defines it.
CREATE TABLE IF NOT EXISTS "SysLicPackage" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"Description" varchar(250) NOT NULL DEFAULT '',
	"Operations" text NOT NULL DEFAULT '',
	"Key" text NOT NULL DEFAULT '',
	"PublicKey" text NOT NULL DEFAULT '',
	"IsSsp" boolean NOT NULL DEFAULT false,
	"UseUserAssociation" boolean NOT NULL DEFAULT false,
	"ServerConditionMaxCount" integer NOT NULL DEFAULT 0
);
-- SysLicUser has the columns of its schema; the library's inserts of a user's licence give no Id.
CREATE TABLE IF NOT EXISTS "SysLicUser" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"SysLicPackageId" uuid,
	"SysUserId" uuid,
	"Active" boolean NOT NULL DEFAULT true,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid
);

-- Images job: the image store that ImageAPI writes and reads and EntityResource fetches images from.
CREATE TABLE "SysImage" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(500) NOT NULL DEFAULT '',
	"MimeType" varchar(500) NOT NULL DEFAULT '',
	"Data" bytea,
	"PreviewData" bytea,
	"HasRef" boolean NOT NULL DEFAULT false,
	"UploadedOn" timestamp
);

-- Operation log job: the operation log appender writes one SysOperationAudit row per logged operation, its type and
-- result looked up by Code (the names of OperationType and OperationResult) and its owner the operating contact.
CREATE TABLE "SysOperationType" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"Code" varchar(250) NOT NULL,
	"Name" varchar(250) NOT NULL DEFAULT ''
);
CREATE TABLE "SysOperationResult" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"Code" varchar(250) NOT NULL,
	"Name" varchar(250) NOT NULL DEFAULT ''
);
CREATE TABLE "SysOperationAudit" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Date" timestamp,
	"TypeId" uuid REFERENCES "SysOperationType"("Id"),
	"ResultId" uuid REFERENCES "SysOperationResult"("Id"),
	"OwnerId" uuid REFERENCES "Contact"("Id"),
	"ClientIP" varchar(250),
	"Description" text NOT NULL DEFAULT ''
);
INSERT INTO "SysOperationType"("Code") VALUES ('UserLogin'), ('UserSessionEnd'), ('SettingsEdit'),
	('OperationAuditArchive'), ('EntitySchemaOperationRightEdit'), ('EntitySchemaOperationRightDelete'),
	('EntitySchemaRecordDefRightEdit'), ('EntitySchemaRecordDefRightDelete'), ('EntitySchemaColumnRightEdit'),
	('EntitySchemaColumnRightDelete'), ('EntitySchemaRecordRightAdd'), ('EntitySchemaRecordRightEdit'),
	('EntitySchemaRecordRightDelete'), ('EntitySchemaExternalServiceRightEdit'),
	('EntitySchemaExternalServiceRightDelete'), ('AdminOperationRightEdit'), ('AdminOperationRightDelete'),
	('DeniedOperationAppend'), ('DeniedOperationEdit'), ('DeniedOperationDelete');
INSERT INTO "SysOperationResult"("Code") VALUES ('Success'), ('Failure');
-- The archive to which OperationLogUtilities.MoveToArchive moves the log rows: the same columns.
CREATE TABLE "SysOperationAuditArch" (LIKE "SysOperationAudit" INCLUDING ALL);

-- Org structure job: OrgStructureManager reads the units (SysAdminUnit), the users put into roles (SysUserInRole),
-- the rights delegations (SysAdminUnitGrantedRight) and the functional roles of organizational roles
-- (SysFuncRoleInOrgRole), and writes each user's roles to SysAdminUnitInRole with their source (AdminUnitRoleSources)
-- and the unit they come through (rows that go with their unit); the root role of portal users is the root of users
-- of other connection types.
CREATE TABLE "SysUserInRole" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"SysUserId" uuid NOT NULL REFERENCES "SysAdminUnit"("Id") ON DELETE CASCADE,
	"SysRoleId" uuid NOT NULL REFERENCES "SysAdminUnit"("Id") ON DELETE CASCADE,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid
);
CREATE TABLE "SysAdminUnitGrantedRight" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"GrantorSysAdminUnitId" uuid NOT NULL,
	"GranteeSysAdminUnitId" uuid NOT NULL
);
CREATE TABLE "SysFuncRoleInOrgRole" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"OrgRoleId" uuid NOT NULL,
	"FuncRoleId" uuid NOT NULL,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid
);
INSERT INTO "SysAdminUnit"("Id", "Name", "SysAdminUnitTypeValue") VALUES
	('720b771c-e7a7-4f31-9cfb-52cd21c3739f', 'All portal users', 1);

-- Record rights job: an ordinary user's query of a schema administered by records reads only the records that
-- the schema's rights table (Sys<Schema>Right) grants (Operation 0 = read, RightLevel >= 1) to the user or to a
-- role it holds (SysAdminUnitInRole); with deny rights the row at the lowest Position decides. The blanket
-- right CanSelectEverything is an administration operation that no one is granted here; the user's query also
-- reads the schema operation rights (none here: the schema is not administered by operations).
CREATE TABLE "UsrRightsRecord" (
	"Id" uuid PRIMARY KEY,
	"Name" varchar(250) NOT NULL DEFAULT ''
);
CREATE TABLE "SysUsrRightsRecordRight" (
	"Id" uuid PRIMARY KEY,
	"RecordId" uuid NOT NULL REFERENCES "UsrRightsRecord"("Id") ON DELETE CASCADE,
	"SysAdminUnitId" uuid NOT NULL REFERENCES "SysAdminUnit"("Id") ON DELETE CASCADE,
	"Operation" integer NOT NULL,
	"RightLevel" integer NOT NULL,
	"Position" integer NOT NULL DEFAULT 0
);
-- SysAdminOperation has the columns of its schema (the Rights job below).
CREATE TABLE "SysAdminOperation" (
	"Id" uuid PRIMARY KEY,
	"Code" varchar(250) NOT NULL,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"Description" varchar(250) NOT NULL DEFAULT '',
	"SysFolderId" uuid,
	"UseSystemOperationRestrictions" boolean NOT NULL DEFAULT false
);
CREATE TABLE "SysAdminOperationGrantee" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysAdminOperationId" uuid NOT NULL REFERENCES "SysAdminOperation"("Id"),
	"SysAdminUnitId" uuid NOT NULL REFERENCES "SysAdminUnit"("Id") ON DELETE CASCADE,
	"CanExecute" boolean NOT NULL,
	"Position" integer NOT NULL DEFAULT 0
);
INSERT INTO "SysAdminOperation"("Id", "Code") VALUES ('5b0d6f2e-8c1a-4a43-9e7d-2f6c3b1a9d01', 'CanSelectEverything');
CREATE TABLE "SysEntitySchemaOperationRight" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysAdminUnitId" uuid NOT NULL REFERENCES "SysAdminUnit"("Id") ON DELETE CASCADE,
	"SubjectSchemaUId" uuid NOT NULL,
	"CanRead" boolean NOT NULL DEFAULT false,
	"CanAppend" boolean NOT NULL DEFAULT false,
	"CanEdit" boolean NOT NULL DEFAULT false,
	"CanDelete" boolean NOT NULL DEFAULT false,
	"Position" integer NOT NULL DEFAULT 0
);

-- Profiles job: ProfileManager saves a contact's serialized profile of an object under a key (update first,
-- insert when no row was updated) and reads it back; a missing row leaves the object as it was.
CREATE TABLE "SysProfileData" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"ContactId" uuid NOT NULL,
	"ObjectId" uuid NOT NULL,
	"Key" varchar(250),
	"ObjectData" bytea
);

-- Client unit content job: the schema metadata, the content that the metadata processor extracts from it
-- (SysSchemaContent) and the schemas of the workspace through which the content provider reads that content.
CREATE TABLE "SysSchemaContent" (
	"Id" uuid PRIMARY KEY,
	"SysSchemaId" uuid REFERENCES "SysSchema"("Id") ON DELETE CASCADE,
	"ContentType" integer NOT NULL,
	"Content" bytea,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid
);
-- The dependencies of a client unit on other client units, which its manager saves with the schema.
CREATE TABLE "SysClientUnitSchemaDependency" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysSchemaId" uuid REFERENCES "SysSchema"("Id") ON DELETE CASCADE,
	"UId" uuid,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"CreatedInSchemaUId" uuid,
	"ModifiedInSchemaUId" uuid,
	"SchemaUId" uuid,
	"ManagerName" varchar(250) NOT NULL DEFAULT ''
);
CREATE VIEW "VwSysSchemaInWorkspace" AS
	SELECT "SysSchema"."Id", "SysSchema"."UId", "SysSchema"."Name", "SysPackage"."SysWorkspaceId",
		"SysPackage"."UId" AS "PackageUId", "SysSchema"."SysPackageId", "SysSchema"."ManagerName",
		"SysSchema"."MetaData", "SysSchema"."ExtendParent", "SysSchema"."ParentId", "SysSchema"."IsChanged",
		false AS "NeedUpdateSourceCode", "SysSchema"."CreatedOn", "SysSchema"."CreatedById", "SysSchema"."ModifiedOn",
		"SysSchema"."ModifiedById"
	FROM "SysSchema" INNER JOIN "SysPackage" ON "SysPackage"."Id" = "SysSchema"."SysPackageId";

-- Process schemas job: the processes excluded from execution, read when a process schema writes its metadata (an
-- entity save inserts them without Id).
CREATE TABLE "SysProcessDisabled" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"SysSchemaId" uuid NOT NULL,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"Description" varchar(250) NOT NULL DEFAULT ''
);

-- Schemas, packages and workspaces: the package elements (assemblies, SQL scripts and their dependencies, schema
-- data and its columns), the package hierarchy (each package with every package it depends on, itself at level
-- 0, at the length of the longest path), the references of entity schemas, schema sources, the workspace's
-- compiled modules, resource checksums and the repositories that packages name.
CREATE TABLE "SysRepository" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"Address" text NOT NULL DEFAULT '',
	"IsActive" boolean NOT NULL DEFAULT true
);
CREATE TABLE "SysRepositoryUser" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysRepositoryId" uuid REFERENCES "SysRepository"("Id") ON DELETE CASCADE,
	"SysAdminUnitId" uuid REFERENCES "SysAdminUnit"("Id") ON DELETE CASCADE,
	"Login" varchar(250) NOT NULL DEFAULT '',
	"Password" varchar(250) NOT NULL DEFAULT ''
);
CREATE TABLE "SysPackageReferenceAssembly" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"UId" uuid NOT NULL,
	"Name" varchar(250) NOT NULL,
	"SysPackageId" uuid REFERENCES "SysPackage"("Id") ON DELETE CASCADE,
	"IsLocked" boolean NOT NULL DEFAULT false,
	"IsChanged" boolean NOT NULL DEFAULT false,
	"FullName" text NOT NULL DEFAULT '',
	"Data" bytea,
	"IsNetStandard" boolean NOT NULL DEFAULT false
);
-- Body: the script's text in UTF-8, which the package storage writes and the installer runs; the installer marks scripts and
-- data that failed with NeedInstall and LastError.
CREATE TABLE "SysPackageSqlScript" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"UId" uuid NOT NULL,
	"Name" varchar(250) NOT NULL,
	"SysPackageId" uuid REFERENCES "SysPackage"("Id") ON DELETE CASCADE,
	"IsLocked" boolean NOT NULL DEFAULT false,
	"IsChanged" boolean NOT NULL DEFAULT false,
	"DBEngineType" integer NOT NULL DEFAULT 0,
	"InstallType" integer NOT NULL DEFAULT 0,
	"NeedInstall" boolean NOT NULL DEFAULT false,
	"LastError" text,
	"Body" bytea
);
CREATE TABLE "SysSqlScriptDependency" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysSqlScriptId" uuid NOT NULL REFERENCES "SysPackageSqlScript"("Id") ON DELETE CASCADE,
	"DependOnSqlScriptId" uuid NOT NULL REFERENCES "SysPackageSqlScript"("Id") ON DELETE CASCADE
);
CREATE TABLE "SysPackageSchemaData" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"UId" uuid NOT NULL,
	"Name" varchar(250) NOT NULL,
	"SysPackageId" uuid REFERENCES "SysPackage"("Id") ON DELETE CASCADE,
	"IsLocked" boolean NOT NULL DEFAULT false,
	"IsChanged" boolean NOT NULL DEFAULT false,
	"SysSchemaId" uuid REFERENCES "SysSchema"("Id"),
	"InstallType" integer NOT NULL DEFAULT 0,
	"Data" bytea,
	"FilterData" bytea,
	"NeedInstall" boolean NOT NULL DEFAULT false,
	"LastError" text
);
CREATE TABLE "SysPackageSchemaDataColumn" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysPackageSchemaDataId" uuid NOT NULL REFERENCES "SysPackageSchemaData"("Id") ON DELETE CASCADE,
	"PackageSchemaColumnUId" uuid,
	"ColumnName" varchar(250) NOT NULL DEFAULT '',
	"DataValueTypeUId" uuid,
	"IsKey" boolean NOT NULL DEFAULT false,
	"IsForceUpdate" boolean NOT NULL DEFAULT false
);
CREATE TABLE "SysInstalledPackageData" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysSchemaId" uuid REFERENCES "SysSchema"("Id") ON DELETE CASCADE,
	"SysPackageId" uuid REFERENCES "SysPackage"("Id") ON DELETE CASCADE,
	"RecordId" uuid
);
CREATE TABLE "SysPackageDataLcz" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysPackageSchemaDataId" uuid NOT NULL REFERENCES "SysPackageSchemaData"("Id") ON DELETE CASCADE,
	"SysCultureId" uuid REFERENCES "SysCulture"("Id"),
	"Data" bytea
);
CREATE TABLE "SysPackageHierarchy" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysPackageId" uuid,
	"BaseSysPackageId" uuid NOT NULL,
	"DependOnPackageId" uuid,
	"Level" integer NOT NULL DEFAULT 0,
	"SysWorkspaceId" uuid NOT NULL
);
CREATE TABLE "SysEntitySchemaReference" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysSchemaId" uuid REFERENCES "SysSchema"("Id") ON DELETE CASCADE,
	"ColumnUId" uuid,
	"ColumnName" varchar(250) NOT NULL DEFAULT '',
	"ColumnCaption" varchar(250) NOT NULL DEFAULT '',
	"UsageType" integer NOT NULL DEFAULT 0,
	"ReferenceSchemaId" uuid
);
-- The generators write the schema sources as UTF-8 bytes (a Binary column).
CREATE TABLE "SysSchemaSource" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysSchemaId" uuid REFERENCES "SysSchema"("Id") ON DELETE CASCADE,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"Source" bytea
);
CREATE TABLE "SysPackageModule" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL,
	"SysWorkspaceId" uuid REFERENCES "SysWorkspace"("Id") ON DELETE CASCADE,
	"Data" bytea
);
CREATE TABLE "SysPackageResourceChecksum" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysPackageId" uuid REFERENCES "SysPackage"("Id") ON DELETE CASCADE,
	"SysSchemaId" uuid,
	"SysCultureId" uuid,
	"ResourceManager" varchar(250) NOT NULL DEFAULT '',
	"Checksum" varchar(250) NOT NULL DEFAULT '',
	"IsChanged" boolean NOT NULL DEFAULT false
);
-- tsp_ActualizePackageHierarchy rewrites the workspace's hierarchy from SysPackageDependency.
CREATE OR REPLACE PROCEDURE "tsp_ActualizePackageHierarchy"("SysWorkspaceId" uuid)
LANGUAGE plpgsql AS $$
BEGIN
	DELETE FROM "SysPackageHierarchy" AS h WHERE h."SysWorkspaceId" = "tsp_ActualizePackageHierarchy"."SysWorkspaceId";
	INSERT INTO "SysPackageHierarchy"("SysPackageId", "BaseSysPackageId", "DependOnPackageId", "Level", "SysWorkspaceId")
	WITH RECURSIVE "Hierarchy"("PackageId", "DependOnPackageId", "Level") AS (
		SELECT p."Id", p."Id", 0 FROM "SysPackage" AS p
		WHERE p."SysWorkspaceId" = "tsp_ActualizePackageHierarchy"."SysWorkspaceId"
		UNION
		SELECT h."PackageId", d."DependOnPackageId", h."Level" + 1
		FROM "Hierarchy" AS h INNER JOIN "SysPackageDependency" AS d ON d."SysPackageId" = h."DependOnPackageId"
		WHERE d."DependOnPackageId" IS NOT NULL
	)
	SELECT h."PackageId", h."PackageId", h."DependOnPackageId", max(h."Level"),
		"tsp_ActualizePackageHierarchy"."SysWorkspaceId"
	FROM "Hierarchy" AS h GROUP BY h."PackageId", h."DependOnPackageId";
END $$;
-- The maintainer of this installation: schemas may be saved only into its own packages installed for development.
INSERT INTO "SysSettings"("Id", "Name", "Code", "ValueTypeName") VALUES
	('3d5f0a42-7c1b-4e8a-9f26-1b7e4c9d2a33', 'Maintainer', 'Maintainer', 'ShortText');
INSERT INTO "SysSettingsValue"("Id", "SysSettingsId", "SysAdminUnitId", "TextValue") VALUES
	('3d5f0a42-7c1b-4e8a-9f26-1b7e4c9d2a34', '3d5f0a42-7c1b-4e8a-9f26-1b7e4c9d2a33',
		'a29a3ba5-4b0d-de11-9a51-005056c00008', 'Customer');

-- The resource texts of DorraVex.Core and DorraVex.Common ship with the library: the primary culture is the
-- culture of the shipped texts (en-US), so the texts are the fallback of every culture.
INSERT INTO "SysSettings"("Id", "Name", "Code", "ValueTypeName") VALUES
	('c2f0e4a8-5d1b-4e7c-9a36-1f8b7d2e5a01', 'Primary culture', 'PrimaryCulture', 'Lookup');
INSERT INTO "SysSettingsValue"("Id", "SysSettingsId", "SysAdminUnitId", "GuidValue") VALUES
	('c2f0e4a8-5d1b-4e7c-9a36-1f8b7d2e5a02', 'c2f0e4a8-5d1b-4e7c-9a36-1f8b7d2e5a01',
		'a29a3ba5-4b0d-de11-9a51-005056c00008', 'a5420246-0a8e-e111-84a3-00155d054c03');

-- Users, sessions, rights, audit and licences
-- Login job: UserConnection registers each session of a user (SysUserSession) and records its end; the password
-- change keeps the user's previous password hashes (SysLastUserPassword) for the history rule; the password-policy
-- settings (0: the rule is off).
CREATE TABLE "SysUserSession" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysUserId" uuid REFERENCES "SysAdminUnit"("Id") ON DELETE CASCADE,
	"SessionId" varchar(250) NOT NULL DEFAULT '',
	"SessionStartDate" timestamp,
	"SessionEndDate" timestamp,
	"SessionEndMethod" integer,
	"ClientIP" varchar(250) NOT NULL DEFAULT '',
	"Agent" text NOT NULL DEFAULT '',
	"ExternalAccessId" uuid
);
CREATE TABLE "SysLastUserPassword" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT clock_timestamp(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysAdminUnitId" uuid REFERENCES "SysAdminUnit"("Id") ON DELETE CASCADE,
	"Password" varchar(250) NOT NULL DEFAULT ''
);
INSERT INTO "SysSettings"("Id", "Name", "Code", "ValueTypeName")
	SELECT gen_random_uuid(), "Name", "Code", 'Integer' FROM (VALUES
		('Minimum password length', 'MinPasswordLength'),
		('Minimum number of lowercase characters in password', 'MinPasswordLowercaseCharCount'),
		('Minimum number of uppercase characters in password', 'MinPasswordUppercaseCharCount'),
		('Minimum number of numeric characters in password', 'MinPasswordNumericCharCount'),
		('Minimum number of special characters in password', 'MinPasswordSpecialCharCount'),
		('Number of previous passwords that may not be reused', 'PasswordHistoryRecordCount'),
		('Password validity term, days', 'MaxPasswordAge'),
		('Days before password expiry to remind of it', 'PasswordChangeReminding')) AS s("Name", "Code");
INSERT INTO "SysSettingsValue"("Id", "SysSettingsId", "SysAdminUnitId", "IntegerValue")
	SELECT gen_random_uuid(), "Id", 'a29a3ba5-4b0d-de11-9a51-005056c00008', 0 FROM "SysSettings"
	WHERE "Code" IN ('MinPasswordLength', 'MinPasswordLowercaseCharCount', 'MinPasswordUppercaseCharCount',
		'MinPasswordNumericCharCount', 'MinPasswordSpecialCharCount', 'PasswordHistoryRecordCount', 'MaxPasswordAge',
		'PasswordChangeReminding');
-- Role actualization (the default, UseOrgStructureManagerForActualizeUsersRoles off): tsp_ActualizeUserRoles writes
-- a user's roles to SysAdminUnitInRole as OrgStructureManager computes them (sources: 1 self, 2 manual, 4 inherited,
-- 8 manager inherited, 16 user delegated, 32 functional role of an organizational role; the unit through which the
-- role comes is the first found), rewriting them only when they differ; tsp_ActualizeAdminUnitInRole does it for
-- every user. VwSysAdminUnitRoleParent: the parent links that the manager keeps (an organizational or manager role
-- under an organizational role, a functional role under a functional role, either under a root role).
CREATE VIEW "VwSysAdminUnitRoleParent" AS
	SELECT r."Id" AS "RoleId", p."Id" AS "ParentRoleId"
	FROM "SysAdminUnit" AS r INNER JOIN "SysAdminUnit" AS p ON p."Id" = r."ParentRoleId"
	WHERE r."Id" NOT IN ('a29a3ba5-4b0d-de11-9a51-005056c00008', '720b771c-e7a7-4f31-9cfb-52cd21c3739f')
		AND (p."Id" IN ('a29a3ba5-4b0d-de11-9a51-005056c00008', '720b771c-e7a7-4f31-9cfb-52cd21c3739f')
			OR r."SysAdminUnitTypeValue" IN (0, 1, 2, 3) AND p."SysAdminUnitTypeValue" IN (0, 1, 3)
			OR r."SysAdminUnitTypeValue" = 6 AND p."SysAdminUnitTypeValue" = 6);
CREATE FUNCTION "tsp_GetUserRoles"("UserId" uuid, "InheritedSource" integer, "SourceUnitId" uuid,
	"IsDelegated" boolean, "Visited" uuid[])
RETURNS TABLE("RoleId" uuid, "Source" integer, "SourceAdminUnitId" uuid)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE
	roots uuid[] := ARRAY['a29a3ba5-4b0d-de11-9a51-005056c00008', '720b771c-e7a7-4f31-9cfb-52cd21c3739f']::uuid[];
	org_roles uuid[];
	func_roles uuid[];
	manager_roles uuid[];
	delegated_roles uuid[];
	delegated_manager_roles uuid[];
	upper_org_roles uuid[];
	func_from_org_roles uuid[];
	unit record;
	visited uuid[] := "Visited" || "UserId";
BEGIN
	-- A role a user is put in is looked up as an organizational role (or a root), a manager role, a functional role.
	SELECT array_agg(r."Id") FILTER (WHERE r."Id" = ANY(roots) OR r."SysAdminUnitTypeValue" IN (0, 1, 3)),
			array_agg(r."Id") FILTER (WHERE NOT r."Id" = ANY(roots) AND r."SysAdminUnitTypeValue" = 6),
			array_agg(r."Id") FILTER (WHERE NOT r."Id" = ANY(roots) AND r."SysAdminUnitTypeValue" = 2)
		INTO org_roles, func_roles, manager_roles
		FROM "SysUserInRole" AS m INNER JOIN "SysAdminUnit" AS r ON r."Id" = m."SysRoleId"
		WHERE m."SysUserId" = "UserId";
	SELECT array_agg(r."Id") FILTER (WHERE r."Id" = ANY(roots) OR r."SysAdminUnitTypeValue" IN (0, 1, 3, 6)),
			array_agg(r."Id") FILTER (WHERE NOT r."Id" = ANY(roots) AND r."SysAdminUnitTypeValue" = 2)
		INTO delegated_roles, delegated_manager_roles
		FROM "SysAdminUnitGrantedRight" AS g INNER JOIN "SysAdminUnit" AS r ON r."Id" = g."GrantorSysAdminUnitId"
		WHERE g."GranteeSysAdminUnitId" = "UserId";
	org_roles := COALESCE(org_roles, '{}'); func_roles := COALESCE(func_roles, '{}');
	manager_roles := COALESCE(manager_roles, '{}'); delegated_roles := COALESCE(delegated_roles, '{}');
	delegated_manager_roles := COALESCE(delegated_manager_roles, '{}');
	IF NOT "IsDelegated" AND "InheritedSource" <> 8 THEN
		RETURN QUERY SELECT "UserId", COALESCE(NULLIF("InheritedSource", 0), 1), NULL::uuid;
	END IF;
	RETURN QUERY SELECT CASE WHEN u."SysAdminUnitTypeValue" = 4 AND u."ConnectionType" = 0 THEN roots[1] ELSE roots[2] END,
		COALESCE(NULLIF("InheritedSource", 0), 4), NULL::uuid FROM "SysAdminUnit" AS u WHERE u."Id" = "UserId";
	RETURN QUERY SELECT r, COALESCE(NULLIF("InheritedSource", 0), 2), "SourceUnitId"
		FROM unnest(org_roles || func_roles || manager_roles) AS r;
	RETURN QUERY SELECT r, COALESCE(NULLIF("InheritedSource", 0), 16), "SourceUnitId"
		FROM unnest(delegated_roles || delegated_manager_roles) AS r;
	-- The roles above the organizational, delegated and manager roles, each with the role it is reached from.
	CREATE TEMP TABLE IF NOT EXISTS "tsp_UpperRoles"("RoleId" uuid, "ChildId" uuid);
	TRUNCATE "tsp_UpperRoles";
	INSERT INTO "tsp_UpperRoles" WITH RECURSIVE up("RoleId", "ChildId") AS (
			SELECT p."ParentRoleId", p."RoleId" FROM "VwSysAdminUnitRoleParent" AS p
			WHERE p."RoleId" = ANY(org_roles || delegated_roles || manager_roles)
			UNION SELECT p."ParentRoleId", up."RoleId" FROM up INNER JOIN "VwSysAdminUnitRoleParent" AS p ON p."RoleId" = up."RoleId")
		SELECT * FROM up;
	RETURN QUERY SELECT u."RoleId", COALESCE(NULLIF("InheritedSource", 0), 4), u."ChildId" FROM "tsp_UpperRoles" AS u;
	SELECT array_agg(DISTINCT "RoleId") INTO upper_org_roles FROM "tsp_UpperRoles";
	-- The functional roles of those organizational roles and the roles above the functional roles.
	RETURN QUERY SELECT f."FuncRoleId", COALESCE(NULLIF("InheritedSource", 0), 32), f."OrgRoleId"
		FROM "SysFuncRoleInOrgRole" AS f INNER JOIN "SysAdminUnit" AS r ON r."Id" = f."FuncRoleId"
			AND (r."SysAdminUnitTypeValue" = 6 OR r."Id" = ANY(roots))
		WHERE f."OrgRoleId" = ANY(org_roles || delegated_roles || COALESCE(upper_org_roles, '{}') || manager_roles);
	SELECT array_agg(DISTINCT f."FuncRoleId") INTO func_from_org_roles
		FROM "SysFuncRoleInOrgRole" AS f INNER JOIN "SysAdminUnit" AS r ON r."Id" = f."FuncRoleId"
			AND (r."SysAdminUnitTypeValue" = 6 OR r."Id" = ANY(roots))
		WHERE f."OrgRoleId" = ANY(org_roles || delegated_roles || COALESCE(upper_org_roles, '{}') || manager_roles);
	RETURN QUERY WITH RECURSIVE up("RoleId", "ChildId") AS (
			SELECT p."ParentRoleId", p."RoleId" FROM "VwSysAdminUnitRoleParent" AS p
			WHERE p."RoleId" = ANY(func_roles || COALESCE(func_from_org_roles, '{}'))
			UNION SELECT p."ParentRoleId", up."RoleId" FROM up INNER JOIN "VwSysAdminUnitRoleParent" AS p ON p."RoleId" = up."RoleId")
		SELECT up."RoleId", COALESCE(NULLIF("InheritedSource", 0), 4), up."ChildId" FROM up;
	-- Users who delegated their rights: the user with all its roles.
	FOR unit IN SELECT g."GrantorSysAdminUnitId" AS "Id" FROM "SysAdminUnitGrantedRight" AS g
			INNER JOIN "SysAdminUnit" AS u ON u."Id" = g."GrantorSysAdminUnitId" AND u."SysAdminUnitTypeValue" IN (4, 5)
			WHERE g."GranteeSysAdminUnitId" = "UserId" AND NOT g."GrantorSysAdminUnitId" = ANY(visited) LOOP
		RETURN QUERY SELECT unit."Id", 16, NULL::uuid;
		RETURN QUERY SELECT r."RoleId", r."Source", r."SourceAdminUnitId"
			FROM "tsp_GetUserRoles"(unit."Id", 0, unit."Id", true, visited) AS r;
	END LOOP;
	-- A manager gets the roles under its manager role's parent (the parent too) and their users with all their roles.
	FOR unit IN WITH RECURSIVE down("RoleId", "ParentId") AS (
			SELECT p."ParentRoleId", p."RoleId" FROM "VwSysAdminUnitRoleParent" AS p
			WHERE p."RoleId" = ANY(manager_roles || delegated_manager_roles)
			UNION SELECT c."RoleId", down."RoleId" FROM down INNER JOIN "VwSysAdminUnitRoleParent" AS c
				ON c."ParentRoleId" = down."RoleId")
			SELECT down."RoleId", down."ParentId" FROM down
			WHERE NOT down."RoleId" = ANY(manager_roles || delegated_manager_roles) LOOP
		RETURN QUERY SELECT unit."RoleId", 8, unit."ParentId";
		RETURN QUERY SELECT m."SysUserId", 8, unit."RoleId" FROM "SysUserInRole" AS m
			WHERE m."SysRoleId" = unit."RoleId" AND NOT m."SysUserId" = ANY(visited);
		RETURN QUERY SELECT r."RoleId", r."Source", r."SourceAdminUnitId" FROM "SysUserInRole" AS m,
			LATERAL "tsp_GetUserRoles"(m."SysUserId", 8, m."SysUserId", false, visited) AS r
			WHERE m."SysRoleId" = unit."RoleId" AND NOT m."SysUserId" = ANY(visited);
	END LOOP;
END $$;
CREATE OR REPLACE PROCEDURE "tsp_ActualizeUserRoles"("UserId" uuid)
LANGUAGE plpgsql AS $$
BEGIN
	CREATE TEMP TABLE IF NOT EXISTS "tsp_UserRoles"("RoleId" uuid, "Source" integer, "SourceAdminUnitId" uuid);
	TRUNCATE "tsp_UserRoles";
	INSERT INTO "tsp_UserRoles"
		SELECT r."RoleId", bit_or(r."Source"), (array_agg(r."SourceAdminUnitId" ORDER BY r."Number"))[1]
		FROM "tsp_GetUserRoles"("UserId", 0, NULL, false, '{}') WITH ORDINALITY AS r("RoleId", "Source",
			"SourceAdminUnitId", "Number")
		GROUP BY r."RoleId";
	IF EXISTS (SELECT "RoleId", "Source", "SourceAdminUnitId" FROM "tsp_UserRoles"
			EXCEPT SELECT "SysAdminUnitRoleId", "Source", "SourceAdminUnitId" FROM "SysAdminUnitInRole"
				WHERE "SysAdminUnitId" = "UserId")
		OR EXISTS (SELECT "SysAdminUnitRoleId", "Source", "SourceAdminUnitId" FROM "SysAdminUnitInRole"
				WHERE "SysAdminUnitId" = "UserId"
			EXCEPT SELECT "RoleId", "Source", "SourceAdminUnitId" FROM "tsp_UserRoles") THEN
		DELETE FROM "SysAdminUnitInRole" WHERE "SysAdminUnitId" = "UserId";
		INSERT INTO "SysAdminUnitInRole"("SysAdminUnitId", "SysAdminUnitRoleId", "Source", "SourceAdminUnitId")
			SELECT "UserId", "RoleId", "Source", "SourceAdminUnitId" FROM "tsp_UserRoles";
	END IF;
END $$;
CREATE OR REPLACE PROCEDURE "tsp_ActualizeAdminUnitInRole"()
LANGUAGE plpgsql AS $$
DECLARE
	user_id uuid;
BEGIN
	FOR user_id IN SELECT "Id" FROM "SysAdminUnit" WHERE "SysAdminUnitTypeValue" IN (4, 5) LOOP
		CALL "tsp_ActualizeUserRoles"(user_id);
	END LOOP;
END $$;
-- Rights job: the administration operations that the library checks
-- (none is granted here: the system user's engine does not ask); the column rights, the default record rights and
-- their sources (Author, Default, Manual, Owner), the one-row table of the record rights rebuild, and the record
-- rights table of Contact (administered by records when the workspace says so).
UPDATE "SysAdminOperation" SET "Name" = "Code";
INSERT INTO "SysAdminOperation"("Id", "Code", "Name")
	SELECT gen_random_uuid(), "Code", "Code" FROM (VALUES ('CanInsertEverything'), ('CanUpdateEverything'),
		('CanDeleteEverything'), ('CanChangeEntitySchemaRecordRight'), ('CanChangeEntitySchemaRecordDefRight'),
		('CanChangeEntitySchemaOperationRightLevel'), ('CanChangeEntitySchemaColumnRightLevel'),
		('CanChangeEntitySchemaReadRightLevel'), ('CanChangeEntitySchemaAppendRightLevel'),
		('CanChangeEntitySchemaEditRightLevel'), ('CanChangeEntitySchemaDeleteRightLevel'),
		('CanChangeEntitySchemaColumnAdministraited'), ('CanChangeEntitySchemaAdministraitedByRecords'),
		('CanChangeEntitySchemaAdministraitedByOperations'), ('CanChangeEntitySchemaAdministraitedByColumns'),
		('CanChangeAdminUnitGrantedRight'), ('CanChangeAdminOperationGrantee'), ('CanChangeEntityOperationGrantee'),
		('CanManageAdministration'), ('CanManageSolution'), ('CanViewConfiguration'), ('CanManageSysSettings'),
		('CanManageSysOperationAudit'), ('CanManageLicUsers'), ('CanManageProcessDesign'),
		('CanManageCampaignDesign'), ('CanManageDcm'), ('CanClearChangeLog'), ('CanUseLocalization'),
		('SuppressIPRestriction')) AS o("Code");
CREATE TABLE "SysEntitySchemaColumnRight" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SubjectSchemaUId" uuid NOT NULL,
	"SubjectColumnUId" uuid NOT NULL,
	"SysAdminUnitId" uuid NOT NULL REFERENCES "SysAdminUnit"("Id") ON DELETE CASCADE,
	"RightLevel" integer NOT NULL DEFAULT 0,
	"Position" integer DEFAULT 0
);
CREATE TABLE "SysEntitySchemaRecordDefRight" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SubjectSchemaUId" uuid NOT NULL,
	"AuthorSysAdminUnitId" uuid NOT NULL REFERENCES "SysAdminUnit"("Id") ON DELETE CASCADE,
	"GranteeSysAdminUnitId" uuid NOT NULL REFERENCES "SysAdminUnit"("Id") ON DELETE CASCADE,
	"Operation" integer NOT NULL DEFAULT 0,
	"RightLevel" integer NOT NULL DEFAULT 0,
	"Position" integer DEFAULT 0
);
CREATE TABLE "SysEntitySchemaRecRightSource" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"Description" varchar(250) NOT NULL DEFAULT '',
	"Code" varchar(250) NOT NULL DEFAULT ''
);
INSERT INTO "SysEntitySchemaRecRightSource"("Id", "Name", "Code") VALUES
	('b2a6b2b6-1d7c-4e4f-8f5e-3a6c1e2d4f01', 'Author', 'Author'),
	('b2a6b2b6-1d7c-4e4f-8f5e-3a6c1e2d4f02', 'Default', 'Default'),
	('b2a6b2b6-1d7c-4e4f-8f5e-3a6c1e2d4f03', 'Manual', 'Manual'),
	('b2a6b2b6-1d7c-4e4f-8f5e-3a6c1e2d4f04', 'Owner', 'Owner');
CREATE TABLE "SysOneRecord" (
	"Id" uuid PRIMARY KEY
);
INSERT INTO "SysOneRecord"("Id") VALUES ('b2a6b2b6-1d7c-4e4f-8f5e-3a6c1e2d4f05');
CREATE TABLE "SysContactRight" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"RecordId" uuid NOT NULL REFERENCES "Contact"("Id") ON DELETE CASCADE,
	"SysAdminUnitId" uuid NOT NULL REFERENCES "SysAdminUnit"("Id") ON DELETE CASCADE,
	"Operation" integer NOT NULL,
	"RightLevel" integer NOT NULL,
	"Position" integer NOT NULL DEFAULT 0,
	"SourceId" uuid REFERENCES "SysEntitySchemaRecRightSource"("Id")
);
-- Change log job: the change types that a tracked schema's log rows name (their Code is the name of EntityChangeType).
CREATE TABLE "SysEntityChangeType" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"Description" varchar(250) NOT NULL DEFAULT '',
	"Code" varchar(250) NOT NULL DEFAULT '',
	"EnumCode" integer NOT NULL DEFAULT 0
);
INSERT INTO "SysEntityChangeType"("Id", "Name", "Code", "EnumCode") VALUES
	('b2a6b2b6-1d7c-4e4f-8f5e-3a6c1e2d4f11', 'Inserted', 'Inserted', 1),
	('b2a6b2b6-1d7c-4e4f-8f5e-3a6c1e2d4f12', 'Updated', 'Updated', 2),
	('b2a6b2b6-1d7c-4e4f-8f5e-3a6c1e2d4f13', 'Deleted', 'Deleted', 3);
-- Data isolation job: an external access (its grantor a contact) through which users log in; with isolation on
-- they read, of the schemas of modules (SysModuleEntity, SysModule) and details (SysDetail), only the records
-- registered as isolated (SysIsolatedRecord), as the records they save are.
CREATE TABLE "ExternalAccess" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"GrantorId" uuid REFERENCES "Contact"("Id"),
	"IsDataIsolationEnabled" boolean NOT NULL DEFAULT false,
	"IsSystemOperationsRestricted" boolean NOT NULL DEFAULT false
);
CREATE TABLE "SysModuleEntity" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysEntitySchemaUId" uuid NOT NULL
);
CREATE TABLE "SysModule" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Code" varchar(250) NOT NULL DEFAULT '',
	"SysModuleEntityId" uuid REFERENCES "SysModuleEntity"("Id") ON DELETE CASCADE
);
CREATE TABLE "SysDetail" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Caption" varchar(250) NOT NULL DEFAULT '',
	"EntitySchemaUId" uuid NOT NULL
);
CREATE TABLE "SysIsolatedRecord" (
	"Id" uuid PRIMARY KEY,
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"EntitySchemaName" varchar(250) NOT NULL DEFAULT '',
	"RecordId" uuid NOT NULL,
	"ExternalAccessId" uuid REFERENCES "ExternalAccess"("Id") ON DELETE CASCADE
);

-- Process tables: the process instances, their element data, parameter values, collections and flow schemas that
-- the process storages write and read, the process and element log with the process statuses, the listeners,
-- intermediate events, timers and sub-processes of the process schemas, and the persistent stores of the process
-- engine (tsp_AddPersistentStoreItem replaces an item of the store that StorageName names).
CREATE TABLE "SysProcessStatus" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"Description" varchar(250) NOT NULL DEFAULT ''
);
INSERT INTO "SysProcessStatus"("Id", "Name") VALUES
	('2d4c58e0-01a2-4e20-927d-fadd215db8af', 'Inactive'),
	('a9df929e-18a6-4915-986b-e62c7fa048ab', 'Running'),
	('085e752e-2e00-4bf6-8135-fdee118418ff', 'Done'),
	('d3e28560-32ba-4548-acf8-f54c149fc379', 'Error'),
	('2c7bd3e5-dff0-4563-a0ee-87672c928fef', 'Cancelled'),
	('7cf78a08-3c7f-40e7-ba56-d54b63926915', 'Cancelling'),
	('8ca69f2c-706a-4d7e-b743-eec93c7b045e', 'Idle'),
	('6808fa77-03a9-4112-b628-5e147fa00c8f', 'Registered'),
	('83fd2781-29d3-42d7-86f8-3e7d4b9614e3', 'Wait'),
	('64876dde-d96b-4227-a07a-8a5198b2d6b1', 'Executing');
CREATE TABLE "SysStartTimerType" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"Description" varchar(250) NOT NULL DEFAULT '',
	"Code" varchar(250) NOT NULL DEFAULT ''
);
CREATE TABLE "SysCronTriggerState" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"Description" varchar(250) NOT NULL DEFAULT '',
	"Code" varchar(250) NOT NULL DEFAULT ''
);
CREATE TABLE "SysProcessData" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"ParentId" uuid,
	"SysSchemaId" uuid,
	"SchemaElementUId" uuid,
	"StatusId" uuid,
	"OwnerId" uuid,
	"PropertiesData" bytea,
	"ManagerName" varchar(250) NOT NULL DEFAULT '',
	"FlowVisitor" bytea,
	"StorageModes" integer NOT NULL DEFAULT 0
);
CREATE INDEX ON "SysProcessData"("ParentId");
CREATE TABLE "SysProcessElementData" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysProcessId" uuid,
	"PropertiesData" bytea,
	"SchemaElementUId" uuid,
	"SchemaUId" uuid,
	"StatusId" uuid,
	"OwnerId" uuid
);
CREATE INDEX ON "SysProcessElementData"("SysProcessId");
CREATE TABLE "SysProcessIntermediateEvent" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysProcessElementId" uuid,
	"Message" varchar(250) NOT NULL DEFAULT ''
);
CREATE TABLE "SysEntityPrcStartEvent" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"ProcessSchemaId" uuid,
	"ProcessSchemaElementUId" uuid,
	"EntitySchemaUId" uuid,
	"RecordChangeType" integer NOT NULL DEFAULT 0,
	"WaitingRandomSignal" boolean NOT NULL DEFAULT false,
	"Signal" varchar(250) NOT NULL DEFAULT '',
	"ConditionData" text NOT NULL DEFAULT '',
	"ChangedColumns" text NOT NULL DEFAULT ''
);
CREATE TABLE "SysPersistentStore" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"GroupKey" varchar(250),
	"Key" varchar(250),
	"Value" bytea
);
CREATE TABLE "SysPrcPersistentStore" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"GroupKey" varchar(250),
	"Key" varchar(250),
	"Value" bytea
);
CREATE TABLE "SysPrcCollectionStore" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"ProcessId" uuid NOT NULL,
	"ParameterPath" text,
	"ParameterId" uuid,
	"ContextId" uuid,
	"Index" integer NOT NULL DEFAULT 0,
	"Value" bytea
);
CREATE INDEX ON "SysPrcCollectionStore"("ProcessId");
CREATE TABLE "SysPrcFlowSchema" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Data" bytea
);
CREATE TABLE "SysPrcParameterData" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"ProcessId" uuid NOT NULL,
	"ParameterId" uuid NOT NULL,
	"ValueType" integer NOT NULL DEFAULT 0,
	"Value" bytea,
	"MapInfo" bytea
);
CREATE UNIQUE INDEX ON "SysPrcParameterData"("ProcessId", "ParameterId");
CREATE TABLE "SysPrcParameterPath" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SchemaId" uuid NOT NULL,
	"Path" text NOT NULL DEFAULT ''
);
CREATE UNIQUE INDEX ON "SysPrcParameterPath"("SchemaId", "Id");
CREATE TABLE "SysProcessLog" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"SysSchemaId" uuid,
	"ParentId" uuid,
	"SysWorkspaceId" uuid,
	"PackageUId" uuid,
	"PackageName" varchar(250) NOT NULL DEFAULT '',
	"Version" integer NOT NULL DEFAULT 0,
	"StartDate" timestamp,
	"CompleteDate" timestamp,
	"StatusId" uuid,
	"OwnerId" uuid,
	"ErrorDescription" text NOT NULL DEFAULT '',
	"ClientIP" varchar(250) NOT NULL DEFAULT ''
);
CREATE TABLE "SysProcessElementLog" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"SysProcessId" uuid,
	"Type" varchar(250) NOT NULL DEFAULT '',
	"SchemaElementUId" uuid,
	"IteratorElementUId" uuid,
	"IterationNumber" integer NOT NULL DEFAULT 0,
	"StartDate" timestamp,
	"CompleteDate" timestamp,
	"StatusId" uuid,
	"OwnerId" uuid,
	"ErrorDescription" text NOT NULL DEFAULT '',
	"ClientIP" varchar(250) NOT NULL DEFAULT ''
);
CREATE INDEX ON "SysProcessElementLog"("SysProcessId");
CREATE VIEW "VwSysProcessElementLog" AS SELECT * FROM "SysProcessElementLog";
CREATE TABLE "SysPrcElMILog" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid
);
CREATE TABLE "SysPrcElMIHistoryLog" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid
);
CREATE TABLE "SysPrcElementTraceLog" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysProcessElementLogId" uuid,
	"Data" text NOT NULL DEFAULT ''
);
CREATE TABLE "SysProcessUserTask" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysUserTaskSchemaUId" uuid,
	"Position" integer NOT NULL DEFAULT 0
);
CREATE TABLE "SysStartTimerInProcess" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"ProcessUId" uuid,
	"ExpressionType" integer NOT NULL DEFAULT 0,
	"ProcessElementUId" uuid
);
CREATE TABLE "SysSubProcessInProcess" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"ProcessUId" uuid,
	"ParentProcessUId" uuid,
	"SubProcessUId" uuid,
	"ParentSubProcessUId" uuid
);
CREATE TABLE "SysEntityCommonPrcEl" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"EntitySchemaUId" uuid,
	"RecordId" uuid,
	"RecordChangeType" integer NOT NULL DEFAULT 0,
	"ProcessElementId" uuid,
	"ConditionData" text NOT NULL DEFAULT '',
	"ChangedColumns" text NOT NULL DEFAULT ''
);
CREATE INDEX ON "SysEntityCommonPrcEl"("EntitySchemaUId", "RecordId");
CREATE TABLE "SysPrcSchemaElement" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"UId" uuid,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"ProcessUId" uuid,
	"StartType" integer NOT NULL DEFAULT 0
);
CREATE TABLE "SysProcessElementToDo" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"ContactId" uuid,
	"OldContactId" uuid,
	"ElementSchemaUId" uuid,
	"ProcessSchemaUId" uuid,
	"SysProcessDataId" uuid,
	"Title" varchar(500) NOT NULL DEFAULT '',
	"Subject" text NOT NULL DEFAULT '',
	"ManagerName" varchar(250) NOT NULL DEFAULT '',
	"StartDate" timestamp,
	"GroupId" uuid,
	"OldGroupId" uuid,
	"GroupType" integer NOT NULL DEFAULT 0,
	"ExecutionData" bytea,
	"ExtraData" bytea
);
CREATE TABLE "CampaignLog" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"CampaignId" uuid,
	"CampaignItemId" uuid,
	"SessionId" uuid,
	"ScheduledDate" timestamp,
	"ActionId" uuid,
	"StatusId" uuid,
	"ErrorText" text NOT NULL DEFAULT '',
	"ProcessedCount" integer NOT NULL DEFAULT 0
);
CREATE TABLE "SysProcessSchemaOperationRight" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"Position" integer NOT NULL DEFAULT 0,
	"SysAdminUnitId" uuid NOT NULL,
	"RootProcessSchemaUId" uuid NOT NULL,
	"CanExecute" boolean NOT NULL DEFAULT false
);
CREATE OR REPLACE PROCEDURE "tsp_AddPersistentStoreItem"("Key" text, "Value" bytea, "StorageName" text,
	"GroupKey" text DEFAULT NULL)
LANGUAGE plpgsql AS $$
BEGIN
	EXECUTE format('DELETE FROM %I WHERE upper("Key") = upper($1) AND upper("GroupKey") IS NOT DISTINCT FROM upper($2)',
		"StorageName") USING "Key", "GroupKey";
	EXECUTE format('INSERT INTO %I ("Key", "Value", "GroupKey") VALUES ($1, $2, $3)', "StorageName")
		USING "Key", "Value", "GroupKey";
END $$;

-- Process jobs: the participant operations of a campaign's fragments; a finished fragment marks those of its
-- session ready to synchronize (FragmentTerminateFlowElement) and the campaign's synchronization step takes them off.
CREATE TABLE IF NOT EXISTS "CampaignParticipantOp" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"CampaignId" uuid,
	"SessionId" uuid,
	"IsReadyToSync" boolean NOT NULL DEFAULT false
);

-- Processes waiting on records: the records a process is linked to (IProcessEntityDataStorage, ProcessDataStorage).
CREATE TABLE IF NOT EXISTS "SysProcessEntity" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CreatedOn" timestamp DEFAULT now(),
	"CreatedById" uuid,
	"ModifiedOn" timestamp DEFAULT now(),
	"ModifiedById" uuid,
	"SysProcessId" uuid NOT NULL,
	"EntitySchemaUId" uuid NOT NULL,
	"EntityId" uuid NOT NULL,
	"EntityDisplayValue" varchar(250) NOT NULL DEFAULT ''
);
CREATE INDEX IF NOT EXISTS "IX_SysProcessEntity_Entity" ON "SysProcessEntity"("EntitySchemaUId", "EntityId");

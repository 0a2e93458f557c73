-- The plainest tables (and rows) with which AppConnection.Initialize starts on PostgreSQL and the query jobs run.
-- Load into a fresh database:  psql -h 127.0.0.1 -U dorravex -d dorravex -f schema.sql
-- The tables belong to the database owner, whoever loads the file (a superuser as well).
DO $$ BEGIN
	EXECUTE format('SET ROLE %I', (SELECT pg_get_userbyid(datdba) FROM pg_database WHERE datname = current_database()));
END $$;

-- System settings: the start reads the settings DefaultTimeZone (may be absent) and ConfigurationVersion.
CREATE TABLE "SysSettings" (
	"Id" uuid PRIMARY KEY,
	"Name" varchar(250) NOT NULL DEFAULT '',
	"Code" varchar(250) NOT NULL UNIQUE,
	"Description" text NOT NULL DEFAULT '',
	"ValueTypeName" varchar(250) NOT NULL,
	"IsPersonal" boolean NOT NULL DEFAULT false,
	"IsCacheable" boolean NOT NULL DEFAULT true,
	"IsSSPAvailable" boolean NOT NULL DEFAULT false,
	"ReferenceSchemaUId" uuid
);

-- Setting values; the value column is the base DB type name + "Value" (ShortText reads TextValue).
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
	"BinaryValue" bytea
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

-- Contacts: joined as CreatedBy and ModifiedBy by entity fetches.
CREATE TABLE "Contact" (
	"Id" uuid PRIMARY KEY,
	"Name" varchar(250) NOT NULL DEFAULT ''
);

-- Administration units (users and groups): the example's and the tests' table.
CREATE TABLE "SysAdminUnit" (
	"Id" uuid PRIMARY KEY,
	"Name" varchar(250) NOT NULL,
	"SysAdminUnitTypeValue" integer NOT NULL DEFAULT 0,
	"ConnectionType" integer NOT NULL DEFAULT 0,
	"ContactId" uuid REFERENCES "Contact"("Id"),
	"Active" boolean NOT NULL DEFAULT true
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
INSERT INTO "SysAdminUnit"("Id", "Name", "SysAdminUnitTypeValue", "ContactId") VALUES
	('a29a3ba5-4b0d-de11-9a51-005056c00008', 'All employees', 1, NULL),
	('7f3b869f-34f3-4f20-ab4d-7480a5fdf647', 'Supervisor', 4, '410006e1-ca4e-4502-a9ec-e54d922d2c00');
INSERT INTO "SysWorkspace"("Id", "Name", "IsDefault") VALUES ('a00051f4-cde3-4f3f-b08e-c5ad1a5c735a', 'Default', true);

-- The start compares major.minor.build of this value with DorraVex.Core's version; default values are stored
-- against the general root group a29a3ba5-4b0d-de11-9a51-005056c00008.
INSERT INTO "SysSettings"("Id", "Name", "Code", "ValueTypeName") VALUES
	('2c8ff6a4-4a3f-4c8b-9a0e-0d3b5c2f7a01', 'Configuration version', 'ConfigurationVersion', 'ShortText');
INSERT INTO "SysSettingsValue"("Id", "SysSettingsId", "SysAdminUnitId", "TextValue") VALUES
	('6e1d0b7c-93a2-4f55-8c1e-5b7f2d4a9c02', '2c8ff6a4-4a3f-4c8b-9a0e-0d3b5c2f7a01',
		'a29a3ba5-4b0d-de11-9a51-005056c00008', '1.0.0.0');

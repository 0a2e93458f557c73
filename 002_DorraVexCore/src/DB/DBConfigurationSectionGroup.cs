/*
 * Maps the platform's database settings from application configuration onto typed properties.
 * DBConfigurationSectionGroup exposes one required section under the name general.
 * DBConfigurationSection reads each attribute through the configuration base indexer, converts
 * type names to Type through TypeNameConverter and supplies defaults for optional switches and
 * thresholds. DBConfigurationElement models a key/value pair whose two attributes are both
 * required.
 */
using System;
using System.ComponentModel;
using System.Configuration;

namespace DorraVex.Core.DB
{
	#region Class: DBConfigurationSectionGroup

	/// <summary>
	/// Секция настроек платформы.
	/// </summary>
	public class DBConfigurationSectionGroup : ConfigurationSectionGroup
	{
		public DBConfigurationSectionGroup() {
		}

		/// <summary>
		/// Casts whatever section is registered under general in the group; the cast fails if a
		/// section of another type is registered there.
		/// </summary>
		[ConfigurationProperty("general", IsRequired = true)]
		public DBConfigurationSection GeneralSection {
			get { 
				return (DBConfigurationSection)Sections["general"];
			}
		}
	}
	#endregion

	#region Class: DBConfigurationSection

	public class DBConfigurationSection : ConfigurationSection
	{
		public DBConfigurationSection() {
		}

		/// <summary>
		/// Attributes marked with TypeNameConverter hold type names that the configuration system
		/// converts to Type when the value is read, so a name that cannot be resolved fails at that
		/// point.
		/// </summary>
		[ConfigurationProperty("securityEngineType", IsRequired = true)]
		[TypeConverter(typeof(TypeNameConverter))]
		public Type SecurityEngineType {
			get {
				return (Type)this["securityEngineType"];
			}
			set {
				this["securityEngineType"] = value;
			}
		}

		[ConfigurationProperty("executorType", IsRequired = true)]
		[TypeConverter(typeof(TypeNameConverter))]
		public Type ExecutorType {
			get {
				return (Type)this["executorType"];
			}
			set {
				this["executorType"] = value;
			}
		}

		[ConfigurationProperty("engineType", IsRequired = true)]
		[TypeConverter(typeof(TypeNameConverter))]
		public Type EngineType {
			get {
				return (Type)this["engineType"];
			}
			set {
				this["engineType"] = value;
			}
		}

		[ConfigurationProperty("metaEngineType", IsRequired = true)]
		[TypeConverter(typeof(TypeNameConverter))]
		public Type MetaEngineType {
			get {
				return (Type)this["metaEngineType"];
			}
			set {
				this["metaEngineType"] = value;
			}
		}

		[ConfigurationProperty("metaScriptType", IsRequired = true)]
		[TypeConverter(typeof(TypeNameConverter))]
		public Type MetaScriptType {
			get {
				return (Type)this["metaScriptType"];
			}
			set {
				this["metaScriptType"] = value;
			}
		}

		/// <summary>
		/// Off unless set. The optional factory type below has no default value, so its getter
		/// returns null when the attribute is missing.
		/// </summary>
		[ConfigurationProperty("enableRetryDBOperations", DefaultValue = false)]
		public bool EnableRetryDBOperations {
			get {
				return (bool)this["enableRetryDBOperations"];
			}
			set {
				this["enableRetryDBOperations"] = value;
			}
		}

		[ConfigurationProperty("retryDBOperationFactoryType", IsRequired = false)]
		[TypeConverter(typeof(TypeNameConverter))]
		public Type RetryDBOperationFactoryType {
			get {
				return (Type)this["retryDBOperationFactoryType"];
			}
			set {
				this["retryDBOperationFactoryType"] = value;
			}
		}

		/// <summary>
		/// Like the other Type settings except the retry factory, this attribute must be present
		/// for the section to load.
		/// </summary>
		[ConfigurationProperty("typeConverterType", IsRequired = true)]
		[TypeConverter(typeof(TypeNameConverter))]
		public Type TypeConverterType {
			get {
				return (Type)this["typeConverterType"];
			}
			set {
				this["typeConverterType"] = value;
			}
		}

		[ConfigurationProperty("userName", IsRequired = false)]
		public string UserName {
			get {
				return (string)this["userName"];
			}
			set {
				this["userName"] = value;
			}
		}

		[ConfigurationProperty("password", IsRequired = false)]
		public string Password {
			get {
				return (string)this["password"];
			}
			set {
				this["password"] = value;
			}
		}

		[ConfigurationProperty("binaryPackageSize", IsRequired = false)]
		public int BinaryPackageSize {
			get {
				return (int)this["binaryPackageSize"];
			}
			set {
				this["binaryPackageSize"] = value;
			}
		}

		/// <summary>
		/// Unlike UserName and Password, this getter and the two after it convert the stored value
		/// with ToString instead of a cast.
		/// </summary>
		[ConfigurationProperty("connectionStringName", IsRequired = false)]
		public string ConnectionStringName {
			get {
				return this["connectionStringName"].ToString();
			}
			set {
				this["connectionStringName"] = value;
			}
		}

		[ConfigurationProperty("replicaConnectionStringName", IsRequired = false)]
		public string ReplicaConnectionStringName {
			get {
				return this["replicaConnectionStringName"].ToString();
			}
			set {
				this["replicaConnectionStringName"] = value;
			}
		}

		[ConfigurationProperty("currentSchemaName", IsRequired = false)]
		public string CurrentSchemaName {
			get {
				return this["currentSchemaName"].ToString();
			}
			set {
				this["currentSchemaName"] = value;
			}
		}

		[ConfigurationProperty("isCaseInsensitive", IsRequired = false)]
		public bool IsCaseInsensitive {
			get {
				return (bool)this["isCaseInsensitive"];
			}
			set {
				this["isCaseInsensitive"] = value;
			}
		}

		/// <summary>
		/// Defaults apply when the attribute is absent: 50 here, and 5000 and 100 for the two SQL
		/// log thresholds below.
		/// </summary>
		[ConfigurationProperty("maxAnsiJoinCount", DefaultValue = 50)]
		public int MaxAnsiJoinCount {
			get {
				return (int)this["maxAnsiJoinCount"];
			}
			set {
				this["maxAnsiJoinCount"] = value;
			}
		}

		[ConfigurationProperty("enableSqlLog", DefaultValue = false)]
		public bool EnableSqlLog {
			get {
				return (bool)this["enableSqlLog"];
			}
			set {
				this["enableSqlLog"] = value;
			}
		}

		[ConfigurationProperty("sqlLogQueryTimeElapsedThreshold", DefaultValue = 5000)]
		public int SqlLogQueryTimeElapsedThreshold {
			get {
				return (int)this["sqlLogQueryTimeElapsedThreshold"];
			}
			set {
				this["sqlLogQueryTimeElapsedThreshold"] = value;
			}
		}

		[ConfigurationProperty("sqlLogRowsThreshold", DefaultValue = 100)]
		public int SqlLogRowsThreshold {
			get {
				return (int)this["sqlLogRowsThreshold"];
			}
			set {
				this["sqlLogRowsThreshold"] = value;
			}
		}
		
		/// <summary>
		/// Nested collections read from the dbSession and dbCommand child elements; both are
		/// optional.
		/// </summary>
		[ConfigurationProperty("dbSession", IsRequired = false)]
		public DBSectionCollection DBSessionSettings {
			get {
				return (DBSectionCollection)this["dbSession"];
			}
			set {
				this["dbSession"] = value;
			}
		}

		[ConfigurationProperty("dbCommand", IsRequired = false)]
		public DBSectionCollection DBCommandSettings {
			get {
				return (DBSectionCollection)this["dbCommand"];
			}
			set {
				this["dbCommand"] = value;
			}
		}

		/// <summary>
		/// The bool? type lets the getter return null, which stays distinct from an explicit false.
		/// </summary>
		[ConfigurationProperty("useOrderNullsPosition", IsRequired = false)]
		public bool? UseOrderNullsPosition {
			get {
				return (bool?)this["useOrderNullsPosition"];
			}
			set {
				this["useOrderNullsPosition"] = value;
			}
		}

		[ConfigurationProperty("maxEntitySchemaNameLength", IsRequired = false)]
		public int MaxEntitySchemaNameLength {
			get {
				return (int)this["maxEntitySchemaNameLength"];
			}
			set {
				this["maxEntitySchemaNameLength"] = value;
			}
		}

	}

	#endregion;

	#region Class: DBConfigurationElement

	public class DBConfigurationElement : ConfigurationElement
	{
		public DBConfigurationElement() {
		}

		/// <summary>
		/// Both key and value are required, so an element missing either attribute fails
		/// configuration loading.
		/// </summary>
		[ConfigurationProperty("key", IsRequired = true)]
		public string Key {
			get {
				return (string)this["key"];
			}
			set {
				this["key"] = value;
			}
		}

		[ConfigurationProperty("value", IsRequired = true)]
		public string Value {
			get {
				return (string)this["value"];
			}
			set {
				this["value"] = value;
			}
		}
	}

	#endregion;
}

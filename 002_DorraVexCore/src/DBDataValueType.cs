/*
 * Base for value types that map onto a database column. It holds the DbType, size and precision of
 * that column and fills them lazily. On the first read of DBType, DBSize or DBPrecision it takes
 * the DBEngine of the system user connection from the type manager's AppConnection. It passes that
 * engine to the subclass's InitializeDBData and then marks all three values as loaded. Subclasses
 * write their SQL type text through BuildSqlText, and GetBaseDBType finds the ancestor marked with
 * IsBaseDBTypeAttribute.
 */
using System;
using System.Text;
using DorraVex.Common;
using DorraVex.Core.DB;

namespace DorraVex.Core
{
	using System.Data;

	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.None)]
	public abstract class DBDataValueType : DataValueType {

		#region Fields : Private

		/// <summary>
		/// One flag covers all three DB fields, so whichever getter runs first loads them all and
		/// later reads return the cached values.
		/// </summary>
		private bool _isDBDataInitialized;

		private bool _isIsBaseDBTypeInitialized;

		private bool _isBaseDBType;

		private DbType _dbType;

		private int _dbSize;

		private int _dbPrecision;

		#endregion

		#region Constructors : Protected

		protected DBDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
		}

		#endregion

		#region Properties : Public

		public bool IsBaseDBType {
			get {
				if (_isIsBaseDBTypeInitialized) {
					return _isBaseDBType;
				}
				// Only the exact runtime class is checked, because inherit is false:
				// Float2DataValueType reads false even though FloatDataValueType carries the
				// attribute.
				_isBaseDBType = Attribute.GetCustomAttribute(GetType(), typeof(IsBaseDBTypeAttribute), false) != null;
				_isIsBaseDBTypeInitialized = true;
				return _isBaseDBType;
			}
		}

		#endregion

		#region DBSchema

		public DbType DBType
		{
			get
			{
				if (_isDBDataInitialized)
				{
					return _dbType;
				}
				var sysUserConnection = DataValueTypeManager.Provider.AppConnection.SystemUserConnection;
				var dbEngine = sysUserConnection.DBEngine;
				InitializeDBData(dbEngine);
				_isDBDataInitialized = true;
				return _dbType;
			}
			// Assigning does not set the loaded flag, so the first read still runs
			// InitializeDBData before it returns the field.
			set {
				_dbType = value;
			}
		}

		public int DBSize
		{
			get
			{
				if (_isDBDataInitialized)
				{
					return _dbSize;
				}
				var sysUserConnection = DataValueTypeManager.Provider.AppConnection.SystemUserConnection;
				var dbEngine = sysUserConnection.DBEngine;
				InitializeDBData(dbEngine);
				_isDBDataInitialized = true;
				return _dbSize;
			}
			set {
				_dbSize = value;
			}
		}

		public int DBPrecision
		{
			get
			{
				if (_isDBDataInitialized)
				{
					return _dbPrecision;
				}
				var sysUserConnection = DataValueTypeManager.Provider.AppConnection.SystemUserConnection;
				var dbEngine = sysUserConnection.DBEngine;
				InitializeDBData(dbEngine);
				_isDBDataInitialized = true;
				return _dbPrecision;
			}
			set
			{
				_dbPrecision = value;
			}
		}

		protected abstract void InitializeDBData(DBEngine dbEngine);

		public abstract void BuildSqlText(StringBuilder sb, DBEngine dbEngine);

		#endregion

		#region Methods : Public

		public virtual bool IsDBLevelRequired => false;

		public virtual DBDataValueType GetBaseDBType() {
			Type type = GetType();
			// Walks up from the runtime class to the first class that carries the attribute.
			// Float2DataValueType has none, so the loop moves on to FloatDataValueType and returns
			// the manager's instance for it. IntegerDataValueType is marked itself and resolves to
			// its own type.
			while (Attribute.GetCustomAttribute(type, typeof(IsBaseDBTypeAttribute), false) == null) {
				// If the next base is DBDataValueType, no class in the chain is marked:
				// DBObjectNameDataValueType ends here and throws ItemNotFoundException naming its
				// class.
				if (type.BaseType == null || (type.BaseType == typeof(DBDataValueType))) {
					throw new ItemNotFoundException(new LocalizableString("DorraVex.Core",
					"DBDataValueType.Exception.BaseDBTypeNotFound"), new string[] { GetType().Name });
				}
				type = type.BaseType;
			}
			return (DBDataValueType)DataValueTypeManager.GetDataValueTypeByType(type);
		}

		#endregion

	}
}
